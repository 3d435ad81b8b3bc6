using UnityEngine;

namespace BookPlayer
{
	// Base of the scripts in a book's add-on scenes ("<name>-addon", loaded with the page that
	// lists them): each registers itself with the player and is told when a scene prepares to
	// play.
	public class BaseAddon : MonoBehaviour
	{
		protected virtual void Awake()
		{
			if (Player.instance != null)
			{
				Player.instance.addons.Add(this);
			}
		}

		public virtual void SceneInitialize(Scene scene)
		{
		}
	}
}
