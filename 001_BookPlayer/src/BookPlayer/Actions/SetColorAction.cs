/*
 * On Start, copies the configured color, white by default, into the static selectedColor shared by
 * all instances, then completes.
 */
using System.Collections;
using UnityEngine;

namespace BookPlayer.Actions
{
    public class SetColorAction : BaseAction
    {
        Color32 color;

        public static Color32 selectedColor = new Color32(255, 255, 255, 255);

        public SetColorAction() { }

        public override void Initialize(Hashtable data)
        {
            base.Initialize(data);
            color = data.Get<Color32>("color", new Color32(255, 255, 255, 255));
        }

        public override void Start()
        {
            base.Start();
            selectedColor = color;
            Complete();
        }
    }
}
