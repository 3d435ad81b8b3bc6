/*
 * A video mesh component that adds nothing to MeshComponent.
 */
using UnityEngine;
using BookPlayer;

namespace BookPlayer.Components
{
	public class VideoComponent : MeshComponent
	{
		public VideoComponent() : base()
		{

		}
	}
}
