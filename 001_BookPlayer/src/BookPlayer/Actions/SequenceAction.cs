/*
 * Each Start fires the next relation in order, calling its in-point method on the referenced
 * action. The index moves forward once per start. It either runs past the end or wraps to the
 * start when loop is set. ResetAction returns to the first relation.
 */
using System.Collections;

namespace BookPlayer.Actions
{
    public class SequenceAction : BaseAction
    {
        bool loop;
        int index;

        public SequenceAction() { }

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);
            loop = data.Get<bool>("loop", false);
        }

        public override void ResetAction()
        {
            base.ResetAction();
            index = 0;
        }

        public override void Start()
        {
            BaseAction action = null;
            string inPoint = null;
            // A null relation slot still uses up a step but invokes nothing.
            if (index >= 0 && index < relations.Length)
            {
                Relation relation = relations[index];
                if (relation != null)
                {
                    inPoint = relation.inPoint;
                    action = project.references[relation.actionId] as BaseAction;
                }
            }
            // With three relations and loop off, starts fire relations 0, 1 and 2, and index stops
            // at 3, so later starts fire nothing. With loop on, index goes 0, 1, 2, 0.
            if (loop || index < relations.Length)
            {
                index++;
                if (loop && index >= relations.Length)
                {
                    index = 0;
                }
            }
            base.Start();
            if (action != null)
            {
                action.InvokeMethod(inPoint);
            }
        }
    }
}
