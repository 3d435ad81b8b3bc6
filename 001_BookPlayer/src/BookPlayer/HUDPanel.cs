/*
 * Base for HUD panels: while enabled, each panel sits in its scene's hudPanels list, which is
 * created on first use, and it leaves the list when disabled. Show, Hide and SetProgress do
 * nothing until a subclass overrides them; node must be set before enabling.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer {
    public class HUDPanel : MonoBehaviour {

        public Node node;

        public virtual void Show() {}
        public virtual void Hide() {}
        public virtual void SetProgress(float progress) {}

        public virtual void OnEnable()
        {
            if (node.scene.hudPanels == null)
            {
                node.scene.hudPanels = new List<HUDPanel>();
            }

            node.scene.hudPanels.Add(this);
        }

        public virtual void OnDisable()
        {
            if (node.scene.hudPanels != null)
            {
                node.scene.hudPanels.Remove(this);
            }
        }
    }
}
