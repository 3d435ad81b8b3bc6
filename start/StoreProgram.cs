// The start's program "store": the shipped app. It builds the bootstrap scene (ScenesManager and the
// singletons, in the Awake order the store needs) and registers the scenes EVMETOR_Store (the shelf,
// its popups, settings and account views) and EVMETOR_Player (the reader). The store's server is
// the stand-in in stubs/StoreServer: hosted here over a data folder (--serve DIR) or reached at --url.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.m4.Scripts.Book.AssetsPKs;
using Bradevia.ExtendedForm.Bind;
using BookStore;
using BookStore.AD;
using BookStore.Animeear;
using BookStore.EVMETOR;
using BookStore.Notification;
using BookStore.Social;
using BookStore.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BookStoreView = BookStore.BookStore;
using StoreAssets = BookStore.AssetsManager;

namespace Start
{
	/// <summary>
	/// Builds the store's scenes from code. Two statics carry state between calls: Server, replaced
	/// on each Build, and prefabs, the template holder that BuildBootstrap creates and every Prefab
	/// call reads, so BuildStoreScene's templates can only be made after BuildBootstrap has run.
	/// </summary>
	public static class StoreProgram
	{
		// The server hosted by --serve (one at a time); its Url is what the store calls.
		public static StoreServer.Server Server;

		// store [--serve DIR | --url URL] [--store NAME]
		public static void Build(string[] args)
		{
			string url = null, serve = null, store = "store";
			// The loop stops one short of the end, so a flag given as the last argument has no
			// value and is ignored, and an unrecognized argument is skipped on its own. If a flag
			// repeats, the last value wins. A value is never itself read as a flag: "--url
			// --serve" sets url to "--serve".
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--serve") serve = args[++i];
				else if (args[i] == "--url") url = args[++i];
				else if (args[i] == "--store") store = args[++i];
			}
			// Disposing the previous server first keeps at most one hosted server alive when Build
			// runs again; clearing the field means a run with only --url leaves none.
			Server?.Dispose();
			Server = null;
			// --serve wins over --url, because the hosted server's Url replaces whatever --url
			// gave.
			if (serve != null)
			{
				Server = new StoreServer.Server(serve);
				url = Server.Url;
			}
			// The default avatar (UserPreferences.Avatar) ships in the app's StreamingAssets: blank art.
			string avatar = Path.Combine(Application.streamingAssetsPath, "avatars", "avatars_3.png");
			// The StreamingAssets folder under the data root may not exist yet, so its avatars
			// folder is created before the write; the file is rewritten on every Build with the
			// PNG of a fresh 2x2 texture.
			Directory.CreateDirectory(Path.GetDirectoryName(avatar));
			File.WriteAllBytes(avatar, new Texture2D(2, 2).EncodeToPNG());
			// Both scene names are registered before BuildBootstrap activates its root, so they
			// are already known when the bootstrap's components wake.
			SceneManager.Register("EVMETOR_Store", BuildStoreScene);
			// The reader is the same scene that PlayerProgram builds for its own program.
			SceneManager.Register("EVMETOR_Player", () => PlayerProgram.BuildPlayerScene());
			// With neither --serve nor --url, a fixed local address takes their place; ADManager's
			// server and the developer url are both derived from this one value.
			BuildBootstrap(url ?? "http://127.0.0.1:9", store);
		}

		/// <summary>
		/// The template holder: inactive and kept across scene loads, so templates under it never
		/// wake while copies made from them do. It is null until BuildBootstrap creates it.
		/// </summary>
		static GameObject prefabs;

		// The bootstrap scene: everything is wired while the root is inactive, then woken in order.
		static void BuildBootstrap(string url, string store)
		{
			var root = new GameObject("Bootstrap");
			// Keeping the root inactive defers Awake and OnEnable of every component added below
			// until the root is activated at the end, so the fields set in between are already in
			// place when they run.
			root.SetActive(false);
			// The UI's buttons and fields get pointer input only through an EventSystem with an
			// input module.
			Go("EventSystem", root.transform, typeof(EventSystem), typeof(StandaloneInputModule));
			Go("UserPreferences", root.transform, typeof(UserPreferences));
			Go("Preferences", root.transform, typeof(Preferences));
			// ScenesManager and the assets manager are kept in locals because the views built on
			// the canvas below are wired into them.
			var scenes = Go("ScenesManager", root.transform).AddComponent<ScenesManager>();
			var assets = Go("AssetsManager", root.transform).AddComponent<StoreAssets>();
			// An empty list: no books are listed as bundled in StreamingAssets.
			assets.streamingAssetsBooks = new string[0];
			Go("Billing", root.transform, typeof(Billing));
			Go("BooksDownloadManager", root.transform, typeof(BooksDownloadManager));
			// ADManager calls the same host as the store, at a path under it; with --serve that
			// host is the hosted server.
			Go("ADManager", root.transform).AddComponent<ADManager>().SERVER = url + "/adv/m4_ru";
			Go("AccountManager", root.transform, typeof(AccountManager));
			Go("NotificationManager", root.transform, typeof(NotificationManager));
			Go("SocialMain", root.transform, typeof(SocialMain));
			Go("LogOutputHandler", root.transform, typeof(LogOutputHandler));

			// Sorting order 100 puts this canvas above the store scene's canvases (0 for the
			// shelf, 10 for its popups), so the loading screen, alerts and parental gate draw over
			// everything the store shows.
			var canvas = NewCanvas("BootstrapCanvas", root.transform, 100);
			scenes.loadingScreen = LoadingSwf(canvas);
			scenes.processingScreen = Processing(canvas);
			// Each alert is a hidden window with title, text, Ok and Cancel built by Alert.
			scenes.alertInfo = Alert(canvas, "AlertInfo");
			scenes.alertQuestion = Alert(canvas, "AlertQuestion");
			scenes.privacyPolicyInfo = Alert(canvas, "PrivacyPolicy");
			// Privacy extends the alert just built and reuses its Ok label, so it has to come
			// after Alert.
			Privacy(scenes.privacyPolicyInfo);
			scenes.parentGate = Gate(canvas, "ParentGate");
			scenes.assetManager = assets;
			scenes.storeName = store;
			scenes.developerMode = true;
			// developerUrl is the same url ADManager's server was built from.
			scenes.developerUrl = url;

			// The holder is deactivated before anything is placed under it and marked
			// DontDestroyOnLoad, so templates built later by BuildStoreScene outlive scene loads
			// and stay asleep.
			prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(prefabs);
			// Activating the root wakes every component built above, with all references already
			// set.
			root.SetActive(true);
		}

		// EVMETOR_Store: the shelf screen with its menus, settings, account views and popups.
		static void BuildStoreScene()
		{
			var root = new GameObject("Store");
			// Same pattern as the bootstrap: everything is built inactive and woken at the end of
			// this method.
			root.SetActive(false);
			var view = root.AddComponent<BookStoreView>();
			root.AddComponent<BonusUpdateHandler>();
			view.coversData = root.AddComponent<CoversData>();
			view.bonusRewardController = root.AddComponent<BonusRewardController>();
			// Two overlay canvases: the shelf at sorting order 0 and popups at 10, so any popup
			// draws over the shelf, and the bootstrap's canvas at 100 over both.
			var canvas = NewCanvas("StoreCanvas", root.transform, 0);
			view.canvas = view.storeCanvas = canvas.GetComponent<Canvas>();
			var popups = NewCanvas("PopupsCanvas", root.transform, 10);
			view.canvasPopups = popups.GetComponent<Canvas>();

			var books = Go("Books", canvas).AddComponent<BooksM4>();
			view.booksM4View = books;
			// The shelf scrolls vertically only; its content holds the shelves, the book grid and
			// the top shelves as three children in that order.
			var scroll = Go("BooksScroll", books.transform).AddComponent<CustomScrollRect>();
			scroll.content = RectOf(Go("BooksContent", scroll.transform));
			scroll.vertical = true;
			scroll.horizontal = false;
			books.booksScrool = scroll;
			books.shelvesContainer = Go("Shelves", scroll.content).transform;
			books.shelvesVertical = books.shelvesContainer.gameObject.AddComponent<VerticalLayoutGroup>();
			books.booksGridLayout = Go("Grid", scroll.content).AddComponent<AnimatedGridLayoutGroup>();
			// Five fixed columns of 180x240 cells: one row of covers spans 900 units before
			// spacing and padding.
			books.booksGridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			books.booksGridLayout.constraintCount = 5;
			books.booksGridLayout.cellSize = new Vector2(180, 240);
			books.shelvesContainerTop = Go("ShelvesTop", scroll.content).transform;
			books.shelvesTopVertical = books.shelvesContainerTop.gameObject.AddComponent<VerticalLayoutGroup>();
			// These fields hold templates, not live items: each is built under the inactive
			// holder.
			books.bookPrefab = BookItem();
			books.giftPrefab = GiftItem();
			// The book banner gets a child button with no listener here; its Wiring adds
			// BannerClick once a copy starts, and BookBanner is given the ADBanner on the same
			// object.
			books.adBannerPrefab = Banner(Prefab("BookBanner"), "book");
			NewButton(books.adBannerPrefab.transform, "BookBannerButton", null);
			books.adBannerPrefab.gameObject.AddComponent<BookBanner>().adBanner = books.adBannerPrefab;
			books.adBannerPrefab.gameObject.AddComponent<Wiring>().kind = "banner";
			books.shelfPrefab = Prefab("Shelf");
			books.shelfPrefabTop = Prefab("ShelfTop");
			books.prefabOwl = Prefab("Owl");
			books.owlEmptyGo = Prefab("Empty");

			// Menu returns the menu's transform for its children and sets the BooksM4 field
			// through out in the same call.
			var top = Menu(canvas, "TopMenu", out books.topMenu);
			books.coinsText = Label(top, "Coins");
			NewButton(top, "SettingsButton", () => books.ShowSettings(true));
			NewButton(top, "CoinsButton", books.ShowBuyCoinsWindow);
			NewButton(top, "LanguageButton", books.ShowLanguageWindow);
			books.searchField = NewInput(top, "Search");
			// Every edit of the field runs Search; the lambda drops the new text and calls Search
			// with no argument.
			books.searchField.onValueChanged.AddListener(text => books.Search());
			// Buy-all gets no listener here; its two labels hold the price text and the discount.
			books.buttonBuyAll = NewButton(top, "BuyAllButton", null);
			books.lblBuyAll = Label(books.buttonBuyAll.transform, "BuyAllText");
			books.lblBuyAllDiscount = Label(books.buttonBuyAll.transform, "BuyAllDiscount");
			var deleteMenu = Menu(canvas, "DeleteMenu", out books.deleteMenu);
			NewButton(deleteMenu, "DeleteSelected", books.DeleteBooks);
			NewButton(deleteMenu, "DeleteCancel", () => books.SetDeleteMode(false));
			books.deleteText = Label(canvas, "DeleteHint");
			// The delete hint starts hidden.
			books.deleteText.gameObject.SetActive(false);
			var settingsMenu = Menu(canvas, "SettingsMenu", out books.topSettings);
			NewButton(settingsMenu, "SettingsBack", books.HideSettings);
			// Settings returns its view already inactive; the third tab below shows it.
			books.settingsView = Settings(canvas);

			var side = Go("SideMenu", canvas).AddComponent<SideMenu>();
			side.avatar = Go("Avatar", side.transform).AddComponent<RawImage>();
			side.toogleSettings = Go("SettingsToggle", side.transform).AddComponent<Toggle>();
			side.rectLike = RectOf(Go("Liked", side.transform));
			side.rectShelf = RectOf(Go("Shelf", side.transform));
			NewButton(side.transform, "SideSettings", side.BtnSettingsClicked);

			var tabs = view.tabs = Go("Tabs", canvas).AddComponent<Tabs>();
			tabs.group = tabs.gameObject.AddComponent<ToggleGroup>();
			// Three tabs share one ToggleGroup: Shelf shows the book scroll, Liked a new
			// LikedBooks panel, and the side menu's settings toggle the settings view. Only that
			// last toggle is made outside NewToggle, so it joins the group separately.
			tabs.tabs = new[] { "ShelfTab", "LikedTab" }.Select(name => new Tabs.Tab
			{
				button = NewToggle(tabs.transform, name, tabs.group),
				content = name == "ShelfTab" ? (RectTransform)scroll.transform : RectOf(Go("LikedBooks", canvas)),
			}).Append(new Tabs.Tab { button = side.toogleSettings, content = RectOf(books.settingsView.gameObject) }).ToArray();
			side.toogleSettings.group = tabs.group; // the side menu's settings tab, turned on past the parental gate

			// The store's alerts and gate live on the popups canvas at order 10, below the
			// bootstrap's at 100.
			var windows = Go("WindowsController", popups).AddComponent<WindowsController>();
			windows.settingsSaveChanges = Alert(popups, "SettingsSaveChanges");
			windows.connetionError = Alert(popups, "ConnectionError");
			windows.coinsAward = Alert(popups, "CoinsAward");
			windows.coinsAwardFirst = Alert(popups, "CoinsAwardFirst");
			windows.booksAward = Alert(popups, "BooksAward");
			windows.alertMeassage = Alert(popups, "AlertMessage");
			windows.alertMeassageLogin = Alert(popups, "AlertLogin");
			windows.parentGate = Gate(popups, "StoreParentGate");
			windows.loading = Hidden<Loading>(popups, "StoreLoading");
			// The store's loading view gets its own CanvasGroup after Hidden creates it.
			windows.loading.canvasGroup = windows.loading.gameObject.AddComponent<CanvasGroup>();
			windows.buyBookWindow = BookCard(popups);
			windows.languagesPopup = Languages(popups);
			windows.buyCoinsPopup = CoinShop(popups);
			windows.ratePopup = Rate(popups);
			// Each error term matches on its own name, so findText and term are the same string
			// for all seven entries.
			windows.errorTerms = new[] { "wrong_password", "email_exists", "book_not_purchased", "not_enough_coins", "receipt_not_issued", "unauthorized", "user_not_found" }
				.Select(t => new WindowsController.ErrorTerm { findText = t, term = t }).ToArray();
			// Wakes the whole store scene at once.
			root.SetActive(true);
		}

		// --- the store's views ---

		static BookM4 BookItem()
		{
			// The book template: its root holds BookM4, a Button and Wiring of kind "book", which
			// hooks that Button to OpenBook in each copy. Cover and badges sit in separate
			// CanvasGroups.
			var go = Prefab("Book");
			var item = go.AddComponent<BookM4>();
			go.AddComponent<Button>();
			go.AddComponent<Wiring>().kind = "book";
			item.bgGo = Go("Background", go.transform, typeof(Image));
			item.coverGroup = Go("Cover", go.transform).AddComponent<CanvasGroup>();
			item.coverImage = Go("CoverImage", item.coverGroup.transform).AddComponent<RawImage>();
			item.itemsGroup = Go("Badges", go.transform).AddComponent<CanvasGroup>();
			item.titleText = Label(item.itemsGroup.transform, "Title");
			item.lockGo = Go("Lock", item.itemsGroup.transform, typeof(Image));
			item.allowDownloadGo = Go("DownloadBadge", item.itemsGroup.transform, typeof(Image));
			item.newGoText = Label(item.itemsGroup.transform, "New").gameObject;
			item.updateGoText = Label(item.itemsGroup.transform, "Update").gameObject;
			item.downloadProgressBar = Go("ProgressBar", go.transform);
			item.downloadProgress = Go("Progress", item.downloadProgressBar.transform).AddComponent<Image>();
			// The checkbox toggle has no group, so boxes on different books don't switch each
			// other off.
			item.checkBox = NewToggle(Go("CheckBoxHolder", go.transform).transform, "CheckBox", null);
			item.observerOnCanvas = go.AddComponent<ObserverOnCanvas>();
			item.presentAnimator = Go("PresentAnimation", go.transform);
			// The present animation, glow and present images start hidden.
			item.presentAnimator.SetActive(false);
			item.bookGlow = go.AddComponent<BookGlow>();
			item.bookGlow.glowImage = Go("Glow", go.transform).AddComponent<Image>();
			item.bookGlow.presentImage = Go("Present", go.transform).AddComponent<Image>();
			item.bookGlow.glowImage.gameObject.SetActive(false);
			item.bookGlow.presentImage.gameObject.SetActive(false);
			// The particle template is a separate object under the holder, not a child of the book
			// template.
			item.bookGlow.particlePrefab = Prefab("Sparkles").AddComponent<ParticleSystem>();
			return item;
		}

		static Gift GiftItem()
		{
			// The gift template: Wiring of kind "gift" sends its Button's clicks to OpenPresent;
			// it has no particle systems, and the coin count starts hidden.
			var go = Prefab("Gift");
			var gift = go.AddComponent<Gift>();
			go.AddComponent<Button>();
			go.AddComponent<Wiring>().kind = "gift";
			gift.image = go.AddComponent<Image>();
			gift.particles = new ParticleSystem[0];
			gift.canvasGroup = Go("GiftCoins", go.transform).AddComponent<CanvasGroup>();
			gift.coinsText = Label(gift.canvasGroup.transform, "GiftCoinsText");
			gift.canvasGroup.gameObject.SetActive(false);
			return gift;
		}

		static ADBanner Banner(GameObject go, string type)
		{
			// Child names come from the banner object's name, so the two banners get distinct
			// children, e.g. "ShopBannerDescription" and "BookBannerDescription". The normal image
			// sits on the banner group itself.
			var banner = go.AddComponent<ADBanner>();
			banner.bannerType = type;
			banner.groupLoading = Go(go.name + "Loading", go.transform).AddComponent<CanvasGroup>();
			banner.groupBanner = Go(go.name + "Image", go.transform).AddComponent<CanvasGroup>();
			banner.imgNormal = banner.groupBanner.gameObject.AddComponent<RawImage>();
			banner.descriptionText = Label(banner.groupBanner.transform, go.name + "Description");
			banner.coinsText = Label(banner.groupBanner.transform, go.name + "Coins");
			banner.buyText = Label(banner.groupBanner.transform, go.name + "Buy");
			return banner;
		}

		static SettingsView Settings(Transform canvas)
		{
			// The settings view scrolls vertically; its toggles, version label, buttons and
			// account panel are all children of the scroll content.
			var settings = Go("Settings", canvas).AddComponent<SettingsView>();
			settings.scroll = Go("SettingsScroll", settings.transform).AddComponent<CustomScrollRect>();
			settings.scroll.content = RectOf(Go("SettingsContent", settings.scroll.transform));
			settings.scroll.horizontal = false;
			var content = settings.scroll.content;
			settings.useExternalStorageToggle = NewToggle(content, "ExternalStorage", null);
			settings.useAndroidNativeDownload = NewToggle(content, "NativeDownload", null);
			settings.versionNumber = Label(content, "Version");
			settings.blocker = Go("Blocker", settings.transform, typeof(Image));
			NewButton(content, "Restore", settings.RestorePurchases);
			NewButton(content, "DeleteBooks", settings.DeleteBooks);
			NewButton(content, "PrivacyLink", settings.PrivacyPolicyClicked);
			NewButton(content, "ContactUs", settings.SendEmail);
			Account(content);
			// Built hidden; it appears as the settings tab's content.
			settings.gameObject.SetActive(false);
			return settings;
		}

		static void Account(Transform parent)
		{
			var go = Go("Registration", parent);
			go.AddComponent<LayoutElement>();
			// One RegistrationView per status; the dictionary gives each status the action buttons
			// its view offers, and Registered offers none.
			var registration = go.AddComponent<Registration>();
			var actions = new Dictionary<Registration.Status, RegistrationView.ActionType[]>
			{
				{ BookStore.Registration.Status.Registration, new[] { RegistrationView.ActionType.Registration, RegistrationView.ActionType.ShowLogin } },
				{ BookStore.Registration.Status.Login, new[] { RegistrationView.ActionType.Login, RegistrationView.ActionType.ShowRegistration, RegistrationView.ActionType.ShowLoginForgotPassword } },
				{ BookStore.Registration.Status.ForgotPassword, new[] { RegistrationView.ActionType.ForgotPassword, RegistrationView.ActionType.ShowLogin } },
				{ BookStore.Registration.Status.Registered, new RegistrationView.ActionType[0] },
			};
			registration.views = actions.Select(pair =>
			{
				// The status name prefixes every child: the Login view is "LoginView" with fields
				// "LoginEmail" and "LoginPassword".
				string name = pair.Key.ToString();
				var v = Go(name + "View", go.transform).AddComponent<RegistrationView>();
				v.viewType = pair.Key;
				v.rectTransform = RectOf(v.gameObject);
				// The registered view only shows the account's email and id; the other views take
				// input and show errors.
				if (pair.Key == BookStore.Registration.Status.Registered)
				{
					v.textEmail = Label(v.transform, "RegisteredEmail");
					v.textID = Label(v.transform, "RegisteredID");
				}
				else
				{
					v.inputEmail = NewInput(v.transform, name + "Email");
					// The forgot-password view asks only for an email.
					if (pair.Key != BookStore.Registration.Status.ForgotPassword)
						v.inputPassword = NewInput(v.transform, name + "Password");
					v.alertError = Go(name + "Error", v.transform).AddComponent<AlertError>();
					v.alertError.errorText = Label(v.alertError.transform, name + "ErrorText");
					v.alertError.hideInError = new CanvasGroup[0];
					// The error text carries a CanvasGroup listed in showInErrors; nothing is
					// hidden on error, and the text starts inactive.
					v.alertError.showInErrors = new[] { v.alertError.errorText.gameObject.AddComponent<CanvasGroup>() };
					v.alertError.errorText.gameObject.SetActive(false);
				}
				v.buttons = pair.Value.Select(type =>
				{
					// The button name joins status and action, so Login's ShowRegistration button
					// is "LoginShowRegistration"; RegistrationViewButton holds the action, and no
					// listener is added here.
					var b = NewButton(v.transform, name + type, null).gameObject.AddComponent<RegistrationViewButton>();
					b.type = type;
					return b;
				}).ToArray();
				// Only the Registration view starts visible.
				v.gameObject.SetActive(pair.Key == BookStore.Registration.Status.Registration);
				return v;
			}).ToArray();
		}

		static BuyBookPopupM4 BookCard(Transform popups)
		{
			// The book card's labels, screenshot strip and buttons all go under the popup's
			// content child.
			var card = Popup<BuyBookPopupM4>(popups, "BookCard");
			var content = card.content;
			card.titleText = Label(content, "BookTitle");
			card.buyText = Label(content, "BookPrice");
			card.downloadText = Label(content, "DownloadText");
			card.loadingText = Label(content, "ScreensLoading");
			// Screenshots scroll horizontally in a HorizontalLayoutGroup; screensTransform points
			// at that same content.
			card.screensScrollRect = Go("Screens", content).AddComponent<CustomScrollRect>();
			card.screensScrollRect.content = RectOf(Go("ScreensContent", card.screensScrollRect.transform));
			card.screensScrollRect.vertical = false;
			card.screensScrollRect.content.gameObject.AddComponent<HorizontalLayoutGroup>();
			card.screensTransform = card.screensScrollRect.content;
			card.screenDotsTransform = Go("ScreenDots", content).transform;
			card.buttonsGo = Go("BookButtons", content);
			// Buy, download, read and continue buttons share one holder, buttonsGo.
			card.buyButton = NewButton(card.buttonsGo.transform, "BuyButton", card.Buy).gameObject;
			card.downloadButton = NewButton(card.buttonsGo.transform, "DownloadButton", card.Download).gameObject;
			card.readButton = NewButton(card.buttonsGo.transform, "ReadButton", card.OpenBook).gameObject;
			card.continueButton = NewButton(card.buttonsGo.transform, "ContinueButton", card.Download).gameObject;
			// The progress group holds the slider, percent text, pause and cancel buttons.
			card.progressGo = Go("DownloadProgress", content);
			card.progressSlider = Go("DownloadSlider", card.progressGo.transform).AddComponent<Slider>();
			card.progressText = Label(card.progressGo.transform, "DownloadPercent");
			NewButton(card.progressGo.transform, "PauseButton", card.PauseDownload);
			NewButton(card.progressGo.transform, "CancelDownload", card.RemoveFromDownloadQueue);
			NewButton(content, "BookCardClose", card.Hide);
			return card;
		}

		static LanguagePopup Languages(Transform popups)
		{
			var popup = Popup<LanguagePopup>(popups, "Languages");
			// One button per language code; each lambda captures its own code, so "Language-ru"
			// selects "ru". img is the Image NewButton put on the button.
			popup.languages = new[] { "ru", "en" }.Select(code =>
			{
				var b = NewButton(popup.content, "Language-" + code, () => popup.SelectLanguage(code));
				return new LanguagePopup.Language { code = code, img = b.GetComponent<Image>() };
			}).ToArray();
			NewButton(popup.content, "LanguagesClose", popup.Hide);
			return popup;
		}

		static BuyCoinsPopup CoinShop(Transform popups)
		{
			var shop = Popup<BuyCoinsPopup>(popups, "CoinShop");
			shop.canvasGroup = shop.gameObject.AddComponent<CanvasGroup>();
			// The cast holds because Go gives every object a RectTransform.
			shop.rectWindow = (RectTransform)shop.content;
			shop.background = Go("ShopBackground", shop.content);
			shop.backgroundLow = Go("ShopBackgroundLow", shop.content);
			// The shop banner's type is "buycoins"; its button calls the shop's BannerClick
			// directly rather than through Wiring.
			shop.adBanner = Banner(Go("ShopBanner", shop.content), "buycoins");
			NewButton(shop.adBanner.transform, "ShopBannerButton", shop.BannerClick);
			// Two coin products, the second (i == 1) marked popular. Names use the part of the id
			// after its last dot, so an item's button, count and price labels share one suffix.
			shop.purchasableItems = new[] { "com.alsanix.coins.100", "com.alsanix.coins.500" }.Select((id, i) =>
			{
				var item = NewButton(shop.content, "Coins-" + id.Split('.').Last(), null).gameObject.AddComponent<PurchasableItem>();
				// Each item's click calls its own BuyCoins.
				item.GetComponent<Button>().onClick.AddListener(item.BuyCoins);
				item.inapID = id;
				item.isPopular = i == 1;
				item.goPopular = Go("Popular", item.transform);
				item.goProfitably = Go("Profitably", item.transform);
				item.coinsText = Label(item.transform, "Coins-" + id.Split('.').Last() + "-Count");
				item.priceText = Label(item.transform, "Coins-" + id.Split('.').Last() + "-Price");
				return item;
			}).ToArray();
			NewButton(shop.content, "CoinShopClose", shop.Hide);
			return shop;
		}

		static RatePopup Rate(Transform popups)
		{
			var rate = Popup<RatePopup>(popups, "Rate");
			var owl = Go("RateOwl", rate.content);
			// OwlAnimator drives an Animation on the same object.
			rate.owlAnimator = owl.AddComponent<OwlAnimator>();
			rate.owlAnimator.animation = owl.AddComponent<Animation>();
			var like = Go("RateLikeView", rate.content).AddComponent<RateView>();
			like.closeEvent = "rate_close_like";
			// views is filled only after these buttons; that works because each lambda reads
			// rate.views when clicked: like leads to views[1], the store-rating view, dislike to
			// views[2], the contact view.
			NewButton(like.transform, "RateLike", () => { rate.LikeApp(true); rate.SwitchView(rate.views[1]); });
			NewButton(like.transform, "RateDislike", () => { rate.LikeApp(false); rate.SwitchView(rate.views[2]); });
			var stars = Go("RateStoreView", rate.content).AddComponent<RateView>();
			stars.closeEvent = "rate_close_rate";
			NewButton(stars.transform, "RateApp", rate.Rate);
			var letter = Go("RateContactView", rate.content).AddComponent<RateView>();
			letter.closeEvent = "rate_close_contact";
			NewButton(letter.transform, "RateContactUs", rate.ContactUs);
			// The lambdas above depend on this order: 0 like, 1 rating, 2 contact. All three start
			// hidden.
			rate.views = new[] { like, stars, letter };
			foreach (var v in rate.views) v.gameObject.SetActive(false);
			NewButton(rate.content, "RateClose", rate.Close);
			return rate;
		}

		// --- the bootstrap's views ---

		static SWF LoadingSwf(Transform canvas)
		{
			var swf = Hidden<SWF>(canvas, "LoadingScreen");
			swf.canvasGroup = swf.gameObject.AddComponent<CanvasGroup>();
			swf.animations = new[] { 10, 10, 10 };
			// swfParent is private, so it is set by reflection; if SWF renames it, GetField
			// returns null and SetValue throws.
			typeof(SWF).GetField("swfParent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(swf, Go("LoadingAnimation", swf.transform).transform);
			return swf;
		}

		static BookStore.Misc.LoadingScreen Processing(Transform canvas)
		{
			var screen = Hidden<BookStore.Misc.LoadingScreen>(canvas, "Processing");
			screen.canvasGroup = screen.gameObject.AddComponent<CanvasGroup>();
			screen.dots = new Image[0];
			// The processing screen has no dots and no animation.
			screen.animationType = BookStore.Misc.LoadingScreen.AnimationType.none;
			return screen;
		}

		static void Privacy(WindowAlert alert)
		{
			// Privacy reuses the alert's content and its Ok label as the accept button, so the
			// alert must be fully built first.
			var privacy = alert.gameObject.AddComponent<PrivacyPolicyAlert>();
			var content = alert.content.transform;
			privacy.user_permission_title = Label(content, "PrivacyTitle");
			privacy.user_permission_text = Label(content, "PrivacyText");
			privacy.user_permission_terms_link = NewButton(content, "TermsLink", privacy.OpenTermOfUse).GetComponentInChildren<Text>(true);
			privacy.user_permission_privacy_link = NewButton(content, "PrivacyLink", privacy.OpenPrivacyOfPolicy).GetComponentInChildren<Text>(true);
			privacy.privacypolicy_permission_button = alert.lblOk;
			privacy.termOfUseView = Go("TermsView", content);
			privacy.privacyPolicyView = Go("PrivacyView", content);
			// The terms and privacy views start hidden.
			privacy.termOfUseView.SetActive(false);
			privacy.privacyPolicyView.SetActive(false);
			// The offline views hold their text in each language and the title a font for each.
			alert.gameObject.AddComponent<LocalizeGameObject>().objects = new[] { privacy.termOfUseView, privacy.privacyPolicyView }.SelectMany(view => new[] { "ru", "en" }
				.Select(code => new LocalizeGameObject.LangObject { go = Label(view.transform, view.name + "-" + code).gameObject, code = code })).ToArray();
			// The title label gets one entry per language, each with a new Font named after its
			// code.
			alert.gameObject.AddComponent<LocalizeLabelFont>().langTexts = new[] { "ru", "en" }
				.Select(code => new LocalizeLabelFont.LangText { text = privacy.user_permission_title, font = new Font("Font-" + code), code = code }).ToArray();
		}

		static WindowAlert Alert(Transform parent, string name)
		{
			// Window builds the hidden object with its fade and content groups; the four children
			// are named after the alert, e.g. "AlertInfoTitle" and "AlertInfoOk".
			var alert = Window<WindowAlert>(parent, name);
			var content = alert.content.transform;
			alert.lblWindowTitle = Label(content, name + "Title");
			alert.lblTitle = Label(content, name + "Text");
			// Passing true is needed because the window is inactive; the button's own object holds
			// an Image, not a Text, so the Text found is its "Label" child.
			alert.lblOk = NewButton(content, name + "Ok", alert.BtnOkClick).GetComponentInChildren<Text>(true);
			alert.lblCancel = NewButton(content, name + "Cancel", alert.BtnCancelClick).GetComponentInChildren<Text>(true);
			return alert;
		}

		static ParentGate Gate(Transform parent, string name)
		{
			// The gate's Ok and Cancel call its own handlers; its question label and answer field
			// are wired for it to use.
			var gate = Window<ParentGate>(parent, name);
			var content = gate.content.transform;
			gate.questionText = Label(content, name + "Question");
			gate.answerField = NewInput(content, name + "Answer");
			NewButton(content, name + "Ok", gate.BtnOkClick);
			NewButton(content, name + "Cancel", gate.BtnCancelClick);
			return gate;
		}

		// --- building blocks ---

		static T Window<T>(Transform parent, string name) where T : WindowBase
		{
			// Every window fades over 0.3 seconds: fadeScreen covers the whole window, content
			// holds its body.
			var window = Hidden<T>(parent, name);
			window.fadeScreen = window.gameObject.AddComponent<CanvasGroup>();
			window.content = Go(name + "Content", window.transform).AddComponent<CanvasGroup>();
			window.showType = WindowBase.ShowType.Fade;
			window.animationTime = 0.3f;
			return window;
		}

		static T Popup<T>(Transform parent, string name) where T : BasePopupM4
		{
			var popup = Hidden<T>(parent, name);
			popup.fadeScreen = popup.gameObject.AddComponent<CanvasGroup>();
			// Unlike Window, a popup's content is a plain Transform child, not a CanvasGroup.
			popup.content = Go(name + "Content", popup.transform).transform;
			return popup;
		}

		// A view built hidden, holding its component; the game shows it.
		static T Hidden<T>(Transform parent, string name) where T : Component
		{
			var go = Go(name, parent);
			// Deactivating before AddComponent keeps the component's Awake and OnEnable from
			// running until the view is shown.
			go.SetActive(false);
			return go.AddComponent<T>();
		}

		static Transform Menu(Transform parent, string name, out TopMenu menu)
		{
			menu = Go(name, parent).AddComponent<TopMenu>();
			return menu.transform;
		}

		static Transform NewCanvas(string name, Transform parent, int order)
		{
			// Each canvas is a screen-space overlay; among overlays, a higher sortingOrder draws
			// on top.
			var go = Go(name, parent, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
			var canvas = go.GetComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			canvas.sortingOrder = order;
			return go.transform;
		}

		// A template: active itself but under an inactive holder, so only its copies wake.
		static GameObject Prefab(string name)
		{
			// Needs prefabs set, so BuildBootstrap must already have run; otherwise
			// prefabs.transform throws.
			return Go(name, prefabs.transform);
		}

		static GameObject Go(string name, Transform parent, params Type[] components)
		{
			// Creating with RectTransform makes the casts in RectOf and CoinShop hold for every
			// object made here.
			var go = new GameObject(name, typeof(RectTransform));
			// Passing false keeps the local position and scale as set instead of adjusting them to
			// keep the world position.
			go.transform.SetParent(parent, false);
			foreach (var type in components)
				go.AddComponent(type);
			return go;
		}

		static RectTransform RectOf(GameObject go)
		{
			return (RectTransform)go.transform;
		}

		static Text Label(Transform parent, string name)
		{
			return Go(name, parent).AddComponent<Text>();
		}

		static Button NewButton(Transform parent, string name, UnityAction onClick)
		{
			// The Image goes on before the Button, and the label child is named after the button
			// plus "Label". With a null onClick the button is left for other code to wire.
			var go = Go(name, parent, typeof(Image));
			var button = go.AddComponent<Button>();
			Label(go.transform, name + "Label");
			if (onClick != null)
				button.onClick.AddListener(onClick);
			return button;
		}

		static Toggle NewToggle(Transform parent, string name, ToggleGroup group)
		{
			// A null group leaves the toggle independent.
			var toggle = Go(name, parent, typeof(Image)).AddComponent<Toggle>();
			toggle.group = group;
			return toggle;
		}

		static InputField NewInput(Transform parent, string name)
		{
			var input = Go(name, parent, typeof(Image)).AddComponent<InputField>();
			// The input's text component is a child label named after it plus "Text".
			input.textComponent = Label(input.transform, name + "Text");
			return input;
		}

		// What the scene's prefabs hold as persistent listeners: each copy names itself after its
		// book and sends its clicks to its own component.
		class Wiring : MonoBehaviour
		{
			/// <summary>
			/// "book", "gift", or anything else, which is treated as a banner.
			/// </summary>
			public string kind;

			/// <summary>
			/// Start runs only on active copies; templates sit under the inactive holder and never
			/// start, so each copy adds its listener once. A book copy needs bookData set before
			/// then, since it renames itself "Book-" plus bookData.key.
			/// </summary>
			void Start()
			{
				// GetComponentInChildren checks the object itself first: books and gifts have
				// their Button on the root, while the banner's is its child button.
				var button = GetComponentInChildren<Button>();
				if (kind == "book")
				{
					var item = GetComponent<BookM4>();
					name = "Book-" + item.bookData.key;
					button.onClick.AddListener(item.OpenBook);
				}
				else if (kind == "gift")
					button.onClick.AddListener(GetComponent<Gift>().OpenPresent);
				else
					button.onClick.AddListener(GetComponent<BookBanner>().BannerClick);
			}
		}
	}
}
