using System;
using System.Collections;

namespace BookPlayer.Actions
{
	// Opens the popup scene sceneId and stays active while it is open: closing the popup
	// completes it (or stops it) and fires its "Close" relations.
	public class PopupAction : BaseAction
	{
		public int sceneId = -1;
		public bool isActive;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);
			sceneId = data.Get<int>("scene", -1);
		}

		public override void Start()
		{
			base.Start();
			isActive = true;
			project.currentPopupAction = this;
			player.StartCoroutine(ShowPopup());
		}

		public override void StopPlaying()
		{
			isActive = false;
			base.StopPlaying();
		}

		// An action started during a scene switch waits for it, as the popup cannot open before.
		IEnumerator ShowPopup()
		{
			while (player.loading)
			{
				yield return null;
			}
			if (isActive)
			{
				player.ShowPopup(Array.Find(project.scenes, s => s.id == sceneId));
			}
		}
	}
}
