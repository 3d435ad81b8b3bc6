/*
 * Positions this object at the sum of the two objects' world positions multiplied by ratio, either
 * once at Start or every frame. For example, (0,0,0) and (4,2,0) with ratio 0.5 give the midpoint
 * (2,1,0), while ratio 1 gives their sum (4,2,0).
 */
using UnityEngine;

namespace BookStore.UI
{
	public class AnchoredBetweenTwoObjects : MonoBehaviour 
	{
		public Type type;

		public GameObject obj1, obj2;

		public float ratio = 0.5f;

		void Start()
		{
			if (type == Type.PosOnStart) 
			{
				SetPosition ();
			}
		}

		void Update()
		{
			if (type == Type.PosOnUpdate) 
			{
				SetPosition ();
			}
		}

		public void SetPosition()
		{
			var pos = (obj1.transform.position + obj2.transform.position) * ratio;

			gameObject.transform.position = pos;
		}

		public enum Type
		{
			PosOnStart,
			PosOnUpdate
		}
	}
}
