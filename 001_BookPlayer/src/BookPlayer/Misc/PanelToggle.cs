/*
 * Shows or hides a node's children as a group when the node is clicked or is driven through Show,
 * Hide or SetProgress. Setting Visible fades all the children's opacity together, and in
 * MoveFromCenter mode it also moves each child between the centre and its stored "position".
 * OnEnable sets the hidden state at once, with no tween.
 */
using UnityEngine;
using static Tween;
using UnityEngine.EventSystems;
using System;

namespace BookPlayer.Misc {
	public class PanelToggle : HUDPanel, UnityEngine.EventSystems.IPointerClickHandler {
		public enum Type { Fade, MoveFromCenter };
		public Type type;

		bool visible;
		public bool Visible {
			get {
				return visible;
			}
			set {
				// Repeated calls with the same value return early, so SetProgress can be called
				// every frame without restarting the tweens.
				if (visible == value) {
					return;
				}
				visible = value;
					
				if (node.children != null && node.children.Length > 0) {
					if (type == Type.MoveFromCenter) {
						foreach (Node child in node.children) {
							Tween.Move(child, 0.25f, 0).To(visible ? child.data.Get<Vector3>("position"):Vector3.zero).Tags("hud-panel").Start();
						}
					}

					// The fade starts from the opacity of the first child that has a mesh
					// component; Tween.Stop(this) cancels a fade still running, since fades are
					// targeted at this object.
					Node meshChild = Array.Find(node.children, delegate(BaseBehaviour n) {
						return n != null && n.meshComponent != null;
					}) as Node;
					if (meshChild != null) {
						Tween.Stop (this);
						Tween.Value (0.1f, 0).From (meshChild.Opacity).To (visible ? 1 : 0).OnUpdate (delegate(float f) {
							foreach (Node child2 in node.children) {
								child2.Opacity = f;
							}
						}).Target(this).Tags("hud-panel").Start();
					}
				}
			}
		}
	
		public void OnPointerClick (UnityEngine.EventSystems.PointerEventData eventData){
			Visible = !Visible;
		}

		public override void Show() {
			Visible = true;
		}
		
		public override void Hide() {
			Visible = false;
		}
		
		public override void SetProgress(float progress) {
			Visible = progress >= 0.5f;
		}
		
		public override void OnEnable() {
			base.OnEnable();
			visible = false;
			if (node.children != null) {
				if (type == Type.MoveFromCenter) {
					foreach (Node child in node.children) {
						child.transform.localPosition = Vector3.zero;
					}
				}
				
				foreach (Node child in node.children) {
					child.Opacity = 0;
				}
			}
		}
	}
}
