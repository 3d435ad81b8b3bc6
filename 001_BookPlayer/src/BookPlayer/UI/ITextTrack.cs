/*
 * Contract for text that supplies a Unity Font and accepts font-texture-change notifications.
 */
using UnityEngine;

namespace BookPlayer.UI
{
	public interface ITextTrack
	{
		Font GetFont();

		void FontTextureChanged();
	}
}
