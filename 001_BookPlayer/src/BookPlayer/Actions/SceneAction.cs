using System.Collections;

namespace BookPlayer.Actions
{
	// Completes when the book switches to its scene; every active scene's scene actions hear each
	// switch, the shown scene's own included.
	public class SceneAction : BaseAction
	{
		int sceneId;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);
			sceneId = data.Get<int>("scene", -1);
		}

		public void OnSceneChange(Scene targetScene)
		{
			if (targetScene.id == sceneId)
			{
				Complete();
			}
		}
	}
}
