/*
 * Provides a clickable mesh button for a book-player scene. Initialize and CreateMesh read its
 * settings from a hashtable and build a normal mesh, an optional active mesh with their materials,
 * and a collider mesh. Pointer events, Reset and audio-tag changes drive the Active property,
 * which swaps the mesh and materials shown by the renderer. AutoAnchor moves anchored buttons for
 * screen orientation and safe area, and keeps any PanelMovement's closed and open positions in
 * step. OnPointerClick dispatches on the Type parsed from ui_type to navigation, audio settings,
 * purchases, swipes and text actions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using BookPlayer.Misc;
using BookPlayer.Actions;

namespace BookPlayer.Components {
	public class ButtonComponent : MeshComponent, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler {
		/// <summary>
		/// Set in CreateMesh from the ui_type string; any unrecognised string gives None, and a
		/// None button does nothing when clicked.
		/// </summary>
		public Type type = Type.None;

		protected Mesh normalMesh;
		protected Mesh activeMesh;

		protected Material[] normalMaterials;
		protected Material[] activeMaterials;
		/// <summary>
		/// Per-button copies of activeMaterials, made by SetMask only when clipping is on, so the
		/// mask keyword and rect are set on the copies and not on activeMaterials; OnDestroy
		/// destroys them.
		/// </summary>
		protected Material[] activeMaterialsClone;

		bool clipping = false;

		int[] linkedPanelIds;

		PanelToggle.Type fadeType;

		Vector3 movement;

		bool anchored;

		int targetScene = -1;

		string url = null;

		bool active = false;

		/// <summary>
		/// The setter acts only on a real change. Switching to active needs an activeMesh, while
		/// switching back always restores the normal mesh. Example: setting true with no activeMesh
		/// updates the field but leaves the look unchanged. After each swap the vertex colours of
		/// the newly shown mesh are rewritten with color.
		/// </summary>
		bool Active {
			get {
				return active;
			}

			set {
				if (active != value) {
					active = value;

					if (active == false || activeMesh != null) {
						if (meshFilter != null && mesh != null) {
							mesh = active ? activeMesh : normalMesh;

							meshFilter.sharedMesh = mesh;

							if (active) {
								meshRenderer.sharedMaterials = activeMaterialsClone != null ? activeMaterialsClone : activeMaterials;
							} else {
								meshRenderer.sharedMaterials = materialsClone != null ? materialsClone : materials;
							}

							mesh.colors32 = GetColorsArray(mesh.vertexCount, color);
						}
					}
				}
			}
		}

		/// <summary>
		/// Set on pointer down and cleared on pointer up, click and Reset, so OnPointerEnter
		/// restores the active look only while a press that began on this button is still held.
		/// </summary>
		bool isOver = false;

		bool safeAreaEnabled = false;

		string[] tags = null;

		PanelMovement panelMovement;

		public override void Initialize(Hashtable data) {
			base.Initialize(data);

			clipping = data.Get<bool>("clipping");
			linkedPanelIds = data.Get<int[]>("linked_panels");
			// fade_type 0 means a plain fade. Any other value also moves the children from the centre.
			fadeType = data.Get<int>("fade_type") == 0 ? PanelToggle.Type.Fade : PanelToggle.Type.MoveFromCenter;
			movement = data.Get<Vector2>("movement");
			anchored = data.Get<bool>("anchored");
			// -1 means a Contents button goes to the page after the current one.
			targetScene = data.GetInt("target_scene", -1);
			url = data.Get<string>("url");

			// An explicit safe_area value wins; without one, only buttons in HUD scenes respect
			// the safe area.
			if (data.ContainsKey("safe_area")) {
				safeAreaEnabled = data.Get<bool>("safe_area");
			} else {
				safeAreaEnabled = node.scene.type == Scene.Type.HUD;
			}
		}

		/// <summary>
		/// Does nothing unless clipping is on. The clones are made once, on the first call, and
		/// later calls only update the mask rect on them.
		/// </summary>
		public override void SetMask(Vector4 maskRect) {
			if (clipping) {
				if (activeMaterials != null) {
					if (activeMaterialsClone == null) {
						activeMaterialsClone = new Material[activeMaterials.Length];

						for (int i = 0; i < activeMaterials.Length; i++) {
							activeMaterialsClone[i] = new Material(activeMaterials[i]);
						}
					}

					for (int i = 0; i < activeMaterials.Length; i++) {
						Material material = activeMaterialsClone[i];

						material.EnableKeyword("MASK");
						material.SetVector("_MaskRect", maskRect);
					}
				}

				base.SetMask(maskRect);
			}
		}

		protected override void CreateMesh(Hashtable data) {
			// Opacity defaults to 1 and is passed into the colour read from data.
			defaultOpacity = data.GetFloat("opacity", 1.0F);

			color = data.GetColor32("color", Color.white, defaultOpacity);

			string uiType = data.Get<string>("ui_type");

			switch (uiType) {
				case "EXIT": type = Type.Exit; break;
				case "SETTINGS": type = Type.Settings; break;
				case "MAIN_MENU": type = Type.MainMenu; break;

				case "CONTENTS": type = Type.Contents; break;

				case "READ_TO_ME": type = Type.ReadToMe; break;
				case "READ_MYSELF": type = Type.ReadMyself; break;

				case "PREV": type = Type.Previous; break;
				case "NEXT": type = Type.Next; break;

				case "URL": type = Type.Url; break;

				case "PANEL": type = Type.Panel; break;
				case "TOGGLE_PANEL": type = Type.TogglePanel; break;
				case "SWIPE_LEFT": type = Type.SwipeLeft; break;
				case "SWIPE_RIGHT": type = Type.SwipeRight; break;

				case "POPUP_COMPLETE": type = Type.PopupComplete; break;
				case "POPUP_CLOSE": type = Type.PopupClose; break;

				case "COINS": type = Type.BuyForCoins; break;
				case "REAL": type = Type.BuyForMoney; break;
				case "SUBSCRIBE": type = Type.BuyBySubscription; break;
				case "RATE": type = Type.Rate; break;
				case "SOCIAL": type = Type.Social; break;

				case "UI_TEXT_EXPAND": type = Type.UITextExpand; break;
				case "UI_TEXT_COLLAPSE": type = Type.UITextCollapse; break;
				case "UI_TEXT_FONT_P": type = Type.UITextSizePlus; break;
				case "UI_TEXT_FONT_M": type = Type.UITextSizeMinus; break;

				default: type = Type.None; break;
			}

			// Without a normal entry no meshes are built, and CreateRenderer skips the renderer as
			// well. Only the normal sub-mesh produces the collider mesh.
			if (data.ContainsKey("normal")) {
				CreateSubMesh(data, "normal", true, out normalMesh, out normalMaterials, true);
				CreateSubMesh(data, "active", false, out activeMesh, out activeMaterials, false);

				mesh = normalMesh;
				materials = normalMaterials;
			}

			// Entries that are not strings become null tags.
			ArrayList tagsArray = data["tags"] as ArrayList;

			if (tagsArray != null) {
				tags = new string[tagsArray.Count];

				for (int i = 0; i < tags.Length; i++) {
					tags[i] = tagsArray[i] as string;
				}
			}
		}

		/// <summary>
		/// Both meshes were created by this component, so they are destroyed here. mesh is cleared
		/// before base.OnDestroy because it points at one of them.
		/// </summary>
		protected override void OnDestroy() {
			if (normalMesh != null) {
				Destroy(normalMesh);
				normalMesh = null;
			}

			if (activeMesh != null) {
				Destroy(activeMesh);
				activeMesh = null;
			}

			mesh = null;

			base.OnDestroy();

			if (activeMaterialsClone != null) {
				for (int i = 0; i < activeMaterialsClone.Length; i++) {
					Destroy(activeMaterialsClone[i]);
				}
			}
		}

		protected override void CreateRenderer(Hashtable data) {
			if (data.ContainsKey("normal")) {
				base.CreateRenderer(data);
			}
		}

		/// <summary>
		/// The active field is computed first and Active is then set to its inverse, so the setter
		/// always sees a change and reapplies the look. Example: a non-Settings button gets active
		/// = true, then Active = false, which shows the normal mesh. A Settings button whose tags
		/// are all on also shows normal, and one with any tag off shows active.
		/// </summary>
		public override void Reset() {
			base.Reset();

			isOver = false;

			++ColliderReferenceCount;

			active = true;

			if (type == Type.Settings && tags != null) {
				for (int i = 0; i < tags.Length && active; i++) {
					active = active && node.player.audioManager.Get(tags[i]);
				}
			}

			Active = !active;

			if (node.scene.sceneCamera != null) {
				AutoAnchor(node.scene.sceneCamera.screenOrientation);
			}

			// An existing PanelMovement is reused; otherwise one is added. It receives positions
			// based on where the button sits now.
			if (type == Type.Panel) {
				panelMovement = gameObject.GetComponent<PanelMovement>();

				if (panelMovement == null) {
					panelMovement = gameObject.AddComponent<PanelMovement>();
				}

				panelMovement.node = node;

                UpdatePanelMovementPosition();

				panelMovement.linkedPanelIds = linkedPanelIds;
			}

			if (type == Type.TogglePanel) {
				PanelToggle panelToggle = gameObject.GetComponent<PanelToggle>();

				if (panelToggle == null) {
					panelToggle = gameObject.AddComponent<PanelToggle>();
				}

				panelToggle.node = node;
				panelToggle.type = fadeType;
			}
		}

		/// <summary>
		/// Returns null mesh and materials when the key is missing. If the entry has no materials
		/// list of its own, the entry for the player's locale is used, and failing that the default
		/// one. The normal flag decides which clone array the pool callback updates.
		/// </summary>
		private void CreateSubMesh(Hashtable data, string key, bool generateCollider, out Mesh mesh, out Material[] materials, bool normal) {
			data = data[key] as Hashtable;

			if (data == null) {
				mesh = null;
				materials = null;
				return;
			}

			if (!data.ContainsKey("materials")) {
				if (data.ContainsKey(node.player.locale)) {
					data = data.Get<Hashtable>(node.player.locale);
				} else {
					data = data.Get<Hashtable>("default");
				}
			}

			string shaderName = GetShaderName(data);

			ArrayList materialsArray = data.Get<ArrayList>("materials");

			materials = new Material[materialsArray.Count];

			for (int i = 0; i < materialsArray.Count; i++) {
				Hashtable materialData = materialsArray[i] as Hashtable;

				// The pool callback copies changed material properties into the clone at the same
				// index, if clones exist yet.
				materials[i] = node.player.materialPool.Register(node, shaderName, materialData.Get<string>("key"), materialData.Get<string>("key2"), (material, index) => {
					if (normal) {
						if (materialsClone != null) {
							materialsClone[index].CopyPropertiesFromMaterial(material);
						}
					} else {
						if (activeMaterialsClone != null) {
							activeMaterialsClone[index].CopyPropertiesFromMaterial(material);
						}
					}
				}, i);
			}

			Vector3[] vertices = data.Get<Vector3[]>("vertices");

			// Every vertex starts with the button's color.
			Color32[] colors = GetColorsArray(vertices.Length, color);

			ArrayList indexArray = data.Get<ArrayList>("indices");
			// Each entry of indices becomes one sub-mesh.
			int[][] indices = new int[indexArray.Count][];

			for (int i = 0; i < indices.Length; i++) {
				indices[i] = (int[])indexArray[i];
			}

			mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.uv = data.Get<Vector2[]>("uv0");
			mesh.uv2 = data.Get<Vector2[]>("uv1");
			mesh.colors32 = colors;
			mesh.subMeshCount = indices.Length;

			for (int i = 0; i < indices.Length; i++) {
				mesh.SetTriangles(indices[i], i);
			}

			mesh.RecalculateBounds();

			// Each triangle list is doubled with a copy of reversed winding, so every collider
			// triangle faces both ways. Example: for the triangle (a, b, c) with cnt = 3, slots 3
			// to 5 receive (b, a, c).
			if (generateCollider) {
				colliderMesh = new Mesh();

				colliderMesh.vertices = vertices;
				colliderMesh.subMeshCount = indices.Length;

				for (int i = 0; i < indices.Length; i++) {
					int[] ind = indices[i];
					int cnt = ind.Length;

					Array.Resize(ref ind, ind.Length * 2);

					for (int j = 0; j < cnt; j += 3) {
						ind[j + cnt + 1] = ind[j + 0];
						ind[j + cnt + 0] = ind[j + 1];
						ind[j + cnt + 2] = ind[j + 2];
					}

					colliderMesh.SetTriangles(ind, i);
				}

				colliderMesh.RecalculateBounds();
			}
		}

		/// <summary>
		/// The subscriptions here are paired with the unsubscriptions in OnDisable under the same
		/// conditions.
		/// </summary>
		protected override void OnEnable() {
			base.OnEnable();

			if (type == Type.Settings && tags != null) {
				node.player.audioManager.onChange += AudioStateChange;
			}

			node.player.screenOrientationManager.onOrientationChange += OnOrientationChange;

			AutoAnchor(node.player.screenOrientationManager.Orientation);

			UpdatePanelMovementPosition();
		}

		/// <summary>
		/// The closed position is the current local position; the open one is offset by movement,
		/// whose z is 0 because it was read as a Vector2.
		/// </summary>
		protected virtual void UpdatePanelMovementPosition() {
			if (panelMovement != null) {
				panelMovement.closedPosition = node.transform.localPosition;
				panelMovement.openPosition = panelMovement.closedPosition + movement;
			}
		}

		protected override void OnDisable() {
			base.OnDisable();

			if (type == Type.Settings && tags != null) {
				node.player.audioManager.onChange -= AudioStateChange;
			}

			node.player.screenOrientationManager.onOrientationChange -= OnOrientationChange;
		}

		/// <summary>
		/// Ignores tags this button doesn't hold. Otherwise it recomputes the same AND over all
		/// tags as Reset does.
		/// </summary>
		private void AudioStateChange(string tag, bool value) {
			if (tags != null && Array.IndexOf(tags, tag) >= 0) {
				bool v = true;

				for (int i = 0; i < tags.Length && v; i++) {
					v = v && node.player.audioManager.Get(tags[i]);
				}

				Active = !v;
			}
		}

		private int karaokeIndex = -1;

		/// <summary>
		/// Computed once and then cached. Counting starts at 1 and adds one for each scene child
		/// with a karaoke component and one for each button before this one. Example: children
		/// [karaoke, other button, this] give 1 + 1 + 1 = 3.
		/// </summary>
		private int GetKaraokeIndex() {
			if (karaokeIndex < 0) {
				karaokeIndex = 1;

				foreach (BaseBehaviour b in node.scene.children) {
					if (b.karaokeComponent != null) {
						++karaokeIndex;
					}

					if (b.buttonComponent != null) {
						if (b.buttonComponent == this) {
							break;
						} else {
							++karaokeIndex;
						}
					}
				}
			}

			return karaokeIndex;
		}

		private void OnOrientationChange(ScreenOrientationManager.ScreenOrientation orientation) {
			AutoAnchor(orientation, true);
		}

		/// <summary>
		/// Only anchored buttons move. The position is reset to its data value, and the sign of the
		/// resulting world x and y picks the screen edge whose safe-area inset becomes the world
		/// offset; a zero coordinate gets no offset and no shift.
		/// </summary>
		public void AutoAnchor(ScreenOrientationManager.ScreenOrientation orientation, bool animated = false) {
			if (anchored) {
				Vector3 prevPosition = node.transform.position;

				Vector3 position = node.data.Get<Vector3>("position", Vector3.zero);

				node.transform.localPosition = position;

				position = node.transform.position;

				Vector3 safeAreaOffset = Vector3.zero;

				if (safeAreaEnabled && node.scene.sceneCamera != null && node.scene.sceneCamera.renderCamera != null) {
					Rect safeArea = AnchorComponent.GetSafeArea();

					if (position.x < 0.0F) {
						safeAreaOffset.x = (node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(safeArea.xMin, 0.0F)) - node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(Vector2.zero)).x;
					} else if (position.x > 0.0F) {
						safeAreaOffset.x = (node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(safeArea.xMax, 0.0F)) - node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(Screen.width, 0.0F))).x;
					}

					if (position.y < 0.0F) {
						safeAreaOffset.y = (node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(0.0F, safeArea.yMin)) - node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(Vector2.zero)).y;
					} else if (position.y > 0.0F) {
						safeAreaOffset.y = (node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(0.0F, safeArea.yMax)) - node.scene.sceneCamera.renderCamera.ScreenToWorldPoint(new Vector2(0.0F, Screen.height))).y;
					}
				}

				if (orientation == ScreenOrientationManager.ScreenOrientation.Portrait) {
					float portraitSize = Mathf.Min(Screen.width, Screen.height);
					float portraitInvertedSize = Mathf.Max(Screen.width, Screen.height);

					float delta = 11.375F;

					if (position.x != 0) {
						position.x += position.x < 0 ? delta : -delta;
					}

					// Portrait shifts x by 11.375 toward the centre and moves y by this delta. At
					// 16:9 the delta is 11.375; at about 2.165:1 it is 11.375 + 26 × 0.218 ≈
					// 17.04.
					delta = 11.375F - 26.0F * (1.0F - portraitInvertedSize / portraitSize / (16.0F / 9.0F));

					if (position.y != 0) {
						position.y += position.y > 0 ? delta : -delta;
					}
				} else {
					float landscapeSize = Mathf.Max(Screen.width, Screen.height);
					float landscapeInvertedSize = Mathf.Min(Screen.width, Screen.height);

					// At 16:9 the delta is 0. At 2436x1125 it is 26 × (1 − 2.165 / 1.778) ≈ −5.67,
					// and adding it to a negative x moves that x further left.
					float delta = 26.0F * (1.0F - landscapeSize / landscapeInvertedSize / (16.0F / 9.0F));

					if (position.x != 0) {
						position.x += position.x < 0 ? delta : -delta;
					}
				}

				position += safeAreaOffset;

				// Tweens only when x or y changed and the object is active in the hierarchy. The
				// tween is tagged with the scene id, and the panel positions update once it
				// completes, so they match where the button ends up.
				if (animated && (Vector2)position != (Vector2)prevPosition && gameObject.activeInHierarchy) {
					Tween.Move(this, 0.2F, 0).To(position.x, position.y).Tags(new string[] { "scene-" + node.scene.id }).OnComplete (() => {
                        UpdatePanelMovementPosition();
                    }).Start();
				} else {
					node.transform.position = position;

                    UpdatePanelMovementPosition();
				}
			}
		}

		/// <summary>
		/// Settings buttons ignore presses for their look, which follows the audio state instead.
		/// In Contents and ReadPage scenes with a flip book, this button's karaoke index is written
		/// to both page materials.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData) {
			if (type != Type.Settings) {
				Active = true;
				isOver = true;
			}

			if ((node.scene.type == Scene.Type.Contents || node.scene.type == Scene.Type.ReadPage) && node.player.flipBook != null) {
				GetKaraokeIndex();
				node.scene.LeftPage.SetFloat("_Active", karaokeIndex);
				node.scene.RightPage.SetFloat("_Active", karaokeIndex);
			}
		}

		public void OnPointerEnter(PointerEventData eventData) {
			if (type != Type.Settings && isOver) {
				Active = true;
			}
		}

		public void OnPointerExit(PointerEventData eventData) {
			if (type != Type.Settings) {
				Active = false;
			}
		}

		public void OnPointerUp(PointerEventData eventData) {
			if (type != Type.Settings) {
				Active = false;
				isOver = false;
			}

			// _Active is reset only if it still holds this button's index, so a value set by
			// another button's press is kept.
			if ((node.scene.type == Scene.Type.Contents || node.scene.type == Scene.Type.ReadPage) && node.player.flipBook != null) {
				if (node.scene.LeftPage.GetFloat("_Active") == GetKaraokeIndex()) {
					node.scene.LeftPage.SetFloat("_Active", -1);
				}

				if (node.scene.RightPage.GetFloat("_Active") == GetKaraokeIndex()) {
					node.scene.RightPage.SetFloat("_Active", -1);
				}
			}
		}

		public void OnPointerClick(PointerEventData eventData) {
			// Clicks are ignored while anything is loading, while the flip book is processing, or
			// when the pointer was dragging.
			if (node.player.loading || node.player.assetsManager.Loading || node.player.flipBook != null && node.player.flipBook.processing) {
				return;
			}

			if (eventData.dragging) {
				return;
			}

			isOver = false;

			if (node.scene.type == Scene.Type.HUD && node.player.audioManager.Get("SoundFX")) {
				node.player.PlaySound(node.player.clickSound, (node.player.playerStoreBinding != null ? node.player.playerStoreBinding.SoundFXVolume : 1.0F) * node.player.audioManager.VolumeByTag("SoundFX"));
			}

			switch (type) {
				case Type.None: break;

				case Type.Exit:
					if (node.player.playerStoreBinding != null) {
						node.player.playerStoreBinding.SwitchBackToStore();
					}
					break;

				case Type.MainMenu:
					node.player.SwitchToMainMenu(null);
					break;

				case Type.Contents: {
					Scene targetScene = null;

					// A negative target picks the page after the current one, wrapping around:
					// with 5 pages and current index 4, (4 + 1) % 5 gives page 0. If the id is not
					// found, the first Contents scene is used, and if there is none, no switch
					// happens.
					if (this.targetScene < 0) {
						targetScene = node.player.project.pages[(node.player.GetCurrentPageIndex() + 1) % node.player.project.pages.Length];
					} else {
						targetScene = Array.Find(node.project.scenes, s => s.id == this.targetScene);
					}

					if (targetScene == null) {
						targetScene = Array.Find(node.project.scenes, s => s.type == Scene.Type.Contents);
					}

					if (targetScene != null) {
						int si = Array.IndexOf(node.project.scenes, targetScene);

						// A non-page target is advanced to the next scene that is a page. It stops
						// at a Contents scene or at the last scene.
						while (si < node.project.scenes.Length - 1 && Array.IndexOf(node.project.pages, targetScene) < 0) {
							if (targetScene.type == Scene.Type.Contents) {
								break;
							}

							si++;

							targetScene = node.player.project.scenes[si];
						}

						node.player.SwitchToScene(targetScene, null, false);
					}
				} break;

				// The mode and audio flags are set and UpdatePages is called before the page check
				// and the switch.
				case Type.ReadToMe:
					node.player.readMyself = false;
					node.player.audioManager.Set("narration", true);
					node.player.audioManager.Set("tips", false);
					node.player.project.UpdatePages();
					if (node.player.GetCurrentPage() == node.player.project.pages[0]) {
						node.player.SwitchToPage(1, null);
					} else {
						node.player.SwitchToPage(0, null);
					}
					break;

				case Type.ReadMyself:
					node.player.readMyself = true;
					node.player.audioManager.Set("narration", false);
					node.player.audioManager.Set("tips", true);
					node.player.project.UpdatePages();
					if (node.player.GetCurrentPage() == node.player.project.pages[0]) {
						node.player.SwitchToPage(1, null);
					} else {
						node.player.SwitchToPage(0, null);
					}
					break;

				case Type.Next:
					node.player.NextPage();
					break;

				case Type.Previous:
					node.player.PreviousPage();
					break;

				case Type.Url:
					if (!string.IsNullOrEmpty(url)) {
						node.player.playerStoreBinding.OpenURL(url);
					}
					break;

				// Toggling the look drives the tags: a button that becomes active turns every tag
				// off, and one that becomes inactive turns every tag on.
				case Type.Settings:
					Active = !Active;

					if (tags != null) {
						foreach (string tag in tags) {
							node.player.audioManager.Set(tag, !Active);
						}
					}

					break;

				// Only the first active SwipeAction on the current page is swiped.
				case Type.SwipeLeft:
					List<BaseAction> actions = node.player.GetCurrentPage().allSceneActions;

					for (int i = 0; i < actions.Count; i++) {
						BaseAction a = actions[i];
						if (a is SwipeAction) {
							SwipeAction sa = (SwipeAction)a;
							if (sa.IsActive) {
								sa.Swipe(SwipeAction.Direction.Left);
								break;
							}
						}
					}
					break;

				case Type.SwipeRight:
					List<BaseAction> actions2 = node.player.GetCurrentPage().allSceneActions;

					for (int i = 0; i < actions2.Count; i++) {
						BaseAction a = actions2[i];
						if (a is SwipeAction) {
							SwipeAction sa = (SwipeAction)a;
							if (sa.IsActive) {
								sa.Swipe(SwipeAction.Direction.Right);
								break;
							}
						}
					}
					break;

				case Type.PopupComplete:
					node.player.HidePopup(() => {}, true);
					break;

				case Type.PopupClose:
					node.player.HidePopup(() => {}, false);
					break;

				// Setting loading makes further clicks return early until the purchase callback
				// clears it and hides the popup.
				case Type.BuyForCoins:
					node.player.loading = true;
					node.player.playerStoreBinding.PurchaseBook(PlayerStoreBinding.PurchaseType.Coins, () => {
						node.player.loading = false;
						node.player.HidePopup(() => {}, false);
					});
					break;

				case Type.BuyForMoney:
					node.player.loading = true;
					node.player.playerStoreBinding.PurchaseBook(PlayerStoreBinding.PurchaseType.Money, () => {
						node.player.loading = false;
						node.player.HidePopup(() => {}, false);
					});
					break;

				case Type.BuyBySubscription:
					node.player.loading = true;
					node.player.playerStoreBinding.PurchaseBook(PlayerStoreBinding.PurchaseType.Subscription, () => {
						node.player.loading = false;
						node.player.HidePopup(() => {}, false);
					});
					break;

				// The page index is captured before the asynchronous rating flow. Touches stay
				// disabled until the callback runs.
				case Type.Rate: {
					int pageIndex = node.player.GetCurrentPageIndex();

					PhysicsRaycaster2D.touchesEnabled = false;
					node.player.playerStoreBinding.Rate(() => {
						PhysicsRaycaster2D.touchesEnabled = true;

						if (node.player.playerStoreBinding.IsRated) {
							// After a successful rating from a RateBefore scene, the player goes
							// to the RateAfter scene, or else to the next page clamped to the last
							// one. The transition is turned off for that switch and restored when
							// it completes.
							if (node.scene.filter == Scene.Filter.RateBefore) {
								Scene targetScene = Array.Find(node.player.project.scenes, p => p.filter == Scene.Filter.RateAfter);

								if (targetScene == null) {
									targetScene = node.player.player.project.pages[Mathf.Clamp(pageIndex + 1, 0, node.player.player.project.pages.Length - 1)];
								}

								if (targetScene != null) {
									Scene.Transition savedTransition = targetScene.transition;

									targetScene.transition = Scene.Transition.None;

									node.player.SwitchToScene(targetScene, () => {
										targetScene.transition = savedTransition;
									}, true);
								}
							}
						}
					});
				} break;

				case Type.Social:
					// Touches stay disabled until the social page callback runs.
					PhysicsRaycaster2D.touchesEnabled = false;
					node.player.playerStoreBinding.OpenSocialPage(url, () => {
						PhysicsRaycaster2D.touchesEnabled = true;
					});
					break;

				// The four text buttons act on the nearest UITextComponent among this object and
				// its parents, and do nothing if none is found.
				case Type.UITextExpand: {
					UITextComponent textComponent = gameObject.GetComponentInParent<UITextComponent>();
					if (textComponent != null) {
						textComponent.IsExpanded = true;
					}
				} break;

				case Type.UITextCollapse: {
					UITextComponent textComponent = gameObject.GetComponentInParent<UITextComponent>();
					if (textComponent != null) {
						textComponent.IsExpanded = false;
					}
				} break;

				case Type.UITextSizePlus: {
					UITextComponent textComponent = gameObject.GetComponentInParent<UITextComponent>();
					if (textComponent != null) {
						textComponent.IncreaseTextSize();
					}
				} break;

				case Type.UITextSizeMinus: {
					UITextComponent textComponent = gameObject.GetComponentInParent<UITextComponent>();
					if (textComponent != null) {
						textComponent.DecreaseTextSize();
					}
				} break;
			}
		}

		public void OnBeginDrag (PointerEventData eventData) {}

		/// <summary>
		/// OnDrag is virtual so subclasses can react to drags; the base button ignores them.
		/// </summary>
		public virtual void OnDrag (PointerEventData eventData) {}

		public enum Type {
			None,

			Exit,
			Contents,
			Settings,
			MainMenu,

			ReadToMe,
			ReadMyself,

			Previous,
			Next,

			Url,
			Panel,
			TogglePanel,
			SwipeLeft,
			SwipeRight,

			PopupComplete,
			PopupClose,

			BuyForCoins,
			BuyForMoney,
			BuyBySubscription,
			Rate,
			Social,

			UITextExpand,
			UITextCollapse,
			UITextSizePlus,
			UITextSizeMinus,
		}
	}
}
