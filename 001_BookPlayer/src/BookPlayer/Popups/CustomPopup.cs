/*
 * Popup subclass that adds no members, so it keeps BasePopup's empty hooks and completion
 * handling.
 */
using BookPlayer.Popups.Jigsaw;
using BookPlayer.Popups.MatchGame;
using BookPlayer.Popups.Maze;
using BookPlayer.Popups.Pipe;
using BookPlayer.Popups.Purchase;
using UnityEngine;
using UnityEngine.UI;

namespace BookPlayer.Popups {
	public class CustomPopup : BasePopup {
	}
}
