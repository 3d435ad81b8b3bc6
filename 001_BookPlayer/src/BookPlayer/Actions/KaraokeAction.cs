using UnityEngine;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Plays the narration of a read-along block, as an audio action does, and moves the page's
	/// karaoke highlight word by word with it: _Index is the block, _From and _To the word being
	/// read (1-based; 0 when none).
	/// </summary>
	public class KaraokeAction : AudioAction
	{
		int word = -1;

		public override void Start()
		{
			word = 0;
			base.Start();
		}

		public override void Update()
		{
			base.Update();
			var karaoke = targetNode != null ? targetNode.karaokeComponent : null;
			if (word < 0 || karaoke == null) return;
			var time = targetNode.audioComponent != null ? targetNode.audioComponent.GetTime() : audioSource != null ? audioSource.time : 0f;
			var next = word;
			while (next < karaoke.words.Length && karaoke.words[next] <= time) next++;
			if (next != word)
			{
				word = next;
				Highlight(karaoke.Index, word);
			}
		}

		public override void StopPlaying()
		{
			base.StopPlaying();
			if (word > 0) Highlight(1, 0);
			word = -1;
		}

		void Highlight(int index, int word)
		{
			foreach (var page in new[] { scene.LeftPage, scene.RightPage })
			{
				if (page == null) continue;
				page.SetFloat("_Index", index);
				page.SetFloat("_From", word);
				page.SetFloat("_To", word);
			}
		}
	}
}
