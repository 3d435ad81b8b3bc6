namespace BookPlayer.Actions
{
	/// <summary>
	/// Completed by the maze when the hero reaches an exit; the scene's own relations then take
	/// the place of closing the popup.
	/// </summary>
	public class MazeOnCompleteAction : BaseAction
	{
	}
}
