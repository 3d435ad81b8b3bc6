namespace BookPlayer.Actions
{
	/// <summary>
	/// Each Start runs one of the relations, picked at random (the random counterpart of the
	/// sequence action).
	/// </summary>
	public class RandomAction : BaseAction
	{
		public override void Start()
		{
			Relation relation = relations != null && relations.Length > 0 ? relations[UnityEngine.Random.Range(0, relations.Length)] : null;
			base.Start();
			var action = relation == null ? null : project.references[relation.actionId] as BaseAction;
			if (action != null)
			{
				action.InvokeMethod(relation.inPoint);
			}
		}
	}
}
