namespace BookPlayer.Actions
{
	/// <summary>
	/// Replays the open popup, or else the current scene, from its start.
	/// </summary>
	public class ResetSceneAction : BaseAction
	{
		public override void Start()
		{
			base.Start();
			player.ResetScene();
		}
	}
}
