/*
 * Publishes brush radius and hardness as static properties shared by every instance. Awake resets
 * them to 50 and 5. Start overwrites each one only when its configured value is non-negative, and
 * the -1 default means keep the current value.
 */
using System.Collections;

namespace BookPlayer.Actions
{
    public class SetBrushAction : BaseAction
    {
        public static float Radius { get; set; }
        public static float Hardness { get; set; }

        float radius;
        float hardness;
		
		public SetBrushAction() { }
		
		public override void Initialize(Hashtable data)
        {
            base.Initialize(data);
			radius = data.GetFloat("radius", -1f);
			hardness = data.GetFloat("hardness", -1f);
        }
		
		public override void Awake()
		{
			base.Awake();
			Radius = 50f;
			Hardness = 5f;
		}
		
        public override void Start()
        {
			if (radius >= 0)
			{
				Radius = radius;
			}
			
			if (hardness >= 0)
			{
				Hardness = hardness;
			}
			
            base.Start();
        }
	}
}
