/*
 * Turns each registered component's virtual order into a renderer sorting order. A RenderOrder
 * multiplies its order by a million to get SortingOrder. RenderOrderManager collects IRenderOrder
 * components and, in the next LateUpdate after something is flagged, hands out descending values
 * starting at 31999, highest SortingOrder first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BookPlayer.Components;

namespace BookPlayer {

    public class RenderOrder : IRenderOrder
    {

        //renderer values
        private int renderOrder = 0;
        public int VirtualRenderOrder
        {
            get
            {
                // Example: order 3 gives 3000000.
                return (renderOrder * 1000000);
            }
        }

        public int SortingOrder { get; set; }

        private Action<int> onUpdate;

        private int rendererSortingOrder = 0;

        public int RendererSortingOrder
        {
            get
            {
                return rendererSortingOrder;
            }
            set
            {
                if (rendererSortingOrder != value)
                {
                    rendererSortingOrder = value;
                }
                // The handler runs on every assignment, even when the value has not changed.
                if (onUpdate != null)
                {
                    onUpdate(value);
                }
            }
        }

        public RenderOrder(int renderOrder, Action<int> onUpdate)
        {
            this.renderOrder = renderOrder;
            this.onUpdate = onUpdate;
            this.SortingOrder = VirtualRenderOrder;
        }
    }

    public class RenderOrderManager : MonoBehaviour {

        private List<IRenderOrder> components = new List<IRenderOrder>();
        private bool updateRequired;

        public void UpdateAll()
        {
            updateRequired = true;
        }

        public void RemoveAll()
        {
            components.Clear();
            updateRequired = false;
        }

        public void Register(IRenderOrder component)
        {
            components.Add(component);
            updateRequired = true;
        }

        /// <summary>
        /// Removing does not flag an update; the remaining values stay as they are until something
        /// else flags one.
        /// </summary>
        public void UnRegister(IRenderOrder component)
        {
            if (component != null)
            {
                components.Remove(component);
            }
        }

        /// <summary>
        /// Refreshes the cached SortingOrder and schedules a re-sort only when it changed.
        /// </summary>
        public void UpdatePosition(IRenderOrder c)
        {
            int value = c.VirtualRenderOrder;
            if (value != c.SortingOrder)
            {
                c.SortingOrder = value;
                updateRequired = true;
            }
        }

        public void UpdateHierarchy(Node node)
        {

            if (node.meshComponent != null)
            {
                this.UpdatePosition(node.meshComponent);
            }

            if (node.children != null)
            {
                foreach (Node child in node.children)
                {
                    this.UpdateHierarchy(child);
                }
            }
        }

        void LateUpdate()
        {
            if (updateRequired)
            {

                int renderOrder = 32000;

                // With SortingOrders 3000000, 2000000 and 1000000, the components get 31999, 31998
                // and 31997.
                foreach (var c in components.OrderBy(m => -m.SortingOrder))
                {
                    // Prefab components receive the counter by reference, so any numbers they take
                    // push the components after them lower.
                    c.RendererSortingOrder = --renderOrder;
                    //render order for UnityPrefabs
                    if (c is UnityPrefabComponent)
                    {
                        ((UnityPrefabComponent)c).SetRenderOrder(ref renderOrder);
                    }
                }

                updateRequired = false;
            }
        }
    }

}
