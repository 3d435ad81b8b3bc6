using System.Collections;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Plays the target node's particles for the action's time (0 plays until stopped) and
	/// completes when they end.
	/// </summary>
	public class ParticlesAction : BaseAction
	{
		public override void Start()
		{
			base.Start();
			if (targetNode == null || targetNode.particlesComponent == null)
			{
				Complete();
				return;
			}
			targetNode.particlesComponent.Play(time, Complete);
		}

		public override void StopPlaying()
		{
			base.StopPlaying();
			if (targetNode != null && targetNode.particlesComponent != null)
			{
				targetNode.particlesComponent.Stop();
			}
		}

		public override void Pause()
		{
			base.Pause();
			if (targetNode != null && targetNode.particlesComponent != null)
			{
				targetNode.particlesComponent.Pause();
			}
		}

		public override void Unpause()
		{
			base.Unpause();
			if (targetNode != null && targetNode.particlesComponent != null)
			{
				targetNode.particlesComponent.UnPause();
			}
		}
	}
}
