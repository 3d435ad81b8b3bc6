// The start's program "player <bookFolder>": the PlayerTest scene (the book player under its developer harness), and the reader's scene "EVMETOR_Player" that the store loads.
using System;
using System.IO;
using BookPlayer;
using BookPlayer.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
	/// <summary>
	/// Builds the player scene and the harness in code, object by object, wiring each component's
	/// fields as a Unity scene would; the helpers at the end create the UI objects and keep the
	/// layout numbers in one place.
	/// </summary>
	public static class PlayerProgram
	{
		// The harness's development server, here on this machine.
		public const string Server = "http://127.0.0.1/builds/out/";
		/// <summary>
		/// One toggle is made for each entry, in this order, stacked downward in the Language
		/// group.
		/// </summary>
		public static readonly string[] Languages = { "default", "en", "ru" };

		/// <summary>
		/// The book links are made first, the player before the harness that references it, and the
		/// EventSystem is needed by Commands.Click, which throws without one.
		/// </summary>
		public static void Build(string[] args)
		{
			LinkBook(args[0]);
			var player = BuildPlayerScene();
			var events = new GameObject("EventSystem");
			events.AddComponent<EventSystem>();
			events.AddComponent<StandaloneInputModule>();
			BuildHarness(player);
		}

		// PlayerTest.LoadDefault reads <StreamingAssets>/out (and out-lowres): links to the given folder.
		static void LinkBook(string folder)
		{
			// A full path, because a relative symlink target would be resolved from the link's own
			// folder, not from the working directory.
			var full = Path.GetFullPath(folder);
			Directory.CreateDirectory(Application.streamingAssetsPath);
			foreach (var suffix in new[] { "", "-lowres" })
			{
				var link = Path.Combine(Application.streamingAssetsPath, "out" + suffix);
				// Only an existing link is removed, so rebuilding replaces the previous book's
				// links; "out" points at the folder and "out-lowres" at the same path plus
				// "-lowres", e.g. books/a and books/a-lowres.
				if (new FileInfo(link).LinkTarget != null) File.Delete(link);
				Directory.CreateSymbolicLink(link, full + suffix);
			}
		}

		// The reader: the Player and its binding, the HUDs, the popup canvas, the material pool, the mixer, the screen flip and the 3D book's prefab.
		public static Player BuildPlayerScene()
		{
			var go = new GameObject("Player");
			var binding = go.AddComponent<PlayerStoreBinding>();
			var player = go.AddComponent<Player>();
			// The binding and the player point at each other.
			binding.player = player;
			player.playerStoreBinding = binding;
			player.materialPool = go.AddComponent<MaterialPool>();
			// The mixer carries the two volume names and the groups Scene and Popup; each lookup
			// below takes the first match of its group name.
			player.audioMixer = new AudioMixer("Player", new[] { "sceneVolume", "popupVolume" }, "Scene", "Popup");
			player.sceneAudioGroup = player.audioMixer.FindMatchingGroups("Scene")[0];
			player.popupAudioGroup = player.audioMixer.FindMatchingGroups("Popup")[0];
			player.fonts = new[] { new Font("Arial") };
			// 4410 samples at 44100 Hz: a clip of 0.1 s.
			player.clickSound = AudioClip.Create("click", 4410, 1, 44100, false);
			// The full HUD draws at sorting order 10 with the loading overlay, fade and popup
			// buttons; the popup HUD draws above it at 20 with only a hint; the harness canvas
			// sits over both at 30.
			player.hud = BuildHud("HUD", player, 10, true);
			player.popupHud = BuildHud("PopupHUD", player, 20, false);
			player.popupCanvas = BuildPopupCanvas(player);
			BuildScreenFlip();
			player.flipBookPrefab = BuildFlipBookPrefab();
			// The Contains checks keep a second build from adding the same describers again, which
			// would print each of their texts twice in dump.
			if (!Host.Describers.Contains(Describe)) Host.Describers.Add(Describe);
			if (!Host.Describers.Contains(PlayerWidgets.Describe)) Host.Describers.Add(PlayerWidgets.Describe);
			return player;
		}

		static HUD BuildHud(string name, Player player, int order, bool full)
		{
			// The HUD is laid out in 2048x1536 units, which Hint.cs measures in: twice the world's on a 1024x768 screen.
			var canvas = Canvas(name, null, order);
			// Replaces the 1024x768 reference that Canvas set, so the Place coordinates below are
			// in 2048x1536 units.
			canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(2048, 1536);
			var hud = canvas.gameObject.AddComponent<HUD>();
			hud.player = player;
			hud.canvas = canvas;
			if (full)
			{
				// The loading bar is 800 wide from x 624, so its centre is at 1024, the middle of
				// the 2048-unit width; the popup buttons below are centred the same way.
				hud.loadingProgressHud = Panel("Loading", canvas.transform, new Color(0, 0, 0, 0.5f)).gameObject.AddComponent<CanvasGroup>();
				hud.loadingProgress = Place(Ui("LoadingProgress", hud.loadingProgressHud.transform), 624, 740, 800, 56).AddComponent<Slider>();
				hud.loadingProgressHud.gameObject.SetActive(false);
				hud.fadeScreen = Panel("Fade", canvas.transform, Color.black).gameObject.AddComponent<CanvasGroup>();
				hud.fadeScreen.gameObject.SetActive(false);
				hud.popupButtons = Place(Ui("PopupButtons", canvas.transform), 624, 20, 800, 128).AddComponent<PopupButtons>();
				hud.popupButtons.gameObject.AddComponent<HorizontalLayoutGroup>();
				// The template and its green Passed mark stay inactive under the button row.
				var template = Ui("PopupButton", hud.popupButtons.transform);
				template.AddComponent<RawImage>();
				hud.popupButtons.template = template.AddComponent<Button>();
				Ui("Passed", template.transform).AddComponent<RawImage>().color = new Color(0, 1, 0);
				template.SetActive(false);
			}
			// Hint.Show slides the hint in from the top centre.
			var hint = Ui("Hint", canvas.transform);
			var at = (RectTransform)hint.transform;
			// Anchors and pivot at the top centre of the canvas, so a position on the hint is
			// measured from there.
			at.anchorMin = at.anchorMax = at.pivot = new Vector2(0.5f, 1);
			hint.AddComponent<CanvasGroup>();
			hud.hint = hint.AddComponent<Hint>();
			hud.hint.fonts = player.fonts;
			hud.hint.border = Panel("Border", hint.transform, Color.white).gameObject;
			hud.hint.text = Label("Text", hint.transform, "");
			// Hidden until shown.
			hint.SetActive(false);
			return hud;
		}

		// The popup widgets are drawn with the open popup's camera over a backdrop; each is shown by its popup.
		static PopupCanvas BuildPopupCanvas(Player player)
		{
			var canvas = Canvas("PopupCanvas", null, 0);
			// The popup canvas starts inactive, as do the fade and each popup below.
			canvas.gameObject.SetActive(false);
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			var popupCanvas = canvas.gameObject.AddComponent<PopupCanvas>();
			popupCanvas.canvas = canvas;
			// A 60% black backdrop.
			popupCanvas.fadeCanvas = Panel("Fade", canvas.transform, new Color(0, 0, 0, 0.6f)).gameObject.AddComponent<CanvasGroup>();
			popupCanvas.fadeCanvas.gameObject.SetActive(false);
			var purchase = Ui("Purchase", canvas.transform).AddComponent<BookPlayer.Popups.Purchase.Purchase>();
			purchase.player = player;
			purchase.coinsText = Label("Coins", purchase.transform, "");
			var buy = Button("Buy", purchase.transform, "Buy", 437, 200);
			// Buy sits at 437,200 in the 1024x768 layout and calls the popup's OnBuyButtonTap when
			// clicked.
			buy.onClick.AddListener(purchase.OnBuyButtonTap);
			purchase.gameObject.SetActive(false);
			var maze = Ui("Maze", canvas.transform).AddComponent<BookPlayer.Popups.Maze.Maze>();
			maze.player = player;
			maze.image = Ui("Image", maze.transform).AddComponent<RawImage>();
			maze.gameObject.SetActive(false);
			var pipe = Ui("Pipe", canvas.transform).AddComponent<BookPlayer.Popups.Pipe.Pipe>();
			pipe.player = player;
			// Pipe, jigsaw and match game each get a Canvas of their own on the popup object,
			// nested in the popup canvas.
			pipe.pipeCanvas = pipe.gameObject.AddComponent<Canvas>();
			pipe.board = (RectTransform)Ui("Board", pipe.transform).transform;
			pipe.gameObject.SetActive(false);
			// The jigsaw: the picture and the board over it, and the scrolling panel of pieces below, each on a canvas of its own.
			var jigsaw = Ui("Jigsaw", canvas.transform).AddComponent<BookPlayer.Popups.Jigsaw.Jigsaw>();
			jigsaw.player = player;
			jigsaw.jigsawCanvas = jigsaw.gameObject.AddComponent<Canvas>();
			// Shaders are looked up by name.
			jigsaw.shader = Shader.Find("BookPlayer/Jigsaw");
			jigsaw.defaultImageShader = Shader.Find("UI/Default");
			jigsaw.whiteImageShader = Shader.Find("BookPlayer/UIWhite");
			jigsaw.image = Ui("Image", jigsaw.transform).AddComponent<RawImage>();
			jigsaw.image.gameObject.AddComponent<Canvas>();
			jigsaw.board = (RectTransform)Ui("Board", jigsaw.transform).transform;
			jigsaw.board.gameObject.AddComponent<Canvas>();
			jigsaw.panelScrollRect = Ui("Panel", jigsaw.transform).AddComponent<CustomScrollRect>();
			jigsaw.panelScrollRect.gameObject.AddComponent<Canvas>();
			jigsaw.panelContent = (RectTransform)Ui("Content", jigsaw.panelScrollRect.transform).transform;
			// The scroll rect moves the Content rect, and the layout group sits on that same rect.
			jigsaw.panelScrollRect.content = jigsaw.panelContent;
			jigsaw.panelHorizontalLayout = jigsaw.panelContent.gameObject.AddComponent<BookPlayer.Popups.Jigsaw.AnimatedHorizontalLayoutGroup>();
			jigsaw.gameObject.SetActive(false);
			var matchGame = Ui("MatchGame", canvas.transform).AddComponent<BookPlayer.Popups.MatchGame.MatchGame>();
			matchGame.player = player;
			matchGame.matchGameCanvas = matchGame.gameObject.AddComponent<Canvas>();
			matchGame.image = Ui("Image", matchGame.transform).AddComponent<RawImage>();
			matchGame.board = (RectTransform)Ui("Board", matchGame.transform).transform;
			matchGame.gameObject.SetActive(false);
			// The five popups are set on the popup canvas before Arrange runs, and Arrange is
			// given that canvas.
			popupCanvas.purchase = purchase;
			popupCanvas.maze = maze;
			popupCanvas.pipe = pipe;
			popupCanvas.jigsaw = jigsaw;
			popupCanvas.matchGame = matchGame;
			PlayerWidgets.Arrange(popupCanvas);
			return popupCanvas;
		}

		// The page curl of 2D books: its camera draws the ScreenFlip layer over every scene camera.
		static void BuildScreenFlip()
		{
			var flip = new GameObject("ScreenFlip").AddComponent<ScreenFlip>();
			// The camera is a child at the local origin looking along +z; the sheet at local z 1.1
			// is nearer to it than the backdrop at 1.2, so it draws in front.
			flip.transform.position = new Vector3(0, 0, -5000);
			flip.flipCamera = new GameObject("FlipCamera").AddComponent<Camera>();
			flip.flipCamera.transform.SetParent(flip.transform, false);
			flip.flipCamera.orthographic = true;
			// Only the ScreenFlip layer is drawn; depth 10 puts it after cameras of lower depth,
			// and clearing depth only leaves their image under the curl. It starts disabled, and
			// Describe reports a flip only while it is enabled.
			flip.flipCamera.cullingMask = 1 << (int)Constants.Layer.ScreenFlip;
			flip.flipCamera.depth = 10;
			flip.flipCamera.clearFlags = CameraClearFlags.Depth;
			flip.flipCamera.enabled = false;
			flip.sheet = Quad("Sheet", flip.transform, 0.1f);
			flip.backdrop = Quad("Backdrop", flip.transform, 0.2f);
		}

		static Renderer Quad(string name, Transform parent, float z)
		{
			// Half sizes 10 and 5 make a 20 by 10 quad.
			var r = BookQuad(name, parent, "BookPlayer/ScreenFlip", 10, 5);
			r.gameObject.layer = (int)Constants.Layer.ScreenFlip;
			r.transform.localPosition = new Vector3(0, 0, 1 + z);
			// Both quads start hidden, on the layer only FlipCamera draws.
			r.enabled = false;
			return r;
		}

		// What a Unity scene would hold for 3D books: a book kept as a prefab (under an inactive holder, so it does not run). The book lies on
		// the table (the x-z plane) at five times the cover's units, the cover's z axis pointing down and the cover shut; its camera looks at it from above.
		static FlipBook.Book BuildFlipBookPrefab()
		{
			var holder = new GameObject("Prefabs");
			holder.SetActive(false);
			var root = Node("FlipBook", holder.transform);
			var book = root.gameObject.AddComponent<FlipBook.Book>();
			var control = root.gameObject.AddComponent<FlipBook.CameraControl>();
			var body = Node("Book", root);
			body.localScale = Vector3.one * 5;
			var cover = Node("Cover", body).gameObject.AddComponent<FlipBook.Cover>();
			cover.transform.localEulerAngles = new Vector3(90, 0, 0);
			cover.progress = 1;
			// The cover's own collider takes the drags that turn pages and the cover.
			var drag = cover.gameObject.AddComponent<BoxCollider>();
			// 8 by 5 by 0.2 in the cover's units; under the body's scale of 5 that is 40 by 25 by
			// 1 in world units.
			drag.size = new Vector3(8, 5, 0.2f);
			book.coverCollider = drag;
			cover.coverGameObject = Node("CoverMesh", cover.transform).gameObject;
			cover.pagesGo = Node("Pages", cover.transform).gameObject;
			cover.flippingPageGo = Node("FlippingPage", cover.transform).gameObject;
			cover.leftPageGo = Node("LeftPage", cover.transform).gameObject;
			cover.rightPageGo = Node("RightPage", cover.transform).gameObject;
			cover.coverShadow = BookQuad("CoverShadow", cover.transform, "FlipBook/Shadow").transform;
			cover.shadow = BookQuad("Shadow", cover.transform, "FlipBook/Shadow").transform;
			// Each array keeps the order of its names: pagesMaterials has page-side at 0,
			// left-page at 1 and right-page at 2.
			cover.coverMaterials = Materials("FlipBook/Cover", "cover-front", "cover-back", "cover-inside-left", "cover-inside-right", "cover-binding");
			cover.pagesMaterials = Materials("FlipBook/Page", "page-side", "left-page", "right-page");
			cover.flippingPageMaterials = Materials("FlipBook/Page", "flipping-left", "flipping-right");
			// Materials builds new instances on each call, so the default page materials are
			// separate from the ones in pagesMaterials.
			book.defaultLeftPage = Materials("FlipBook/Page", "left-page")[0];
			book.defaultRightPage = Materials("FlipBook/Page", "right-page")[0];
			// The background, table and floor are quads under the book root; the book keeps their
			// materials.
			book.backgroundMaterial = BookQuad("Background", root, "FlipBook/Background").sharedMaterial;
			book.tableMaterial = BookQuad("Table", root, "FlipBook/Table").sharedMaterial;
			book.floorMaterial = BookQuad("Floor", root, "FlipBook/Floor").sharedMaterial;
			book.defaultBackground = new Texture2D(2, 2) { name = "background" };
			book.defaultTable = new Texture2D(2, 2) { name = "table" };
			book.defaultFloor = new Texture2D(2, 2) { name = "floor" };
			book.flipParticles = Node("FlipParticles", body).gameObject.AddComponent<ParticleSystem>();
			// 22050 samples at 44100 Hz: half a second.
			book.pageFlipSound = AudioClip.Create("page-flip", 22050, 1, 44100, false);
			// One cover is shared by the book and its camera control.
			book.cover = control.cover = cover;
			book.cameraControl = control;
			// The camera sits under CameraWrapper under Rotator, so turning Rotator carries the
			// wrapper and camera with it; the camera has a 30 degree field of view and a
			// PhysicsRaycaster2D.
			control.rotator = Node("Rotator", root);
			control.cameraWrapper = Node("CameraWrapper", control.rotator);
			control.rayCamera = Node("Camera", control.cameraWrapper).gameObject.AddComponent<Camera>();
			control.rayCamera.fieldOfView = 30;
			control.rayCamera.gameObject.AddComponent<BookPlayer.Misc.PhysicsRaycaster2D>();
			control.cameraTransform = control.rayCamera.transform;
			return book;
		}

		static Transform Node(string name, Transform parent)
		{
			var t = new GameObject(name).transform;
			t.SetParent(parent, false);
			return t;
		}

		static Material[] Materials(string shader, params string[] names)
		{
			// One new material of the shader for each name, named after it: "FlipBook/Page",
			// "left-page" gives one material named left-page.
			return Array.ConvertAll(names, n => new Material(Shader.Find(shader)) { name = n });
		}

		// A quad of half width w and half height h around its centre, drawn with a material of the shader.
		static Renderer BookQuad(string name, Transform parent, string shader, float w = 1, float h = 1)
		{
			var t = Node(name, parent);
			// Four corners from bottom-left going counter-clockwise, UVs 0 to 1 on the same
			// corners, and two triangles that share the diagonal from corner 0 to corner 2.
			t.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-w, -h, 0), new Vector3(w, -h, 0), new Vector3(w, h, 0), new Vector3(-w, h, 0) }, uv = new[] { Vector2.zero, new Vector2(1, 0), Vector2.one, new Vector2(0, 1) }, triangles = new[] { 0, 2, 1, 0, 3, 2 } };
			var r = t.gameObject.AddComponent<MeshRenderer>();
			// Each quad has its own material, named like the object.
			r.sharedMaterial = new Material(Shader.Find(shader)) { name = name };
			return r;
		}

		// The harness: the start UI (load, book name, languages, options, build date), the book's UI (contents, unload) and the contents menu.
		static void BuildHarness(Player player)
		{
			// Sorting order 30 puts the harness over both HUDs.
			var canvas = Canvas("PlayerTest", null, 30);
			var test = canvas.gameObject.AddComponent<PlayerTest.PlayerTest>();
			test.player = player;
			test.playerStoreBinding = player.playerStoreBinding;
			test.server = Server;
			test.fadeScreen = Panel("FadeScreen", canvas.transform, Color.black).gameObject.AddComponent<CanvasGroup>();

			test.uiGo = Ui("UI", canvas.transform);
			// Load sits at 20,700 in the 1024x768 layout; its click calls LoadBook.
			test.loadButton = Button("Load", test.uiGo.transform, "Load", 20, 700);
			test.loadButton.onClick.AddListener(test.LoadBook);
			// The book name field: Host's "type BookName <text>" finds this object by name and
			// needs the InputField on it.
			var input = Place(Ui("BookName", test.uiGo.transform), 200, 700, 300, 40);
			input.AddComponent<Image>();
			test.inputField = input.AddComponent<InputField>();
			test.inputField.textComponent = Label("Text", input.transform, "");
			test.buildDate = Place(Ui("BuildDate", test.uiGo.transform), 20, 20, 600, 30).AddComponent<PlayerTest.BuildDate>();
			test.buildDate.text = test.buildDate.gameObject.AddComponent<Text>();
			// The player assembly file's last write time in UTC, written as month abbreviation,
			// day, time and year; BuildDate appends the book's suffix after it.
			test.buildDate.date = File.GetLastWriteTimeUtc(typeof(Player).Assembly.Location).ToString("MMM dd HH:mm:ss yyyy");
			test.language = Place(Ui("Language", test.uiGo.transform), 20, 520, 160, 160).AddComponent<ToggleGroup>();
			// Toggles go down 40 units each from y 120: 120, 80 and 40 inside the 160-high group.
			for (int i = 0; i < Languages.Length; i++)
			{
				// locale is declared inside the loop so each listener keeps its own value;
				// capturing i would leave every listener with the final count.
				var locale = Languages[i];
				// isOn is set before the listener is added, so the initial choice does not call
				// SetLanguage.
				var toggle = Toggle("Language-" + locale, test.language.transform, locale == test.locale, 0, 120 - 40 * i);
				toggle.group = test.language;
				// Only the toggle turned on acts; the one the group turns off passes false and is
				// ignored.
				toggle.onValueChanged.AddListener(on => { if (on) test.SetLanguage(locale); });
			}
			test.lowQuality = Toggle("LowQuality", test.uiGo.transform, false, 200, 640);
			test.defaultArPaintToggle = Toggle("DefaultArPaint", test.uiGo.transform, false, 200, 600);
			// The value is ignored: each change calls ToggleDefaultArPaint.
			test.defaultArPaintToggle.onValueChanged.AddListener(on => test.ToggleDefaultArPaint());
			test.multitouchToggle = Toggle("Multitouch", test.uiGo.transform, false, 200, 560);
			// Switches Input.multiTouchEnabled straight from the toggle.
			test.multitouchToggle.onValueChanged.AddListener(on => Input.multiTouchEnabled = on);

			test.uiBook = Ui("BookUI", canvas.transform);
			// At x 854 a 150-wide button ends at 1004, 20 units from the right edge; Close in the
			// contents panel takes the same spot as Contents.
			Button("ShowContents", test.uiBook.transform, "Contents", 854, 718).onClick.AddListener(test.ShowContents);
			Button("Unload", test.uiBook.transform, "Unload", 854, 668).onClick.AddListener(test.UnloadBook);

			test.contents = Panel("Contents", canvas.transform, new Color(0, 0, 0, 0.8f)).gameObject;
			Button("HideContents", test.contents.transform, "Close", 854, 718).onClick.AddListener(test.HideContents);
			// 600 wide from x 212, so centred at 512 on the 1024 width; the vertical layout group
			// stacks its children.
			test.contentsWrapper = Place(Ui("Scenes", test.contents.transform), 212, 40, 600, 688);
			test.contentsWrapper.AddComponent<VerticalLayoutGroup>();
			// The button with a Subtitle label, inside the scene list, is kept as the
			// contentsButton template.
			var template = Button("ContentsButton", test.contentsWrapper.transform, "", 0, 0);
			Label("Subtitle", template.transform, "");
			test.contentsButton = template.gameObject;
		}

		// dump: the player's page and popup, a running screen flip, the 3D book's cover, turning page, page pictures and camera view, a turned scene camera.
		static string Describe(Component c)
		{
			if (c is Player p && p.project != null)
			{
				// Pages are shown from 1: index 0 of a 5-page book reads "page 1/5", then the
				// scene's name, any popup, and ", switching" while loading or busy.
				var scene = p.GetCurrentScene();
				var popup = p.GetCurrentPopup();
				return "page " + (p.GetCurrentPageIndex() + 1) + "/" + p.project.pages.Length + (scene != null ? " " + scene.name : "") + (popup != null ? ", popup " + popup.name : "") + (p.loading || p.busy ? ", switching" : "");
			}
			// Only while FlipCamera is enabled, with the progress to two decimals.
			if (c is ScreenFlip f && f.flipCamera.enabled) return "flip " + f.progress.ToString("0.00");
			// Reported once the cover's material instances exist; entries 1 and 2 are read as the
			// left and right page.
			if (c is FlipBook.Cover cover && cover.pagesMaterialsInstance != null)
				return "cover " + cover.progress.ToString("0.##") + ", pages " + cover.pagesProgress.ToString("0.##") + ", left page " + TextureName(cover.pagesMaterialsInstance[1]) + ", right page " + TextureName(cover.pagesMaterialsInstance[2]);
			if (c is FlipBook.CameraControl control) return "view " + control.cameraView;
			// Scene cameras are listed only when turned away from zero, as "turned x,y,z" in N's
			// format.
			if (c is BookPlayer.Components.CameraComponent camera && camera.transform.eulerAngles != Vector3.zero)
				return "turned " + Host.N(camera.transform.eulerAngles.x) + "," + Host.N(camera.transform.eulerAngles.y) + "," + Host.N(camera.transform.eulerAngles.z);
			return null;
		}

		/// <summary>
		/// "none" when the material or its texture is missing.
		/// </summary>
		static string TextureName(Material m) { return m != null && m.mainTexture != null ? m.mainTexture.name : "none"; }

		static GameObject Ui(string name, Transform parent)
		{
			// Created with a RectTransform, so the cast below holds.
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent, false);
			var rt = (RectTransform)go.transform;
			// Stretches over the whole parent: anchors at its corners and no size of its own.
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.sizeDelta = Vector2.zero;
			return go;
		}

		// A control at x,y (bottom-left) and w x h in the 1024x768 layout.
		static GameObject Place(GameObject go, float x, float y, float w, float h)
		{
			var rt = (RectTransform)go.transform;
			// Anchors and pivot at the parent's bottom-left, so x,y is the offset of the control's
			// bottom-left corner from the parent's.
			rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.zero;
			rt.anchoredPosition = new Vector2(x, y);
			rt.sizeDelta = new Vector2(w, h);
			return go;
		}

		static Canvas Canvas(string name, Transform parent, int order)
		{
			var canvas = Ui(name, parent).AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			canvas.sortingOrder = order;
			var scaler = canvas.gameObject.AddComponent<CanvasScaler>();
			// Scales with the screen from a 1024x768 reference; BuildHud raises it to 2048x1536.
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			scaler.referenceResolution = new Vector2(1024, 768);
			// The GraphicRaycaster is where Commands.Click finds its raycaster and event camera.
			canvas.gameObject.AddComponent<GraphicRaycaster>();
			return canvas;
		}

		static RawImage Panel(string name, Transform parent, Color color)
		{
			var image = Ui(name, parent).AddComponent<RawImage>();
			image.color = color;
			return image;
		}

		static Text Label(string name, Transform parent, string text)
		{
			var label = Ui(name, parent).AddComponent<Text>();
			label.text = text;
			return label;
		}

		static Button Button(string name, Transform parent, string text, float x, float y)
		{
			// Buttons are 150 by 40, with an Image and a Text child named Text.
			var go = Place(Ui(name, parent), x, y, 150, 40);
			go.AddComponent<Image>();
			Label("Text", go.transform, text);
			return go.AddComponent<Button>();
		}

		static Toggle Toggle(string name, Transform parent, bool on, float x, float y)
		{
			var go = Place(Ui(name, parent), x, y, 150, 40);
			var toggle = go.AddComponent<Toggle>();
			// The label shows the object's name, e.g. Language-en.
			Label("Label", go.transform, name);
			// Set before the caller adds listeners.
			toggle.isOn = on;
			return toggle;
		}
	}
}
