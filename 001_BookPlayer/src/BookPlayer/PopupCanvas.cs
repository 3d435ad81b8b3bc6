using UnityEngine;

namespace BookPlayer
{
	// The canvas the popup widgets are drawn on with the open popup's camera, over a backdrop that
	// fades in behind the popup. Each widget is shown by its popup while it plays.
	public class PopupCanvas : MonoBehaviour
	{
		public Canvas canvas;
		public CanvasGroup fadeCanvas;

		public Popups.Jigsaw.Jigsaw jigsaw;
		public Popups.Maze.Maze maze;
		public Popups.Pipe.Pipe pipe;
		public Popups.MatchGame.MatchGame matchGame;
		public Popups.Purchase.Purchase purchase;
	}
}
