using System;
using System.Collections;
using UnityEngine;

namespace BookPlayer.UI
{
	// The page curl of the "screen_flip" transition of 2D books, drawn by its own camera on the
	// ScreenFlip layer above the scene cameras. Forward, a picture of the old page turns over to
	// the left and uncovers the new page; backward, the new page, drawn by its camera into a
	// texture, turns back from the left over a picture of the old one.
	public class ScreenFlip : MonoBehaviour
	{
		public Camera flipCamera;
		// The turning page, and the still picture that lies under it going backward.
		public Renderer sheet;
		public Renderer backdrop;
		public float time = 0.8f;

		// 0: the sheet lies flat over the screen; 1: it has turned over to the left.
		public float progress { get { return sheet.material.GetFloat("_Progress"); } }

		Texture2D still;
		RenderTexture incoming;
		Camera incomingCamera;

		public void PrepareForward(Action onComplete)
		{
			StartCoroutine(Capture(() =>
			{
				sheet.material.mainTexture = still;
				Show(0f, sheet);
				onComplete();
			}));
		}

		public void PrepareBackward(Camera camera, Action onComplete)
		{
			StartCoroutine(Capture(() =>
			{
				backdrop.material.mainTexture = still;
				incomingCamera = camera;
				if (camera != null)
				{
					incoming = new RenderTexture(Screen.width, Screen.height, 24) { name = "ScreenFlip new page" };
					camera.targetTexture = incoming;
				}
				sheet.material.mainTexture = incoming;
				Show(1f, sheet, backdrop);
				onComplete();
			}));
		}

		// Without a previous scene there is no page to turn.
		public void FlipForward(Action onComplete, bool animate)
		{
			Turn(animate ? 0f : 1f, 1f, onComplete);
		}

		public void FlipBackward(Action onComplete, bool animate)
		{
			Turn(animate ? 1f : 0f, 0f, onComplete);
		}

		// Puts the scene cameras back on the screen and takes the flip away.
		public void PostFlip()
		{
			Tween.Stop(this, "flip");
			if (incomingCamera != null)
			{
				incomingCamera.targetTexture = null;
				incomingCamera = null;
			}
			flipCamera.enabled = sheet.enabled = backdrop.enabled = false;
			sheet.material.mainTexture = backdrop.material.mainTexture = null;
			Destroy(still);
			Destroy(incoming);
			still = null;
			incoming = null;
		}

		// The screen as it was last drawn.
		IEnumerator Capture(Action onComplete)
		{
			yield return new WaitForEndOfFrame();
			Destroy(still);
			still = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false) { name = "ScreenFlip old page" };
			still.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			still.Apply();
			onComplete();
		}

		void Show(float startProgress, params Renderer[] renderers)
		{
			SetProgress(startProgress);
			foreach (var r in renderers)
			{
				r.enabled = true;
			}
			flipCamera.enabled = true;
		}

		void SetProgress(float f)
		{
			sheet.material.SetFloat("_Progress", f);
		}

		void Turn(float from, float to, Action onComplete)
		{
			Tween.Stop(this, "flip");
			if (from == to)
			{
				SetProgress(to);
				onComplete();
				return;
			}
			Tween.Value(time, 0).From(from).To(to).OnUpdate(f => SetProgress(f)).OnComplete(onComplete).Target(this).Tags("flip").Start();
		}
	}
}
