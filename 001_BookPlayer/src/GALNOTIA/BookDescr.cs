using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace GALNOTIA
{
	public class BookDescr
	{
		public int index;
		public string name;
		public string sceneName;
		public string xmlName;
		public string productId;
		
		public bool isFree;
		public bool isPreOpen;
		public bool isDownloaded;
        public bool isComingSoon = false;

        public bool enable = true;

        public int coinsCost = 200;
        public float usdCost = 1.99f;
	}
}
