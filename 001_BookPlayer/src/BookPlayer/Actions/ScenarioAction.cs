using System;
using System.Collections.Generic;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Plays its child actions one after another: each step starts when the one before it
	/// completes, and the scenario completes after the last.
	/// </summary>
	public class ScenarioAction : BaseAction
	{
		int step = -1;

		public override void Prepare()
		{
			base.Prepare();
			// Every step hands back to the scenario's In point when it completes.
			if (actions != null)
			{
				foreach (var action in actions)
				{
					if (action.relations == null || !Array.Exists(action.relations, r => r.action == this))
					{
						var relations = new List<Relation>(action.relations ?? new Relation[0]);
						relations.Add(new Relation { action = this, actionId = id, inPoint = "In", exitPoint = "Complete" });
						action.relations = relations.ToArray();
					}
				}
			}
		}

		public override void Start()
		{
			StopPlaying();
			base.Start();
			Next();
		}

		public override void In()
		{
			// Only the completion of the running step moves the scenario on.
			if (step >= 0 && callingAction == actions[step])
			{
				Next();
			}
		}

		void Next()
		{
			step++;
			if (actions == null || step >= actions.Length)
			{
				step = -1;
				Complete();
				return;
			}
			actions[step].Start();
		}

		public override void StopPlaying()
		{
			base.StopPlaying();
			if (step >= 0)
			{
				var running = actions[step];
				step = -1;
				running.Stop();
			}
		}

		public override void ResetAction()
		{
			step = -1;
			base.ResetAction();
		}
	}
}
