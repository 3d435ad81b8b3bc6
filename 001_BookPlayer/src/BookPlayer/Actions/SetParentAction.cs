/*
 * Re-parents the target node under the behaviour whose id is stored as object2, or under the scene
 * when that id does not resolve to a BaseBehaviour. It keeps the children arrays, the parent
 * fields and Unity's transform hierarchy in step. It then refreshes the node's visibility and the
 * scene's hierarchy and render order. The action completes in every case, including when there is
 * no target.
 */
using System.Collections;

namespace BookPlayer.Actions
{
    public class SetParentAction : BaseAction
    {
        int object2id;

        public SetParentAction() { }

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);
            object2id = data.GetInt("object2", -1);
        }

        public override void Initialize(BaseAction action)
        {
            base.Initialize(action);
            SetParentAction ca = action as SetParentAction;

            if (ca != null)
            {
                object2id = ca.object2id;
            }
        }

        public override void Start()
        {
            base.Start();
            if (targetNode != null)
            {
                BaseBehaviour prevParent = targetNode.parent;
                BaseBehaviour newParent = project.references[object2id] as BaseBehaviour;
                if (newParent == null)
                {
                    newParent = scene;
                }

                // Re-parenting to the current parent is a no-op, which avoids removing and
                // re-appending the node.
                if (newParent != prevParent)
                {
                    // Removes the node and shifts later siblings left before shrinking by one,
                    // keeping their order: [A, T, B] becomes [A, B, B], then [A, B].
                    for (int i = 0; i < prevParent.children.Length; i++)
                    {
                        if (prevParent.children[i] == targetNode)
                        {
                            prevParent.children[i] = null;
                            for (int j = i; j < prevParent.children.Length - 1; j++)
                            {
                                prevParent.children[j] = prevParent.children[j + 1];
                            }
                            System.Array.Resize(ref prevParent.children, prevParent.children.Length - 1);
                            break;
                        }
                    }
                    // The node is always appended as the last child of its new parent.
                    if (newParent.children == null || newParent.children.Length == 0)
                    {
                        newParent.children = new BaseBehaviour[] { targetNode };
                    }
                    else
                    {
                        System.Array.Resize(ref newParent.children, newParent.children.Length + 1);
                        newParent.children[newParent.children.Length - 1] = targetNode;
                    }
                    targetNode.parent = newParent;
                    // The single-argument SetParent keeps the world position, so the node does not
                    // jump visually.
                    targetNode.transform.SetParent(newParent.transform);
                    // GetComponentInChildren checks the object itself before its children.
                    Node node = targetNode.GetComponentInChildren<Node>();
                    if (node != null)
                    {
                        node.UpdateVisibility();
                    }
                    // Ordering is rebuilt for the whole scene because the move changes both the
                    // old and the new branch.
                    scene.UpdateHierarchyOrder();
                    foreach (Node sceneNode in scene.children)
                    {
                        player.renderOrderManager.UpdateHierarchy(sceneNode);
                    }
                }
            }
            Complete();
        }
    }
}
