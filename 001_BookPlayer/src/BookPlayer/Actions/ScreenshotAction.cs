/*
 * Saves the rendered screen as a JPEG in the temporary cache and hands its path to the player's
 * store binding onScreenshot callback. Start attaches a MakeScreenshot component to the scene's
 * render camera, but only if that callback exists. The component writes the file after the camera
 * renders. Update polls isDone, removes the component, invokes the callback if the file exists,
 * and completes.
 */
using System.IO;
using UnityEngine;
using BookPlayer;

namespace BookPlayer.Actions
{
    public class ScreenshotAction : BaseAction
    {
        MakeScreenshot makeScreenshot = null;

        public ScreenshotAction() { }
		
        public override void Start()
        {
            base.Start();
			// The null check stops a restart from attaching a second component while a capture is
			// pending.
			if (makeScreenshot == null && player.playerStoreBinding != null && player.playerStoreBinding.onScreenshot != null)
			{
				makeScreenshot = scene.sceneCamera.renderCamera.gameObject.AddComponent<MakeScreenshot>();
				// Fixed file name, so each capture overwrites the previous one.
				makeScreenshot.path = Application.temporaryCachePath + "/screenshot.jpg";
			}
        }

        public override void Update()
        {
            base.Update();
			
			if (makeScreenshot != null && makeScreenshot.isDone)
			{
				string path = makeScreenshot.path;
				
				UnityEngine.Object.Destroy(makeScreenshot);
				makeScreenshot = null;
				
				if (File.Exists(path) && player.playerStoreBinding != null && player.playerStoreBinding.onScreenshot != null)
				{
					player.playerStoreBinding.onScreenshot.Invoke(path);
				}
				Complete();
			}
        }
		
		/// <summary>
		/// OnPostRender runs after the camera it is attached to finishes rendering, so ReadPixels
		/// sees the finished frame; isDone limits it to one capture.
		/// </summary>
		public class MakeScreenshot : MonoBehaviour
		{
			public string path;
			public bool isDone = false;
			
			void OnPostRender()
			{
				if (!isDone)
				{
					Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
					texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
					File.WriteAllBytes(path, texture.EncodeToJPG());
					// The texture is only needed for encoding and is destroyed right after to free
					// it.
					Destroy(texture);
					isDone = true;
				}
			}
		}
	}
}
