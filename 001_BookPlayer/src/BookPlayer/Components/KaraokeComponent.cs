using System;
using System.Collections;

namespace BookPlayer.Components
{
	/// <summary>
	/// A read-along text block of a page: words holds the start time of each of its words in the
	/// narration, and Index is its number in the page's karaoke texture.
	/// </summary>
	public class KaraokeComponent : BaseComponent
	{
		[NonSerialized] public float[] words;

		public override void Initialize(Hashtable data)
		{
			words = data.Get<float[]>("words", new float[0]);
		}

		/// <summary>
		/// Counted as the buttons count theirs: from 1, one for every karaoke block and every
		/// button among the scene's nodes before this one.
		/// </summary>
		public int Index
		{
			get
			{
				var index = 1;
				foreach (BaseBehaviour b in node.scene.children)
				{
					if (b == node) break;
					if (b.karaokeComponent != null) ++index;
					if (b.buttonComponent != null) ++index;
				}
				return index;
			}
		}
	}
}
