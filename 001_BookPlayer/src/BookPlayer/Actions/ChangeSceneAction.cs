/*
 * In a coroutine on the player, waits until loading and flip-book processing finish, then shows
 * the scene with the matching id as a popup or switches to it; if no scene matches, including the
 * default id of -1, it advances to the next page.
 */
using System.Collections;
using UnityEngine;

namespace BookPlayer.Actions
{
	public class ChangeSceneAction : BaseAction {
		int sceneId;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);
			
			sceneId = data.Get<int>("scene", -1);
		}

		public override void Start()
		{
			// base.Start is not called, so "Start" relations do not fire.
			player.StartCoroutine(ChangeScene());
		}
		
		IEnumerator ChangeScene()
		{
			while(player.loading) {
				yield return null;
			}
			
			while(player.flipBook != null && player.flipBook.processing) {
				yield return null;
			}

			foreach(var proj_scene in project.scenes) {
				if(proj_scene.id==sceneId) {
					if(proj_scene.type == Scene.Type.Popup) {
						player.ShowPopup(proj_scene);
					} else {
						player.SwitchToScene(proj_scene, null, false);
					}
					yield break;
				}
			}
			player.NextPage();
		}
	}
}
