/*
 * Animates the target node's camera zoom, position and rotation over `time` seconds in real time,
 * using easing built from the data's ease type and function names. All three tweens carry the
 * "camera-action" tag and the scene tag, so a new Start stops that node's earlier camera tweens,
 * and scene pausing reaches them. When the move tween completes it calls Complete, which stops the
 * other tweens through StopPlaying and fires "Complete" relations. For perspective flip-book
 * cameras, a cameraMoving counter stays raised while the move runs.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BookPlayer.Actions
{
	public class CameraAction : BaseAction {
		float targetZoom;
		Vector3 targetVector;
		Vector3 targetRotate;
		
		Tween.EaseType easeType;

		Tween.Base moveTween;

		Tween.Base zoomTween;

		Tween.Base rotateTween;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);

			{
				var easeTypeName = data.Get<string>("ease_type");
				var easeFunctionName = data.Get<string>("ease_function");

				if(easeTypeName == "easeNone" || easeFunctionName == "Power0") {
					easeType = Tween.EaseType.None;
				} else {
					// The function name maps one step up, so "easeIn" with "Power2" becomes
					// "easeInCubic" and is parsed by name; Enum.Parse throws if the combined name
					// is not a member of the enum.
					var str = easeTypeName;
					switch(easeFunctionName) {
						case "Power1": str += "Quad"; break;
						case "Power2": str += "Cubic"; break;
						case "Power3": str += "Quart"; break;
						case "Power4": str += "Quint"; break;
						case "Bounce": str += "Bounce"; break;
						case "Circ": str += "Circ"; break;
						case "Expo": str += "Expo"; break;
						case "Sine": str += "Sine"; break;
						// An unknown ease function falls back to no ease.
						default: str = null; break;
					}
					easeType = str != null ? (Tween.EaseType)Enum.Parse(typeof(Tween.EaseType), str) : Tween.EaseType.None;
				}
			}

			targetZoom = data.GetFloat("target_zoom", 1f);
			targetVector = data.Get<Vector3>("target_vector", Vector3.zero);
			// The rotation is given in radians and stored in degrees.
			targetRotate = data.Get<Vector3>("target_rotation", Vector3.zero) * Mathf.Rad2Deg;
		}

		public override void Start()
		{
			// "Start" relations fire before any tween begins.
			base.Start();

			if(targetNode != null && targetNode.cameraComponent != null) {
				Tween.Stop(targetNode, "camera-action");

				bool moveFlipBookCamera = player.flipBook != null
										  && !targetNode.cameraComponent.isOrthographic
										  && targetNode.cameraComponent.renderCamera == null;

				if(moveFlipBookCamera) {
					player.flipBook.cameraControl.cameraMoving++;
				}

				// The zoom tween sets no Ease, so it uses the tween's default; each step
				// re-applies the camera position.
				zoomTween =
					Tween.Value(time)
						.From(targetNode.cameraComponent.Zoom)
						.To(targetZoom)
						.OnUpdate(f => {
							targetNode.cameraComponent.Zoom = f;
							targetNode.cameraComponent.UpdatePosition();
						})
						.Target(targetNode)
						.Tags("camera-action", scene.tweenSceneTag)
						.RealTime
						.Start();

				if(!targetNode.cameraComponent.isOrthographic && targetNode.cameraComponent.renderCamera == null) {
					// Rotation is negated before tweening, and applies only to perspective cameras
					// with no render camera. It starts before the move, whose completion stops the
					// others, so it takes its last step.
					rotateTween = Tween.Rotate(targetNode, time).To(-targetRotate)
									.Ease(easeType)
									.RealTime
									.Tags("camera-action", scene.tweenSceneTag)
									.OnComplete(() =>
													targetNode.cameraComponent.UpdatePosition())
									.Start();
				}

				moveTween = Tween.Move(targetNode, time).To(targetVector)
								.Ease(easeType)
								.RealTime
								.Tags("camera-action", scene.tweenSceneTag)
								.OnFinal(() => {
									// The captured flag makes the decrement happen once, matching
									// the single increment above.
									if(moveFlipBookCamera) {
										player.flipBook.cameraControl.cameraMoving--;
										moveFlipBookCamera = false;
									}
								})
								.OnComplete(Complete)
								.Start();
				
				// Tweens started while the scene is paused are paused immediately, so that Unpause
				// resumes them together.
				if(scene.IsPaused) {
					zoomTween.Pause();
					moveTween.Pause();
					rotateTween?.Pause();
				}
			}
		}

		public override void StopPlaying()
		{
			base.StopPlaying();

			// The fields are nulled so that later StopPlaying calls do nothing.
			if(moveTween != null) {
				moveTween.Stop();
				moveTween = null;
			}
			if(zoomTween != null) {
				zoomTween.Stop();
				zoomTween = null;
			}
			if(rotateTween != null) {
				rotateTween.Stop();
				rotateTween = null;
			}
		}
	}
}
