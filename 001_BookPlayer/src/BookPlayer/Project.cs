/*
 * Builds the book's scenes from the loaded project data and keeps the list of readable pages in
 * step with the player's settings. Initialize reads the uuid, type and AR flag, creates one Scene
 * child per entry in "scenes", records the menu, HUD and purchase scenes, computes pages, then
 * prepares each scene's non-null actions. For 3D projects it registers cover and environment
 * textures whose callbacks hand them to the flip book. UpdatePages filters the scenes, then
 * refreshes the flip book, page panels, HUD and saved state.
 */
using UnityEngine;
using System;
using System.Collections;

using BookPlayer.Actions;
using BookPlayer.Components;
using BookPlayer.Popups;

namespace BookPlayer
{
	public class Project : BaseBehaviour
	{
		[NonSerialized]
		public string uuid;

		[NonSerialized]
		public Scene[] scenes;
		[NonSerialized]
		public Scene[] pages;

		[NonSerialized]
		public Scene mainMenuScene;
		[NonSerialized]
		public Scene hudScene;
		[NonSerialized]
		public Scene hudPopupScene;
		[NonSerialized]
		public Scene purchasePopup;

		[NonSerialized]
		public PopupAction currentPopupAction;

		public Hashtable references = new Hashtable();

		public ProjectType type { get; private set; }
		public bool IsAugmentedReality { get; private set; }
		public bool Is3D { get { return type == ProjectType.ThreeD; } }
		public bool Is2D { get { return type == ProjectType.TwoD; } }

		// =================================================================================
		// Initialization

		protected override void Initialize()
		{
			// Set before any scene is created below.
			project = this;

			uuid = data.Get<string>("uuid");
			// With no default case, a value other than "2d" or "3d" leaves type at its default, so
			// Is2D and Is3D may both be false.
			switch (data.Get<string>("type"))
			{
				case "2d":
					this.type = ProjectType.TwoD;
					break;
				case "3d":
					this.type = ProjectType.ThreeD;
					break;
			}
			// A missing "augmented" key gives false.
			IsAugmentedReality = data.Get<bool>("augmented", false);
			ArrayList scenesData = data["scenes"] as ArrayList;
			scenes = new Scene[scenesData.Count];
			// scenes and children are filled in step, so each scene sits at the same index in both
			// arrays.
			children = new BaseBehaviour[scenesData.Count];
			// Only scenes after the purchase popup get paidScene true. For scenes [A, Purchase,
			// B], A and Purchase get false and B gets true, because the flag flips after the
			// current scene is assigned.
			bool paidScene = false;
			for (int i = 0; i < scenes.Length; ++i)
			{
				Scene scene = CreateChild<Scene>(scenesData[i] as Hashtable);
				children[i] = scenes[i] = scene;
				scene.paidScene = paidScene;

				// A scene with no locales list matches every locale. If several scenes of one type
				// match, the last one wins.
				if (scene.locales == null || scene.locales.Contains(player.locale))
				{
					if (scene.type == Scene.Type.MainMenu)
						this.mainMenuScene = scene;
					else if (scene.type == Scene.Type.HUD)
						this.hudScene = scene;
					else if (scene.type == Scene.Type.HUDPopup)
						this.hudPopupScene = scene;
				}

				// The purchase popup is found whatever its locales, unlike the menu and HUD scenes
				// above.
				if (scene.type == Scene.Type.Popup && scene.popup is PurchasePopup)
				{
					this.purchasePopup = scene;
					paidScene = true;
				}

				scene.UpdateHierarchyOrder();
			}
			// Runs once every scene exists, so the filter sees the full list.
			UpdatePages();

			// prepare actions
			foreach (Scene scene in scenes)
			{
				if (scene.actions != null)
				{
					foreach (BaseAction action in scene.actions)
					{
						if (action != null)
							action.Prepare();
					}
				}
			}

			Hashtable settingsData = data["settings"] as Hashtable;
			if (settingsData != null && Is3D)
			{
				// An entry is either a plain URL or a table keyed by locale. For {"en": "",
				// "default": "x"} with locale "en", the empty entry falls back to "x". A missing
				// key gives null.
				Func<string, string> getAssetUrl = (string key) =>
				{
					object assetObj = settingsData[key];
					if (assetObj is string)
					{ return (string)assetObj; }

					if (assetObj == null || !(assetObj is Hashtable))
					{ return null; }

					Hashtable asset = (Hashtable)assetObj;
					string url = asset[this.player.locale] as String;
					if (!String.IsNullOrEmpty(url))
					{ return url; }

					return asset["default"] as String;
				};

				// Each callback checks for the flip book when the texture arrives, so textures are
				// dropped if no flip book exists then.
				this.player.assetsManager.Register<Texture2D>(this, getAssetUrl("cover-front"), (tex) =>
				{
					if (this.player.flipBook != null)
					{ this.player.flipBook.SetCoverLeft(tex); }
				});
				this.player.assetsManager.Register<Texture2D>(this, getAssetUrl("cover-back"), (tex) =>
				{
					if (this.player.flipBook != null)
					{ this.player.flipBook.SetCoverRight(tex); }
				});
				this.player.assetsManager.Register<Texture2D>(this, getAssetUrl("cover-inside-left"), (tex) =>
				{
					if (this.player.flipBook != null)
					{ this.player.flipBook.SetCoverInsideLeft(tex); }
				});
				this.player.assetsManager.Register<Texture2D>(this, getAssetUrl("cover-inside-right"), (tex) =>
				{
					if (this.player.flipBook != null)
					{ this.player.flipBook.SetCoverInsideRight(tex); }
				});
				this.player.assetsManager.Register<Texture2D>(this, getAssetUrl("cover-binding"), (tex) =>
				{
					if (this.player.flipBook != null)
					{ this.player.flipBook.SetCoverBinding(tex); }
				});
				this.player.assetsManager.Register<Texture2D>(this, getAssetUrl("cover-page-side"), (tex) =>
				{
					if (this.player.flipBook != null)
					{ this.player.flipBook.SetPageSide(tex); }
				});
				this.player.assetsManager.Register<Texture2D>(this, getAssetUrl("background"), (tex) =>
				{
					if (this.player.flipBook != null)
					{ this.player.flipBook.SetBackground(tex); }
				});
				this.player.assetsManager.Register<Texture2D>(this, getAssetUrl("table"), (tex) =>
				{
					if (this.player.flipBook != null)
					{ this.player.flipBook.SetTable(tex); }
				});
				this.player.assetsManager.Register<Texture2D>(this, getAssetUrl("floor"), (tex) =>
				{
					if (this.player.flipBook != null)
					{ this.player.flipBook.SetFloor(tex); }
				});
			}
		}

		// =================================================================================
		// Methods

		public void UpdatePages()
		{
			// Pages keep scene order. Without a store binding, neither RateBefore nor RateAfter
			// scenes appear. ReadToMe and ReadMySelf scenes swap when readMyself changes.
			this.pages = Array.FindAll<Scene>(this.scenes, (Scene s) =>
			{
				return s.isEnabled &&
					  (s.locales == null || s.locales.Contains(this.player.locale)) &&
					  s.type != Scene.Type.Popup && s.type != Scene.Type.MainMenu && s.type != Scene.Type.HUD && s.type != Scene.Type.HUDPopup &&
					 (s.filter == Scene.Filter.All ||
						(s.filter == Scene.Filter.ReadToMe && !this.player.readMyself) ||
						(s.filter == Scene.Filter.ReadMySelf && this.player.readMyself) ||
						(s.filter == Scene.Filter.RateBefore && this.player.playerStoreBinding != null && !this.player.playerStoreBinding.IsRated) ||
						(s.filter == Scene.Filter.RateAfter && this.player.playerStoreBinding != null && this.player.playerStoreBinding.IsRated));
			});
			if (this.player.flipBook != null)
				this.player.flipBook.UpdatePages();
			// Panels are only flagged here, so each one rebuilds its list later on its own terms.
			foreach (PagesPanelComponent panel in this.player.gameObject.GetComponentsInChildren<PagesPanelComponent>())
			{
				panel.updateRequired = true;
			}

			this.player.UpdateHudState();
			// Stores the ids of the enabled scenes rather than page indices, so the saved state follows
			// scenes while the read mode, locale and rating filters apply again on each load.
			this.player.state["pages"] = Array.ConvertAll<Scene, int>(Array.FindAll<Scene>(this.scenes, (Scene s) => { return s.isEnabled; }), (Scene p) => { return p.id; });
			// Saved with the pages so the same filter can be applied again on load.
			this.player.state["read-myself"] = this.player.readMyself;
		}
	}
}
