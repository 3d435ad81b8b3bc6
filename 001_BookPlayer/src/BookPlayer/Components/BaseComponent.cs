/*
 * Base for player components: a node reference plus virtual Initialize-from-hashtable and Reset
 * hooks that subclasses override.
 */
using UnityEngine;

namespace BookPlayer.Components
{
    public class BaseComponent : MonoBehaviour
    {
        [HideInInspector]
        public Node node;

        public virtual void Initialize(System.Collections.Hashtable data)
        {

        }


        public virtual void Reset()
        {
                
        }
    }
}
