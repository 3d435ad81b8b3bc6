using UnityEngine;

namespace BookPlayer.Actions
{
	/// <summary>
	/// An instantiate action over a group of templates: each spawn copies one of the target
	/// nodes, picked at random, with that node's own particle, transform and hide/show actions.
	/// </summary>
	public class InstantiateGroupAction : InstantiateAction
	{
		public override void Awake()
		{
			// Every template of the group is hidden like a unique target.
			foreach (var node in targetNodes.Length > 0 ? targetNodes : new[] { targetNode })
			{
				targetNode = node;
				base.Awake();
			}
		}

		public override InstantiatedObject Instantiate(Vector3 position)
		{
			if (targetNodes.Length == 0)
			{
				return null;
			}
			targetNode = targetNodes[Random.Range(0, targetNodes.Length)];
			targetObjectId = targetNode.id;
			return base.Instantiate(position);
		}
	}
}
