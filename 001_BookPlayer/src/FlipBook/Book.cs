/*
 * Drives a 3D flip-book. It maps each page index to a book-thickness value, runs tweened page and
 * cover flips when the player changes pages, and in LateUpdate turns mouse or touch drags on the
 * cover into hand-driven flips. Taps on the open spread are converted to normalized page
 * coordinates and hit-tested against the current scene's ButtonComponents. Hand flips share state
 * through the flipping, coverFlipping, flippingByFinger, loading and processing flags.
 * StartFlippingByHand loads the target page while the finger drags, and CancelFlippingByHand or
 * CompleteFlippingByHand runs once pagesProgress settles at 0 or 1.
 */
using System;
using System.Collections.Generic;
using BookPlayer;
using BookPlayer.Components;
using BookPlayer.Misc;
using UnityEngine;
using UnityEngine.UI;

namespace FlipBook
{
	public class Book : MonoBehaviour
	{
		public Cover cover;
		public CameraControl cameraControl;
		public Material defaultLeftPage, defaultRightPage, backgroundMaterial, floorMaterial, tableMaterial;
		public Texture2D defaultBackground, defaultFloor, defaultTable;
		/// <summary>
		/// True while a tweened flip, hand flip, cover drag or scene switch is running; LateUpdate
		/// refuses to start a new drag while it is set.
		/// </summary>
		public bool processing { get; private set; }
		public ParticleSystem flipParticles;
		public Collider coverCollider;
		public AudioClip pageFlipSound;
		[NonSerialized] public bool flipByHandEnabled = true;
		[NonSerialized] public Player player;
		/// <summary>
		/// Material instances owned by this Book, created on the first SetLeft/RightFlippingPage
		/// call, reused afterwards and destroyed in OnDisable.
		/// </summary>
		Material leftFlippingPage;
		Material rightFlippingPage;
		/// <summary>
		/// Book-thickness value per page in the 0..1 range, written to cover.bookProgress.
		/// </summary>
		float[] pagesProgress;
		/// <summary>
		/// During a flip, cover.bookProgress is interpolated from currentBookProgress to
		/// targetBookProgress by cover.pagesProgress.
		/// </summary>
		float currentBookProgress;
		float targetBookProgress;
		bool loading;
		bool cancelLoading;
		bool flipping;
		bool flippingByFinger;
		bool coverFlipping;
		/// <summary>
		/// Page index a hand flip is heading to, or -1 when the drag moves the cover instead of a
		/// page.
		/// </summary>
		int flipTargetPage = -1;
		Vector3 flipStartPoint;
		Vector3 mouseDownPosition;
		float flipPrevPos;
		float flipSpeed;
		float mouseDownTime;
		bool autoFlip;
		/// <summary>
		/// Reused raycast buffer, so at most 8 hits are examined per frame.
		/// </summary>
		RaycastHit[] hits = new RaycastHit[8];
		bool pageHit;
		ButtonComponent activeButton;
		Scene loadedScene;

		void Start()
		{
			backgroundMaterial.mainTexture = defaultBackground;
			floorMaterial.mainTexture = defaultFloor;
			tableMaterial.mainTexture = defaultTable;
			UpdatePages();
		}

		public void UpdatePages()
		{
			// Pages before the first Scene3D page ramp from 0 toward 0.5, the run of Scene3D pages
			// sits at 0.5, and later pages ramp up to 1. Example with 6 pages and Scene3D at
			// indices 2 and 3: firstIndex=2 and lastIndex=4, giving 0, 0.25, 0.5, 0.5, 0.75, 1.0.
			// With no Scene3D page, lastIndex stays 0, so the last loop rewrites every entry. For
			// 4 pages that gives 0.625, 0.75, 0.875, 1.0.
			pagesProgress = new float[player.project.pages.Length];
			if (pagesProgress.Length > 0)
			{
				int firstIndex = pagesProgress.Length - 1;
				int lastIndex = 0;
				for (int i = 0; i < player.project.pages.Length; i++)
				{
					if (player.project.pages[i].type == Scene.Type.Scene3D)
					{
						if (i < firstIndex) firstIndex = i;
						if (i >= lastIndex) lastIndex = i + 1;
					}
				}
				for (int i = 0; i < firstIndex; i++)
				{
					pagesProgress[i] = 0.5f * i / firstIndex;
				}
				for (int i = firstIndex; i < lastIndex; i++)
				{
					pagesProgress[i] = 0.5f;
				}
				for (int i = lastIndex; i < pagesProgress.Length; i++)
				{
					pagesProgress[i] = 0.5f + 0.5f * (i - lastIndex + 1) / (pagesProgress.Length - lastIndex);
				}

				// A negative current page index is clamped to 0, so the first page's value is
				// used.
				currentBookProgress = targetBookProgress = pagesProgress[Mathf.Max(player.GetCurrentPageIndex(), 0)];
				cover.bookProgress = currentBookProgress;
			}
			else
			{
				cover.bookProgress = 0;
			}
		}
		
		void OnDisable()
		{
			if (leftFlippingPage != null)
			{
				Destroy(leftFlippingPage);
				leftFlippingPage = null;
			}
			if (rightFlippingPage != null)
			{
				Destroy(rightFlippingPage);
				rightFlippingPage = null;
			}
		}

		/// <summary>
		/// Shows the given pages, jumps the thickness to the target page and tweens cover.progress
		/// from its current value to 0. onComplete may be null here.
		/// </summary>
		public void OpenBook(int newPageIndex, Material leftPage, Material rightPage, Action onComplete)
		{
			SetLeftPage(leftPage);
			SetRightPage(rightPage);
			currentBookProgress = targetBookProgress = pagesProgress[Mathf.Max(newPageIndex, 0)];
			cover.bookProgress = currentBookProgress;
			processing = true;
			Tween.Value(0.5f, 0).From(cover.progress).To(0).OnUpdate(f =>
			{
				cover.progress = f;
			}).OnComplete(() =>
			{
				processing = false;
				if (onComplete != null) onComplete();
			}).Start();
		}

		/// <summary>
		/// Automatic flip. autoFlip stops LateUpdate from moving pagesProgress itself. The tween
		/// runs from 0.01 to 0.99 so LateUpdate's checks for exactly 0 or 1 never fire
		/// CancelFlippingByHand or CompleteFlippingByHand. The final value of 1 is set in the same
		/// callback that clears flipping. onComplete is invoked without a null check.
		/// </summary>
		public void FlipPage(int newPageIndex, Cover.FlipSide flipSide, Material oldLeftPage, Material oldRightPage, Material newLeftPage, Material newRightPage, Action onComplete)
		{
			cover.flipSide = flipSide;
			cover.activateFlippingPages = true;
			targetBookProgress = pagesProgress[Mathf.Max(newPageIndex, 0)];
			flipParticles.Play();
			processing = true;
			flipping = true;
			autoFlip = true;
			// Right-to-left leaf: its faces carry the new left and old right pages. The static
			// right page is swapped on the first tween update, once the leaf covers it. The static
			// left page is swapped when the tween ends.
			if (flipSide != Cover.FlipSide.left2right)
			{
				SetLeftFlippingPage(newLeftPage);
				SetRightFlippingPage(oldRightPage);
				cover.pagesProgress = 0.01f;
				this.PlaySound(pageFlipSound, player.playerStoreBinding != null ? player.playerStoreBinding.SoundFXVolume : 1f);
				bool firstRun = true;
				// firstRun makes the static page swap happen once, on the first tween update
				// rather than before the tween starts.
				Tween.Value(0.5f, 0).From(0.01f).To(0.99f).OnUpdate(f =>
				{
					if (firstRun)
					{
						SetRightPage(newRightPage);
						firstRun = false;
					}
					cover.pagesProgress = f;
				}).OnComplete(() =>
				{
					SetLeftPage(newLeftPage);
					cover.pagesProgress = 1;
					var emissionModule = flipParticles.emission;
					emissionModule.enabled = false;
					autoFlip = false;
					flipping = false;
					processing = false;
					currentBookProgress = targetBookProgress;
					onComplete();
				}).Start();
			}
			else
			{
				// Mirror of the branch above: the static left page is swapped on the first update
				// and the right page at the end.
				SetLeftFlippingPage(oldLeftPage);
				SetRightFlippingPage(newRightPage);
				cover.pagesProgress = 0.01f;
				this.PlaySound(pageFlipSound, player.playerStoreBinding != null ? player.playerStoreBinding.SoundFXVolume : 1f);
				bool firstRun = true;
				Tween.Value(0.5f, 0).From(0.01f).To(0.99f).OnUpdate(f =>
				{
					if (firstRun)
					{
						SetLeftPage(newLeftPage);
						firstRun = false;
					}
					cover.pagesProgress = f;
				}).OnComplete(() =>
				{
					SetRightPage(newRightPage);
					cover.pagesProgress = 1;
					var emissionModule = flipParticles.emission;
					emissionModule.enabled = false;
					autoFlip = false;
					flipping = false;
					processing = false;
					currentBookProgress = targetBookProgress;
					onComplete();
				}).Start();
			}
		}

		public void SetBackground(Texture2D texture)
		{
			backgroundMaterial.mainTexture = texture;
		}

		public void SetFloor(Texture2D texture)
		{
			floorMaterial.mainTexture = texture;
		}

		public void SetTable(Texture2D texture)
		{
			tableMaterial.mainTexture = texture;
		}

		/// <summary>
		/// Indices 0 to 4 of coverMaterialsInstance are the outer left, outer right, inside left,
		/// inside right and binding cover materials, as used by these setters.
		/// </summary>
		public void SetCoverLeft(Texture2D texture)
		{
			cover.coverMaterialsInstance[0].mainTexture = texture;
		}

		public void SetCoverRight(Texture2D texture)
		{
			cover.coverMaterialsInstance[1].mainTexture = texture;
		}

		public void SetCoverInsideLeft(Texture2D texture)
		{
			cover.coverMaterialsInstance[2].mainTexture = texture;
		}

		public void SetCoverInsideRight(Texture2D texture)
		{
			cover.coverMaterialsInstance[3].mainTexture = texture;
		}

		public void SetCoverBinding(Texture2D texture)
		{
			cover.coverMaterialsInstance[4].mainTexture = texture;
		}

		public void SetPageSide(Texture2D texture)
		{
			cover.pagesMaterialsInstance[0].mainTexture = texture;
		}

		/// <summary>
		/// The given material is stored as is, unlike the flipping-page setters, which copy into
		/// owned instances. materialsChanged tells the cover to reapply its material arrays.
		/// </summary>
		public void SetLeftPage(Material m)
		{
			cover.pagesMaterialsInstance[1] = m;
			cover.materialsChanged = true;
			cover.UpdateLeftPageCollider();
		}

		public void SetRightPage(Material m)
		{
			cover.pagesMaterialsInstance[2] = m;
			cover.materialsChanged = true;
			cover.UpdateRightPageCollider();
		}

		/// <summary>
		/// Copies shader and properties into the owned instance, so the caller's material is not
		/// modified. A render queue of 2900 draws the leaf after the default opaque queues and
		/// before the default transparent queue (3000).
		/// </summary>
		public void SetLeftFlippingPage(Material m)
		{
			if (leftFlippingPage == null)
			{
				leftFlippingPage = new Material(m);
			}
			else
			{
				leftFlippingPage.shader = m.shader;
				leftFlippingPage.CopyPropertiesFromMaterial(m);
			}
			leftFlippingPage.renderQueue = 2900;
			cover.flippingPageMaterialsInstance[0] = leftFlippingPage;
			cover.materialsChanged = true;
		}

		public void SetRightFlippingPage(Material m)
		{
			if (rightFlippingPage == null)
			{
				rightFlippingPage = new Material(m);
			}
			else
			{
				rightFlippingPage.shader = m.shader;
				rightFlippingPage.CopyPropertiesFromMaterial(m);
			}
			rightFlippingPage.renderQueue = 2900;
			cover.flippingPageMaterialsInstance[1] = rightFlippingPage;
			cover.materialsChanged = true;
		}

		void LateUpdate()
		{
			if (player == null || cameraControl == null) return;

			if (flipping)
			{
				// Maps the cover's corner point into the particle system's local space: y and z
				// are swapped and the new y is negated.
				Vector3 localPos;
				localPos.x = cover.flipPageCornerCenter.x;
				localPos.y = -cover.flipPageCornerCenter.z;
				localPos.z = cover.flipPageCornerCenter.y;
				flipParticles.transform.localPosition = localPos;
				flipParticles.transform.localEulerAngles = new Vector3(0, -cover.flipPageAngle);
				// Particles are emitted only while the leaf is between 10% and 90% of its turn.
				if (!flipParticles.emission.enabled && cover.pagesProgress > 0.1f && cover.pagesProgress < 0.9f)
				{
					var emissionModule = flipParticles.emission;
					emissionModule.enabled = true;
				}
				if (!flipParticles.isPlaying) flipParticles.Play();
			}
			// Example: current 0.25, target 0.5 and pagesProgress 0.4 give a bookProgress of 0.35.
			if (flipping) cover.bookProgress = Mathf.Lerp(currentBookProgress, targetBookProgress, cover.pagesProgress);

			// The press position and time are used later for the drag threshold and for tap
			// detection.
			if (Input.GetMouseButtonDown(0) && PhysicsRaycaster2D.touchesEnabled)
			{
				mouseDownPosition = Input.mousePosition;
				pageHit = false;
				mouseDownTime = Time.realtimeSinceStartup;
			}

			if (activeButton != null && Input.GetMouseButtonUp(0))
			{
				activeButton.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
				activeButton = null;
			}

			// Raycasts while the button is held or on the frame it is released. A release is
			// processed even when touches are disabled.
			if (Input.GetMouseButton(0) && PhysicsRaycaster2D.touchesEnabled || Input.GetMouseButtonUp(0))
			{
				Ray ray = cameraControl.rayCamera.ScreenPointToRay(Input.mousePosition);
				int n = Physics.RaycastNonAlloc(ray, hits, 1000f);
				for (int i = 0; i < n; i++)
				{
					Collider c = hits[i].collider;
					Vector3 point = hits[i].point;
					// Page buttons respond only while the cover is fully open and no popup is
					// shown.
					if (cover.progress == 0)
					{
						if (c.gameObject == cover.leftPageGo || c.gameObject == cover.rightPageGo)
						{
							if (player.GetCurrentPopup() == null)
							{
								MeshCollider m = c as MeshCollider;

								// Converts the hit to spread coordinates, with x from 0 to 0.5 on
								// the left page and 0.5 to 1 on the right. Example: a hit at the
								// right edge of the right page gives 1, then 0.5, then 1. y grows
								// as the hit's z decreases.
								float x = 0.5f + (-m.bounds.center.x + point.x) / m.bounds.size.x;
								float y = 0.5f + (m.bounds.center.z - point.z) / m.bounds.size.z;
								x *= 0.5f;
								if (c.gameObject == cover.rightPageGo) x += 0.5f;

								if (Input.GetMouseButtonDown(0) && PhysicsRaycaster2D.touchesEnabled)
								{
									pageHit = true;
									ButtonComponent[] buttons = player.GetCurrentScene().GetComponentsInChildren<ButtonComponent>();
									foreach (ButtonComponent bc in buttons)
									{
										// Each button's rectangle is its local position and scale
										// divided by 1024x768. The first button containing the
										// point gets OnPointerDown and becomes activeButton, which
										// receives OnPointerUp on release.
										Vector2 pos = new Vector2(bc.transform.localPosition.x / 1024.0f, bc.transform.localPosition.y / 768.0f);
										Vector2 scale = new Vector2(bc.transform.localScale.x / 1024.0f, bc.transform.localScale.y / 768.0f);
										if (pos.x <= x && pos.y <= y && pos.x + scale.x > x && pos.y + scale.y > y)
										{
											bc.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
											activeButton = bc;
											break;
										}
									}
								}
								else if (pageHit && Input.GetMouseButtonUp(0))
								{
									// Counts as a click only if the pointer moved less than a
									// quarter of the screen width and was released within 0.5 s.
									// Every matching button gets OnPointerClick.
									if ((Input.mousePosition - mouseDownPosition).magnitude < Screen.width / 4 && Time.realtimeSinceStartup - mouseDownTime < 0.5f)
									{
										ButtonComponent[] buttons = player.GetCurrentScene().GetComponentsInChildren<ButtonComponent>();
										foreach (ButtonComponent bc in buttons)
										{
											Vector2 pos = new Vector2(bc.transform.localPosition.x / 1024.0f, bc.transform.localPosition.y / 768.0f);
											Vector2 scale = new Vector2(bc.transform.localScale.x / 1024.0f, bc.transform.localScale.y / 768.0f);
											if (pos.x <= x && pos.y <= y && pos.x + scale.x > x && pos.y + scale.y > y)
											{
												bc.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
											}
										}
									}
								}
							}
						}
					}

					// Flip logic below applies only to hits on the cover's own collider.
					if (c.gameObject != cover.gameObject) continue;

					// A drag can start only in top view, with no popup, an active EventSystem,
					// nothing in progress, and a hit more than 12 units from the spine.
					if (cameraControl.cameraView == CameraView.Top && player.GetCurrentPopup() == null && UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.IsActive() && !flipping && !coverFlipping && !processing && !player.loading && !loading && Mathf.Abs(point.x) > 12)
					{
						// The drag begins after the pointer moves more than 14 pixels horizontally
						// from the press.
						if (Mathf.Abs(mouseDownPosition.x - Input.mousePosition.x) > 14f)
						{
							flipStartPoint = point;
							cover.flipSide = point.x < 0 ? Cover.FlipSide.left2right : Cover.FlipSide.right2left;
							if (cover.progress == 0)
							{
								// A page flips when one exists in that direction. At the first or
								// last page, the same drag moves the cover instead.
								if (cover.flipSide == Cover.FlipSide.left2right && !player.IsFirstPage ||
									cover.flipSide == Cover.FlipSide.right2left && !player.IsLastPage)
								{
									flipTargetPage = player.GetCurrentPageIndex() + (cover.flipSide == Cover.FlipSide.right2left ? 1 : -1);

									flipping = true;
									flippingByFinger = true;
									processing = true;
									StartFlippingByHand();
								}
								else
								{
									flipTargetPage = -1;
									coverFlipping = true;
									flippingByFinger = true;
									processing = true;
								}
							}
							else if (cover.progress == 1 && cover.flipSide == Cover.FlipSide.right2left ||
								cover.progress == -1 && cover.flipSide == Cover.FlipSide.left2right)
							{
								coverFlipping = true;
								flippingByFinger = true;
								processing = true;
							}
							flipPrevPos = point.x;
							flipSpeed = 0;
							autoFlip = false;
						}
					}

					if (flipping && flippingByFinger)
					{
						// Smoothed speed, with 90% new delta and 10% previous. It is signed so
						// positive means moving in the flip direction.
						flipSpeed = flipSpeed * 0.1f + (cover.flipSide == Cover.FlipSide.left2right ? 1 : -1) * (point.x - flipPrevPos) * 0.9f;
						flipPrevPos = point.x;
						// Example: start x=20 and point x=0 on a right-to-left flip give add=1,
						// then 1*(0.5+0.5*0.25)=0.625. The clamp keeps pagesProgress off exactly 0
						// and 1, so the completion check below cannot fire while the finger is
						// down.
						float add = (flipStartPoint.x - point.x) / Mathf.Abs(flipStartPoint.x);
						add = Mathf.Clamp01((cover.flipSide == Cover.FlipSide.left2right ? -1 : 1) * add * (0.5f + 0.5f * Mathf.Pow(1 - Mathf.Abs(add) / 2f, 2)));
						cover.pagesProgress = Mathf.Clamp(add, 0.0001f, 0.9999f);
						FlipByHandProgress(cover.pagesProgress);
					}
					if (coverFlipping && flippingByFinger)
					{
						// The cover moves at 0.6 of the finger's relative travel. Its range is
						// 0..1 on the first page and -1..0 otherwise.
						if (player.IsFirstPage)
							cover.progress = Mathf.Clamp01((cover.flipSide == Cover.FlipSide.left2right ? 0 : 1) - (0.6f) * (flipStartPoint.x - point.x) / Mathf.Abs(flipStartPoint.x));
						else
							cover.progress = -1.0f + Mathf.Clamp01((cover.flipSide == Cover.FlipSide.left2right ? 0 : 1) - (0.6f) * (flipStartPoint.x - point.x) / Mathf.Abs(flipStartPoint.x));
						FlipByHandProgress(cover.progress);
					}
				}
			}
			else
			{
				if (flippingByFinger)
				{
					// On release, the flip sound plays if the leaf is below 0.8 and still moving
					// forward, since it will continue to the end.
					if (flipping && cover.pagesProgress < 0.8f && flipSpeed >= 0.05f)
					{
						this.PlaySound(pageFlipSound, player.playerStoreBinding != null ? player.playerStoreBinding.SoundFXVolume : 1f);
					}
					flippingByFinger = false;
				}
			}

			if (!flippingByFinger)
			{
				if (flipping)
				{
					if (autoFlip) { }
					else
					{
						// After release, a forward speed of at least 0.05 carries the leaf on at
						// 1.5 per second. Otherwise it moves toward whichever end is nearer
						// relative to 0.6. Example: 0.7 goes to 1 and 0.5 falls back to 0.
						float ads = 1;
						if (flipSpeed < 0.05f)
						{
							ads = Mathf.Sign(cover.pagesProgress - 0.6f);
						}

						cover.pagesProgress = Mathf.Clamp01(cover.pagesProgress + Time.deltaTime * ads * 1.5f);
						FlipByHandProgress(cover.pagesProgress);
					}
				}
				if (coverFlipping)
				{
					if (autoFlip) { }
					else
					{
						// The cover settles toward its nearer end relative to 0.6 at 1 per second.
						// The else branch does the same on negated progress for the -1..0 range.
						if (player.IsFirstPage)
							cover.progress = (player.IsFirstPage ? 1 : -1) * Mathf.Clamp01(cover.progress + Time.deltaTime * (autoFlip ? 1 : Mathf.Sign(cover.progress - 0.6f)));
						else
							cover.progress = -Mathf.Clamp01(-cover.progress + Time.deltaTime * (autoFlip ? 1 : Mathf.Sign(-cover.progress - 0.6f)));
					}
				}
			}

			if (flipping)
			{
				if (!flippingByFinger)
				{
					// Once the leaf settles after release, a pending page load is marked canceled
					// and the flip stays open until loading ends. A value of 0 reverts the flip.
					if (cover.pagesProgress == 0 || cover.pagesProgress == 1)
					{
						if (loading)
						{
							cancelLoading = true;
						}
						else
						{
							var emissionModule = flipParticles.emission;
							emissionModule.enabled = false;
							flipping = false;
							if (!loading) processing = false;
							if (cover.pagesProgress == 0) CancelFlippingByHand();
						}
					}
				}

				// Reaching 1 completes the flip, but only after any pending load has finished.
				if (cover.pagesProgress == 1)
				{
					if (loading)
					{
						cancelLoading = true;
					}
					else
					{
						var emissionModule = flipParticles.emission;
						emissionModule.enabled = false;
						flipping = false;
						if (!loading) processing = false;
						CompleteFlippingByHand();
					}
				}
			}

			// A cover drag ends when the cover reaches the end it was heading to, or returns there
			// after release. Ending it clears processing.
			if (coverFlipping)
			{
				if (player.IsFirstPage)
				{
					if (!flippingByFinger && cover.flipSide == Cover.FlipSide.left2right && cover.progress == 0) coverFlipping = false;
					if (!flippingByFinger && cover.flipSide == Cover.FlipSide.right2left && cover.progress == 1) coverFlipping = false;
					if (cover.progress == 1 && cover.flipSide == Cover.FlipSide.left2right) { coverFlipping = false; }
					else if (cover.progress == 0 && cover.flipSide == Cover.FlipSide.right2left) { coverFlipping = false; }
				}
				else
				{
					if (!flippingByFinger && cover.flipSide == Cover.FlipSide.left2right && cover.progress == -1) coverFlipping = false;
					if (!flippingByFinger && cover.flipSide == Cover.FlipSide.right2left && cover.progress == 0) coverFlipping = false;
					if (cover.progress == 0 && cover.flipSide == Cover.FlipSide.left2right) { coverFlipping = false; }
					else if (cover.progress == -1 && cover.flipSide == Cover.FlipSide.right2left) { coverFlipping = false; }
				}
				if (!coverFlipping) processing = false;
			}
		}

		void FlipByHandProgress(float progress)
		{
			player.audioMixer.SetFloat("sceneVolume", -40f * Mathf.Clamp01(progress));
		}

		/// <summary>
		/// Scenes whose page assets were loaded for a canceled hand flip; they are reused by a
		/// later flip or unloaded on the next completed one.
		/// </summary>
		HashSet<Scene> scenesToUnload = new HashSet<Scene>();
		
		/// <summary>
		/// Hides the leaf and its shadow until the target's page materials are ready. If the scene
		/// is still held from a canceled flip, the materials are applied at once. Otherwise assets
		/// tagged "page" are loaded and applied in the callback unless the flip was canceled
		/// meanwhile. loading stays true until then.
		/// </summary>
		void StartFlippingByHand()
		{
			if (coverFlipping) return;

			targetBookProgress = pagesProgress[flipTargetPage];
			Scene scene = player.project.pages[flipTargetPage];
			loadedScene = scene;

			cover.flippingPageGo.SetActive(false);
			cover.shadow.gameObject.SetActive(false);

			cover.activateFlippingPages = false;

			loading = true;
			cancelLoading = false;

			if (scenesToUnload.Contains(scene))
			{
				if (cover.flipSide == Cover.FlipSide.left2right)
				{
					if (player.GetCurrentPage() != null) SetLeftFlippingPage(player.GetCurrentPage().LeftPage);
					SetRightFlippingPage(scene.RightPage);
					SetLeftPage(scene.LeftPage);
				}
				else
				{
					if (player.GetCurrentPage() != null) SetRightFlippingPage(player.GetCurrentPage().RightPage);
					SetLeftFlippingPage(scene.LeftPage);
					SetRightPage(scene.RightPage);
				}

				if (!flipping) processing = false;
				cover.activateFlippingPages = true;
				loading = false;
			}
			else player.assetsManager.Load(scene, () =>
			{
				if (!cancelLoading)
				{
					if (cover.flipSide == Cover.FlipSide.left2right)
					{
						if (player.GetCurrentPage() != null) SetLeftFlippingPage(player.GetCurrentPage().LeftPage);
						SetRightFlippingPage(scene.RightPage);
						SetLeftPage(scene.LeftPage);
					}
					else
					{
						if (player.GetCurrentPage() != null) SetRightFlippingPage(player.GetCurrentPage().RightPage);
						SetLeftFlippingPage(scene.LeftPage);
						SetRightPage(scene.RightPage);
					}

					if (!flipping) processing = false;
					cover.activateFlippingPages = true;
				}
				loading = false;
			}, (key, tag) => { return tag == "page"; }, null);
		}

		/// <summary>
		/// Keeps the loaded scene for reuse or later unloading, and restores the current page's
		/// materials. cancelLoading stops a pending load callback from overwriting them.
		/// </summary>
		void CancelFlippingByHand()
		{
			if (loadedScene != null && !scenesToUnload.Contains(loadedScene)) scenesToUnload.Add(loadedScene);

			SetLeftPage(player.GetCurrentPage().LeftPage);
			SetRightPage(player.GetCurrentPage().RightPage);
			cancelLoading = true;
		}

		/// <summary>
		/// Unloads every kept scene except the one being switched to. ImmediateSwitch's first
		/// callback unloads loadedScene's "page" assets and makes it current; its second clears
		/// processing.
		/// </summary>
		void CompleteFlippingByHand()
		{
			if (scenesToUnload.Count > 0)
			{
				foreach (Scene scene in scenesToUnload)
				{
					if (scene != loadedScene)
					{
						player.assetsManager.Unload(scene, null, null, (key, tag) => { return tag == "page"; });
					}
				}
				scenesToUnload.Clear();
			}

			if (loadedScene != null)
			{
				processing = true;
				SetLeftPage(loadedScene.LeftPage);
				SetRightPage(loadedScene.RightPage);

				player.sceneSwitch.ImmediateSwitch(player.GetCurrentPage(), loadedScene, () =>
				{
					player.assetsManager.Unload(loadedScene, null, null, (key, tag) => { return tag == "page"; });
					player.SetCurrentScene(loadedScene);
				}, () =>
				{
					processing = false;
				});
			}
			// The next flip's interpolation starts from the new page's thickness.
			currentBookProgress = targetBookProgress;
		}
	}
}
