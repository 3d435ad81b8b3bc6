/*
 * Makes the target node's collider a trigger and raises "Enter" and "Exit" relations when a
 * collider belonging to one of the target nodes enters or leaves it. Start raises the collider
 * reference count on the target and on every listed node that has a mesh component. It also makes
 * a mesh collider convex, adds a kinematic, gravity-free Rigidbody when none exists, and
 * subscribes to the mesh component's trigger events. StopPlaying lowers the same counts and
 * unsubscribes. isActive keeps Start and StopPlaying from doing their work twice.
 */
using UnityEngine;

namespace BookPlayer.Actions
{
    public class TriggerAction : BaseAction
    {
        #region Fields

        /// <summary>
        /// Set only after Start has finished its setup; it guards against double counting and
        /// against events that arrive after stop.
        /// </summary>
        private bool isActive;

        #endregion

        #region Methods

        public TriggerAction()
        {
        }

        #region Overrides

        public override void Start()
        {
            base.Start();
            if (isActive || targetNode == null || targetNodes == null ||
                targetNodes.Length == 0)
            {
                return;
            }

            if (targetNode.meshComponent == null)
            {
                return;
            }

            targetNode.meshComponent.ColliderReferenceCount++;
            // Unity supports trigger mesh colliders only when they are convex.
            if (targetNode.meshComponent.GetCollider() is MeshCollider meshCollider &&
                !meshCollider.convex)
            {
                meshCollider.convex = true;
            }

            targetNode.meshComponent.GetCollider().isTrigger = true;

            foreach (Node node in targetNodes)
            {
                if (node.meshComponent != null)
                {
                    node.meshComponent.ColliderReferenceCount++;
                }
            }

            // Unity sends trigger events only when one of the colliders has a Rigidbody; kinematic
            // and gravity-free keeps physics from moving the node.
            if (targetNode.GetComponent<Rigidbody>() == null)
            {
                Rigidbody rigidbody =
                    targetNode.gameObject.AddComponent<Rigidbody>();
                rigidbody.useGravity = false;
                rigidbody.isKinematic = true;
            }

            targetNode.meshComponent.onTriggerEnter += OnTriggerEnter;
            targetNode.meshComponent.onTriggerExit += OnTriggerExit;

            isActive = true;
        }

        public override void StopPlaying()
        {
            base.StopPlaying();

            if (isActive)
            {
                targetNode.meshComponent.ColliderReferenceCount--;
                foreach (Node node in targetNodes)
                {
                    if (node.meshComponent != null)
                    {
                        node.meshComponent.ColliderReferenceCount--;
                    }
                }

                targetNode.meshComponent.onTriggerEnter -= OnTriggerEnter;
                targetNode.meshComponent.onTriggerExit -= OnTriggerExit;

                isActive = false;
            }
        }

        #endregion

        #region Calls

        private void OnTriggerEnter(Collider collider)
        {
            if (isActive)
            {
                var node = collider.GetComponent<Node>();

                // A node listed more than once raises the relation once for each listing.
                foreach (Node n in targetNodes)
                {
                    if (n == node)
                    {
                        InvokeRelations("Enter");
                    }
                }
            }
        }

        private void OnTriggerExit(Collider collider)
        {
            if (isActive)
            {
                var node = collider.GetComponent<Node>();

                foreach (Node n in targetNodes)
                {
                    if (n == node)
                    {
                        InvokeRelations("Exit");
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
