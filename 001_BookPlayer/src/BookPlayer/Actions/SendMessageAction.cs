/*
 * Calls a named method with one string argument through Unity's SendMessage, then completes at
 * once. The receiver is the player when there is no target node, and the prefab instance when the
 * target's mesh component is a UnityPrefabComponent. In any other case the message goes to the
 * node itself.
 */
using System.Collections;
using BookPlayer.Components;

namespace BookPlayer.Actions
{
    public class SendMessageAction : BaseAction
    {
        string method;
        string argument;

        public SendMessageAction() { }

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);
            method = data.Get<string>("method");
            argument = data.Get<string>("argument");
        }

        public override void Start()
        {
            base.Start();
            if (targetNode == null)
            {
                player.SendMessage(method, argument);
            }
            else if (targetNode.meshComponent != null && targetNode.meshComponent is UnityPrefabComponent)
            {
                UnityPrefabComponent component = (UnityPrefabComponent)targetNode.meshComponent;
                // If the prefab has no instance yet, nothing is sent, but the action still
                // completes.
                if (component.Instance != null)
                {
                    component.Instance.SendMessage(method, argument);
                }
            }
            else
            {
                targetNode.SendMessage(method, argument);
            }
            Complete();
        }
    }
}
