namespace BookPlayer.Actions
{
	/// <summary>
	/// While active (from Start until Stop), the maze fires In when the hero touches the target
	/// node's maze entity and Out when it leaves it.
	/// </summary>
	public class MazeOnCollisionAction : BaseAction
	{
		public bool isActive;

		public override void Start()
		{
			base.Start();
			isActive = true;
		}

		public override void StopPlaying()
		{
			base.StopPlaying();
			isActive = false;
		}
	}
}
