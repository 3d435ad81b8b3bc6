/*
 * Shows the maze minigame. Initialize requests the maze image with repeat wrapping. PreparePlaying
 * creates the canvas's maze from columns, rows, map and the joystick flag, which defaults to
 * false, passing PopupComplete. StopPlaying hides it. The image field holds a texture only after
 * its callback has run.
 */
using System.Collections;
using BookPlayer.Popups.Maze;
using UnityEngine;

namespace BookPlayer.Popups {

	public class MazePopup : BasePopup {
		
		private Texture2D image;
		
		public override void Initialize() {
			base.Initialize();
			string imageName = scene.data.Get<string>("image"); 
			scene.player.assetsManager.Register<Texture2D>(scene, imageName, delegate (Texture2D texture) {
				if (texture != null) {
					texture.wrapMode = TextureWrapMode.Repeat;
				}
				image = texture;
			});
		}

		public override void PreparePlaying() {
			base.PreparePlaying();

			Maze.Maze maze = scene.player.popupCanvas.maze; 
			maze.Create(scene, image, scene.data.Get<int>("columns"), scene.data.Get<int>("rows"), scene.data.Get<Hashtable>("map"), scene.data.Get<bool>("joystick", false), PopupComplete);
			maze.gameObject.SetActive(true);
		}
		
		public override void StopPlaying() {
			base.StopPlaying();

			Maze.Maze maze = scene.player.popupCanvas.maze;
			maze.gameObject.SetActive(false);
		}
	}
}
