namespace BookPlayer.Actions
{
	/// <summary>
	/// The maze fires In when the hero reaches the target node's solve tile (or one of its
	/// copies).
	/// </summary>
	public class MazeOnSolveAction : BaseAction
	{
	}
}
