/*
 * Animates a glow on a node's mesh by tweening four material values between a start and an end
 * value. Initialize turns the ease_type and ease_function strings into a Tween.EaseType and reads
 * the value ranges and loop settings. Start calls Play, which builds a single tween whose update
 * writes interpolated values into every cloned material of the target mesh. When that tween
 * completes it either replays through Play, optionally after a delay tween, or clears itself and
 * calls Complete. Pause, Unpause and StopPlaying act on whichever tween the shared field holds,
 * either the glow tween or the delay tween.
 */
using System;
using System.Collections;
using UnityEngine;

using BookPlayer.Components;

namespace BookPlayer.Actions
{
	[System.Serializable]
	public class GlowAction : BaseAction
	{	
		/// <summary>
		/// Each Vector2 below holds the start value in x and the end value in y.
		/// </summary>
		private Tween.EaseType easeType;
		private Vector2 size;
		private Vector2 center;
		private Vector2 power;
		private Vector2 opacity;
		private float interval;
		private bool loop;
		private bool pingPong;

		/// <summary>
		/// Holds the running glow tween, or the interval delay tween between loop passes, so that
		/// pause and stop reach either one.
		/// </summary>
		private Tween.Base tween;

		public GlowAction ()
		{
			
		}

		public override void Initialize (Hashtable data)
		{
			base.Initialize (data);

			string easeTypeName = data.Get<string> ("ease_type");
			string easeFunction = data.Get<string> ("ease_function");

			if (easeTypeName == "easeNone" || easeFunction == "Power0") {
				easeType = Tween.EaseType.linear;
			} else {
				// The ease type name gets a suffix for the chosen family, so "easeIn" with
				// "Power2" builds "easeInCubic"; Enum.Parse throws if the built key is not a
				// member name.
				string easeTypeKey = easeTypeName;
				switch (easeFunction) {
				case "Power1":
					easeTypeKey += "Quad";
					break;
				case "Power2":
					easeTypeKey += "Cubic";
					break;
				case "Power3":
					easeTypeKey += "Quart";
					break;
				case "Power4":
					easeTypeKey += "Quint";
					break;
				case "Bounce":
					easeTypeKey += "Bounce";
					break;
				case "Circ":
					easeTypeKey += "Circ";
					break;
				case "Expo":
					easeTypeKey += "Expo";
					break;
				case "Sine":
					easeTypeKey += "Sine";
					break;
				// An unknown ease function falls back to a linear ease.
				default:
					easeTypeKey = "linear";
					break;
				}

				easeType = (Tween.EaseType)System.Enum.Parse (typeof(Tween.EaseType), easeTypeKey);
			}
				
			size = data.Get<Vector2>("size", Vector2.zero);
			opacity = data.Get<Vector2>("opacity", Vector2.one);
			center = data.Get<Vector2>("center", Vector2.zero);
			power = data.Get<Vector2>("power", Vector2.zero);
			interval = data.GetFloat("interval", 0.0f);
			loop = data.Get<bool>("loop", false);
			pingPong = data.Get<bool> ("ping_pong", false);

			// Both ends of the _Pow range are kept within 0.0001..1000, so a missing power
			// (default zero) becomes 0.0001.
			power.x = Mathf.Clamp (power.x, 0.0001f, 1000);
			power.y = Mathf.Clamp (power.y, 0.0001f, 1000);
		}

		public override void Start ()
		{
			base.Start ();

			Play ();

		}

		private void Play(){

			// Targets without a GlowMeshComponent leave Play without starting a tween.
			if ( targetNode == null || targetNode.meshComponent == null || !(targetNode.meshComponent is GlowMeshComponent )) {
				return;
			}

			// A glow that is still running is stopped and hidden before it restarts; the next
			// check also stops a tween that is paused or already stopped.
			if(tween != null && !tween.stop && !tween.paused){ /// Cheking if we're already playing an anim
				tween.Stop ();
				((GlowMeshComponent)targetNode.meshComponent).Hide ();
			}

			if (tween != null) {
				tween.Stop ();
			}

			// f is the eased progress; each material gets Lerp(x, y, f), so opacity (0, 1) at f =
			// 0.5 writes 0.5.
			tween = Tween.Value (time, 0).OnUpdate (delegate(float f) {
				
				if (targetNode != null && targetNode.meshComponent != null)
				{
					Material[] materials = targetNode.meshComponent.MaterialsClone;

					if(materials!=null){
						foreach(Material material in materials){
							if (material != null) {
								material.SetFloat ("_Opacity", Mathf.Lerp (opacity.x, opacity.y, f));
								material.SetFloat ("_Center", Mathf.Lerp (center.x, center.y, f));
								material.SetFloat ("_Size", Mathf.Lerp (size.x, size.y, f));
								material.SetFloat ("_Pow", Mathf.Lerp (power.x, power.y, f));
							}
						}
					}
				}

			}).Target (targetNode).Tags(scene.tweenSceneTag).Ease(easeType).SetPingPong(pingPong).OnComplete(delegate() {
				// Storing the delay tween in the field lets Pause and StopPlaying reach it while
				// the loop waits between passes.
				if (loop) {
					if (interval > 0.0f) {
						tween = Tween.Delay (interval, new Action (Play)).Tags(scene.tweenSceneTag).Start ();
					} else {
						Play ();
					}
				} else {
					tween = null;
					Complete ();
				}
			}).Start ();

			// A pass that begins while the scene is paused starts paused, so it does not run until
			// Unpause.
			if (scene.IsPaused)
			{
				tween.Pause ();
			}

		}

		public override void Pause ()
		{
			base.Pause ();

			if (tween != null)
			{
				tween.Pause ();
			}
		}

		public override void Unpause ()
		{
			base.Unpause ();

			if (tween != null)
			{
				tween.Unpause ();
			}
		}

		public override void StopPlaying ()
		{
			base.StopPlaying ();

			// Stopping hides the glow and drops the tween, so the next Play starts with no tween
			// to stop.
			if (targetNode != null && targetNode.meshComponent != null && targetNode.meshComponent is GlowMeshComponent ) {
				((GlowMeshComponent)targetNode.meshComponent).Hide ();
			}

			if (tween != null) {
				tween.Stop ();
				tween = null;
			}
		}


	}


}
