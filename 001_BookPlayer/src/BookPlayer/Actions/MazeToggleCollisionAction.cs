namespace BookPlayer.Actions
{
	/// <summary>
	/// Switches the maze collision of the target nodes' maze entities (and so of their copies)
	/// off when on and on when off, then completes.
	/// </summary>
	public class MazeToggleCollisionAction : BaseAction
	{
		public override void Start()
		{
			base.Start();
			foreach (var node in targetNode != null ? new[] { targetNode } : targetNodes)
			{
				if (node.mazeComponent != null)
				{
					node.mazeComponent.mazeCollisionEnabled = !node.mazeComponent.mazeCollisionEnabled;
				}
			}
			Complete();
		}
	}
}
