/*
 * Shows a text hint for the action's time and completes when a "wait-close" delay tween on this
 * action ends. Initialize reads the style options, swaps in text for the player's locale when
 * present, and picks the popup HUD's hint for popup scenes or the main HUD's hint otherwise. Start
 * passes the options to that shared Hint, shows it and starts the delay. Stop hides the hint while
 * it is visible.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BookPlayer.Actions
{
	[System.Serializable]
	public class HintAction : BaseAction
	{	
		private string text;
		private Hint.Position position;

		/// <summary>
		/// Stops Start from showing the hint again while it is already up; the hint's close
		/// callback clears it.
		/// </summary>
		private bool visible = false;
		
		private int width;
		private int height;
		private int size;
		private Color32 color;
		private bool hasBorder;
		
		private string font;
		
		private Hint hint;

		public HintAction ()
		{
			
		}

		public override void Initialize (Hashtable data)
		{
			base.Initialize (data);

			text = data.Get<string>("text");
			font = data.Get<string>("font");
			// Sizes are read as floats and truncated to int; text size defaults to 20.
			size = (int)data.GetFloat("size", 20.0f);
			width = (int)data.GetFloat("width", 0);
			height = (int)data.GetFloat("height", 0);
			color = data.Get<Color32>("color", Color.white);
			hasBorder = data.Get<bool>("has_border", false);

			Hashtable locales = data.Get<Hashtable> ("locales");

			if (locales!=null) {
				// locales is keyed by player.locale, and a locale without "text" keeps the base
				// text.
				Hashtable localeData = locales.Get<Hashtable>(player.locale);

				if (localeData!=null) {
					text = localeData.Get<string>("text", text);
				}
			}

			var positionString = data.Get<string> ("position");

			// Only "top" and "bottom" are recognised; other values leave the enum default.
			switch (positionString) {
				case "top":

					position = Hint.Position.Top;

					break;
				case "bottom":

					position = Hint.Position.Bottom;

					break;
			}

			if (scene.type == Scene.Type.Popup || scene.type == Scene.Type.HUDPopup) {
				hint = this.player.popupHud.hint;
			} else {
				hint = this.player.hud.hint;
			}

		}

		public override void Initialize (BaseAction action)
		{
			base.Initialize (action);

			HintAction specificAction = action as HintAction;

			if (specificAction != null) {
				this.text = specificAction.text;
				this.position = specificAction.position;
				this.width = specificAction.width;
				this.height = specificAction.height;
				this.color = specificAction.color;
				this.hasBorder = specificAction.hasBorder;
				this.font = specificAction.font;
				this.size = specificAction.size;
				// The clone shares the same Hint instance as its source.
				this.hint = specificAction.hint;
			}
		}

		public override void Start ()
		{

			if (!visible) {

				hint.SetOptions (width, height, color, font, size, hasBorder);

				// If the hint closes itself, the callback cancels the wait-close delay, so
				// Complete is not reached through it.
				hint.Show (position, text, time, delegate {
					visible = false;
					Tween.Stop (this, "wait-close");
				});

				visible = true;

				// Any earlier delay is cancelled first, so only one wait-close tween is left
				// pending.
				Tween.Stop (this, "wait-close");
				Tween.Delay (time, delegate {
					this.Complete ();
				}).Target (this).Tags (new string[] { "wait-close", scene.tweenSceneTag }).Start ();

			} 

			// base.Start runs even when the hint was already visible.
			base.Start ();

		}

		public override void Stop ()
		{
			if (visible) {
				hint.Hide ();
			}

			base.Stop ();
		}

		public override void StopPlaying ()
		{
			base.StopPlaying ();

			Tween.Stop (this, "wait-close");
		}

	}


}
