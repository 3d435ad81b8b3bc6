/*
 * Fires DispatcherActions looked up by id in the project's references. Initialize reads either a
 * list of ids or a single id. The copy overload shares the source's array rather than cloning it.
 * Start routes straight into In, which runs base.Start itself, so both entry points behave the
 * same.
 */
using System.Collections;

namespace BookPlayer.Actions
{
    public class SenderAction : BaseAction
    {
        public int[] dispatchers = null;
        public int dispatcher;

        public SenderAction() { }

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);
            dispatchers = data.Get<int[]>("dispatchers", null);
            dispatcher = data.Get<int>("dispatcher", -1);
        }

        public override void Initialize(BaseAction action)
        {
            base.Initialize(action);
            SenderAction ca = action as SenderAction;

            if (ca != null)
            {
                dispatcher = ca.dispatcher;
                dispatchers = ca.dispatchers;
            }
        }

        public override void Start()
        {
            In();
        }

        public override void In()
        {
            base.Start();
            // The list wins whenever it is non-null; an empty list dispatches nothing, and the
            // single id is used only when the list is null.
            if (dispatchers != null)
            {
                foreach (int id in dispatchers)
                {
                    // Ids that do not resolve to a DispatcherAction are skipped silently.
                    DispatcherAction action = player.project.references[id] as DispatcherAction;
                    if (action != null)
                    {
                        action.Dispatch();
                    }
                }
            }
            else
            {
                DispatcherAction action = player.project.references[dispatcher] as DispatcherAction;
                if (action != null)
                {
                    action.Dispatch();
                }
            }
        }
    }
}
