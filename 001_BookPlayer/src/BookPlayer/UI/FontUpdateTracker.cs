using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer.UI
{
	// Keeps the texts whose meshes must be rebuilt when the texture of their font is rebuilt.
	public static class FontUpdateTracker
	{
		static readonly List<ITextTrack> texts = new List<ITextTrack>();

		public static void TrackText(ITextTrack text)
		{
			if (texts.Contains(text))
			{
				return;
			}
			if (texts.Count == 0)
			{
				Font.textureRebuilt += RebuildForFont;
			}
			texts.Add(text);
		}

		public static void UntrackText(ITextTrack text)
		{
			if (texts.Remove(text) && texts.Count == 0)
			{
				Font.textureRebuilt -= RebuildForFont;
			}
		}

		// A copy is walked, since a text may untrack itself on the way.
		static void RebuildForFont(Font font)
		{
			foreach (var text in texts.ToArray())
			{
				if (text.GetFont() == font)
				{
					text.FontTextureChanged();
				}
			}
		}
	}
}
