/*
 * Writes book tables from BookMaker into new folders under a temp root for each instance and opens
 * them with Open. It then taps, clicks and waits through the host and checks Player.instance: its
 * current scene (shown as name and type), its pages, its saved state and objects found by name.
 * Open relaunches the program each time and sets the saved book state to what it is given, so one
 * case can open several books or reopen one at a chosen state. Scene ids and button places all
 * come from the tables built here.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using BookPlayer;
using UnityEngine;
using Xunit;
using static BookMaker;
using static Reader;

// The book player's jobs through the start's "player <bookFolder>" (the PlayerTest harness): 1024x768, a scene camera shows 29.25 units of height.
public class PlayerTests
{
	readonly Start.Host host = new Start.Host(new StringWriter());
	/// <summary>
	/// A new GUID per instance, with one instance per case, gives each case its own data root and
	/// book folders.
	/// </summary>
	readonly string root = Path.Combine(Path.GetTempPath(), "player-tests", Guid.NewGuid().ToString("N"));

	static Player Player { get { return Player.instance; } }
	/// <summary>
	/// Null when no scene is current.
	/// </summary>
	static string Current { get { return Player.GetCurrentScene()?.name; } }

	void Run(params string[] lines) { foreach (var line in lines) host.Execute(line); }

	// Starts the program on the folder with the saved state given, runs the lines (e.g. a language), then presses Load.
	void Open(string folder, Hashtable state = null, params string[] before)
	{
		// The launch comes first, the saved book state is set after it, and then the program is
		// built on the folder.
		Fresh.Launch(root);
		Prefs.Set("book-state-out", state);
		Start.PlayerProgram.Build(new[] { folder });
		// The short wait lets the start UI come up before the given lines, such as a language
		// click, and before the Load click.
		Run("wait 0.1");
		Run(before);
		Run("click Load", "wait 4");
	}

	/// <summary>
	/// Each written book gets its own folder, so one case can open several books.
	/// </summary>
	string Write(Hashtable book) { return BookMaker.Write(book, Path.Combine(root, "book" + Guid.NewGuid().ToString("N"))); }

	static ArrayList ScenesOf(Hashtable book) { return (ArrayList)book["scenes"]; }
	/// <summary>
	/// Finds a scene by its boxed int id; First throws when none matches.
	/// </summary>
	static Hashtable Scene(Hashtable book, int id) { return ScenesOf(book).Cast<Hashtable>().First(s => (int)s["id"] == id); }

	// The test book with a HUD of Previous, Next and Main menu buttons, a main menu and a third page.
	static Hashtable HudBook(bool mainMenu)
	{
		var book = TwoPageBook();
		// The buttons added below put PREV and NEXT at (-15,-10) and (15,-10) and MAIN_MENU at
		// (-15,10), the points the taps use.
		var hud = Scene(book, 1);
		((ArrayList)hud["nodes"]).AddRange(L(Button(3, "PREV", -15, -10), Button(4, "NEXT", 15, -10), Button(5, "MAIN_MENU", -15, 10)));
		ScenesOf(book).Add(Page(30, L(Cat(32, 0, 0))));
		// Index 1 puts the menu right after the HUD and ahead of page 10.
		if (mainMenu)
			ScenesOf(book).Insert(1, T("id", 40, "name", "menu", "type", "mainmenu", "nodes", L(Camera(41), Button(42, "CONTENTS", 0, 0)), "actions", L()));
		return book;
	}

	[Fact]
	public void LoadShowsTheFirstPage()
	{
		Open(Folder);
		Assert.True(Player.Loaded);
		Assert.Equal("p1 (Scene2D)", Current);
		Assert.Equal(0, Player.GetCurrentPageIndex());
		Assert.Contains("cat [texture cat]", Start.Host.Dump());
		// The start UI is hidden once the book has loaded.
		Assert.False(Start.Host.Find("PlayerTest").GetComponent<PlayerTest.PlayerTest>().uiGo.activeSelf);
		// A first page without an actions key loads too.
		var book = TwoPageBook();
		Scene(book, 10).Remove("actions");
		Open(Write(book));
		Assert.True(Player.Loaded);
		Assert.Equal("p1 (Scene2D)", Current);
	}

	[Fact]
	public void UnsupportedConverterVersionFailsBackToTheStartUi()
	{
		string error = null;
		// Keeps the text of the last error logged and is removed right after Open, so later
		// logging does not reach it.
		Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) error = text; };
		Application.logMessageReceived += log;
		var book = TwoPageBook();
		// TwoPageBook says version 2, and the loader rejects 9.
		book["converter_version"] = 9;
		Open(Write(book));
		Application.logMessageReceived -= log;
		Assert.Equal("Unsupported converter version", error);
		Assert.False(Player.Loaded);
		// A second after the failure, the start UI's Load button is back.
		Run("wait 1");
		Assert.NotNull(Start.Host.Find("Load"));
	}

	[Fact]
	public void MissingFolderFailsBackToTheStartUi()
	{
		Open(Path.Combine(root, "missing"));
		Assert.Null(Player.project);
		Assert.NotNull(Start.Host.Find("Load"));
	}

	[Fact]
	public void HudNextAndPreviousTurnPagesAndHideAtTheEnds()
	{
		Open(Write(HudBook(false)));
		var prev = Start.Host.Find("PREV").GetComponent<Node>();
		// PREV is hidden on the first page and NEXT on the last; the walk goes p1, p2, page30 and
		// back to p2.
		Assert.False(prev.Visible);
		Run(Tap(15, -10), "wait 3");
		Assert.Equal("p2 (Scene2D)", Current);
		Assert.True(prev.Visible);
		Run(Tap(15, -10), "wait 3");
		Assert.Equal("page30 (Scene2D)", Current);
		Assert.False(Start.Host.Find("NEXT").GetComponent<Node>().Visible);
		Run(Tap(-15, -10), "wait 3");
		Assert.Equal("p2 (Scene2D)", Current);
	}

	[Fact]
	public void MainMenuOpensFirstAndTheHudReturnsToIt()
	{
		// The saved state of another book names a page of this one: the book still opens at its menu.
		Open(Write(HudBook(true)), T("uuid", "demo-0", "current-page-name", "p2"));
		Assert.Equal("menu (MainMenu)", Current);
		// The HUD camera is off on the menu and back on once a page shows.
		Assert.False(Player.project.hudScene.sceneCamera.renderCamera.enabled);
		// (0,0) is where button 42 sits on the menu; tapping it leads to p1.
		Run(Tap(0, 0), "wait 3");
		Assert.Equal("p1 (Scene2D)", Current);
		Assert.True(Player.project.hudScene.sceneCamera.renderCamera.enabled);
		// MAIN_MENU at (-15,10) leads back to the menu.
		Run(Tap(-15, 10), "wait 3");
		Assert.Equal("menu (MainMenu)", Current);
	}

	[Fact]
	public void ContentsMenuListsTheScenesAndOpensOne()
	{
		var book = HudBook(false);
		ScenesOf(book).Add(T("id", 50, "name", "quiz", "type", "popup", "popup", "custom", "nodes", L(Camera(51)), "actions", L()));
		// The saved state for this book lists pages 10 and 30, with index 0 as the current page.
		Open(Write(book), T("uuid", "demo-1", "pages", new[] { 10, 30 }, "current-page-index", 0));
		Run("click ShowContents");
		// Reads the text of child 0 or 1 of the contents entry named by a scene id.
		Func<string, int, string> label = (id, child) => Start.Host.Find(id).transform.GetChild(child).GetComponent<UnityEngine.UI.Text>().text;
		// The popup is listed with a colour tag, page 20 is labelled disabled, and page 10, the
		// current page, cannot be pressed.
		Assert.Equal("<color=#c0c000>quiz (Popup)</color>", label("50", 0));
		Assert.Equal("disabled", label("20", 1));
		Assert.False(Start.Host.Find("10").GetComponent<UnityEngine.UI.Button>().interactable);
		Run("click 30", "wait 3");
		Assert.Equal("page30 (Scene2D)", Current);
		Assert.False(Start.Host.Find("PlayerTest").GetComponent<PlayerTest.PlayerTest>().contents.activeSelf);
	}

	[Fact]
	public void TapOnTheImageFiresItsTapTweenWithTextAndAudio()
	{
		// Action 0 of page 10 is TapTween 13, which gets the text and font.
		var book = TwoPageBook();
		((Hashtable)((ArrayList)Scene(book, 10)["actions"])[0]).AddValues("text", "Meow!", "font", "Arial");
		Open(Write(book));
		Run(Tap(0, 0), "wait 0.1");
		var dump = Start.Host.Dump();
		Assert.Contains("text \"Meow!\"", dump);
		Assert.Contains("playing meow", dump);
		// A scale other than 1 shows the bounce has begun.
		Assert.NotEqual(1f, Start.Host.Find("cat").transform.localScale.x);
		// The text without a font: the cat still bounces and the tap leads to the next page.
		book = TwoPageBook();
		((Hashtable)((ArrayList)Scene(book, 10)["actions"])[0]).AddValues("text", "Meow!");
		Open(Write(book));
		Run(Tap(0, 0), "wait 0.1");
		Assert.NotEqual(1f, Start.Host.Find("cat").transform.localScale.x);
		Run("wait 3");
		Assert.Equal("p2 (Scene2D)", Current);
	}

	[Fact]
	public void ChangeSceneFollowsTheTapTween()
	{
		Open(Folder);
		Run(Tap(0, 0), "wait 3");
		Assert.Equal("p2 (Scene2D)", Current);
		// The state records both pages as read, in order.
		Assert.Equal(new[] { 10, 20 }, HashtableExtensions.Get<int[]>(Player.state, "read-pages"));
	}

	[Fact]
	public void UnloadReturnsToTheStartUiAndTheNextLoadResumesAtTheSavedPage()
	{
		Open(Folder);
		Run(Tap(0, 0), "wait 3", "click Unload", "wait 3");
		Assert.False(Player.Loaded);
		// The book's root object, named after the book, is gone after unloading.
		Assert.Null(GameObject.Find("Demo"));
		Assert.NotNull(Start.Host.Find("Load"));
		// Loading again with no new state resumes where the unloaded book was.
		Run("click Load", "wait 4");
		Assert.Equal("p2 (Scene2D)", Current);
	}

	// Page 2 shows the cat picture in the default locale and cat-ru in Russian.
	string LocalizedBook(Action<Hashtable> change = null)
	{
		var book = TwoPageBook();
		book["locales"] = L("default", "ru");
		((ArrayList)book["files"]).Add("cat-ru.png");
		var cat = (Hashtable)Cat(23, 0, 0)["components"];
		var look = (Hashtable)cat["mesh"];
		// A shallow copy of the default look whose materials point at cat-ru instead.
		cat["mesh"] = T("default", look, "ru", new Hashtable(look) { ["materials"] = L(T("key", "cat-ru")) });
		((ArrayList)Scene(book, 20)["nodes"]).Add(T("id", 23, "name", "cat23", "components", cat));
		change?.Invoke(book);
		var folder = Write(book);
		// Write copies only cat.png and meow.wav, so cat-ru.png is made here from the copied
		// cat.png.
		File.Copy(Path.Combine(folder, "cat.png"), Path.Combine(folder, "cat-ru.png"));
		return folder;
	}

	[Fact]
	public void LanguagePickedBeforeLoadingChoosesTheLocalizedPictures()
	{
		Open(LocalizedBook(), null, "click Language-ru");
		Assert.Equal("ru", Player.locale);
		Run(Tap(0, 0), "wait 3");
		Assert.Contains("cat23 [texture cat-ru]", Start.Host.Dump());
	}

	// The tap on the cat changes the language to Russian, then the page.
	void ChangeLanguageOnTap()
	{
		Open(LocalizedBook(book =>
		{
			// The TapTween now starts ChangeLanguage 16, which in turn starts ChangeScene 14.
			var actions = (ArrayList)Scene(book, 10)["actions"];
			((Hashtable)actions[0])["relations"] = L(T("action", 16, "in", "Start", "out", "Complete"));
			actions.Add(T("id", 16, "type", "ChangeLanguage", "locale", "ru", "relations", L(T("action", 14, "in", "Start", "out", "Complete"))));
			// Page 15 exists only in the ru locale and sits between pages 10 and 20.
			ScenesOf(book).Insert(2, Page(15, L()).AddValues("locales", L("ru")));
		}));
		Run(Tap(0, 0), "wait 6");
	}

	[Fact]
	public void ChangeLanguageReloadsTheBookInTheNewLocaleAtTheNextPage()
	{
		ChangeLanguageOnTap();
		Assert.Equal("ru", Player.locale);
		Assert.Equal("p2 (Scene2D)", Current);
		Assert.Contains("cat23 [texture cat-ru]", Start.Host.Dump());
		// After the reload in ru, the page list includes page 15.
		Assert.Equal(new[] { 10, 15, 20 }, Player.project.pages.Select(p => p.id));
	}

	[Fact]
	public void ContentsOpenTheScenesOfTheBookReloadedInANewLanguage()
	{
		ChangeLanguageOnTap();
		Run("click ShowContents", "click 10", "wait 3");
		Assert.Equal("p1 (Scene2D)", Current);
	}

	[Fact]
	public void ReopeningAfterARebuildResumesAtTheSavedPageInTheSavedReadMode()
	{
		// The buttons added put READ_MYSELF at (8,6) and READ_TO_ME at (-8,6); page 20 belongs to
		// read-to-me and page 30 to read-myself.
		var book = TwoPageBook();
		((ArrayList)Scene(book, 1)["nodes"]).AddRange(L(Button(3, "READ_MYSELF", 8, 6), Button(4, "READ_TO_ME", -8, 6)));
		Scene(book, 20)["filter"] = "READ_TO_ME";
		ScenesOf(book).Add(Page(30, L()).AddValues("filter", "READ_MYSELF"));
		var folder = Write(book);
		Open(folder);
		Run(Tap(8, 6), "wait 3", "click Unload", "wait 3");
		// Drops page 10 and rewrites the book into the same folder, then reopens it with the state
		// saved at unload.
		ScenesOf(book).RemoveAt(1);
		BookMaker.Write(book, folder);
		Open(folder, Prefs.Get<Hashtable>("book-state-out"));
		Assert.Equal("page30 (Scene2D)", Current);
		// audioManager reports nothing under the narration tag on the read-myself page.
		Assert.False(Player.audioManager.Get("narration"));
		// The other read mode's page is still there.
		Run(Tap(-8, 6), "wait 3");
		// Switching to read-to-me leaves only page 20 in the page list.
		Assert.Equal(new[] { 20 }, Player.project.pages.Select(p => p.id));
	}

	[Fact]
	public void ScreenFlipTurnsThePageForwardAndBackward()
	{
		var book = HudBook(false);
		// Every scene, the HUD included, gets the screen_flip transition.
		foreach (Hashtable scene in ScenesOf(book)) scene["transition"] = "screen_flip";
		Open(Write(book));
		var flip = Start.Host.Find("ScreenFlip").GetComponent<BookPlayer.UI.ScreenFlip>();
		Run(Tap(15, -10), "wait 0.7");
		Assert.True(flip.flipCamera.enabled);
		// 0.7 s after NEXT the flip is under way, drawn from a texture of the old page.
		Assert.InRange(flip.progress, 0.1f, 0.9f);
		Assert.Equal("ScreenFlip old page", flip.sheet.material.mainTexture.name);
		Run("wait 2");
		Assert.False(flip.flipCamera.enabled || flip.sheet.enabled);
		Assert.Equal("p2 (Scene2D)", Current);
		Run(Tap(-15, -10), "wait 0.7");
		Assert.Equal("ScreenFlip new page", flip.sheet.material.mainTexture.name);
		// Going back, the sheet shows the texture the new page's camera renders into, and that
		// target is cleared once the flip ends.
		Assert.Same(flip.sheet.material.mainTexture, Player.GetCurrentScene().sceneCamera.renderCamera.targetTexture);
		Run("wait 2");
		Assert.Null(Player.GetCurrentScene().sceneCamera.renderCamera.targetTexture);
		Assert.Equal("p1 (Scene2D)", Current);
	}

	[Fact]
	public void CallMethodReachesAnActiveReceiverMessageAction()
	{
		var book = TwoPageBook();
		((ArrayList)Scene(book, 10)["actions"]).Add(T("id", 17, "type", "ReceiverMessage", "autostart", true, "method", "next",
			"relations", L(T("action", 14, "in", "Start", "out", "Complete"))));
		Open(Write(book));
		// CallMethod returns false for a name no active ReceiverMessage handles and true for next,
		// whose relation starts ChangeScene 14.
		Assert.False(Player.CallMethod("other"));
		Assert.True(Player.CallMethod("next"));
		Run("wait 3");
		Assert.Equal("p2 (Scene2D)", Current);
	}

	// A 3D book: the HUD's Previous and Next, two read pages (the first with a Next button on its right page) and a 3D page.
	string Book3D()
	{
		// Each page names its left and right pictures p<id>-left and p<id>-right; null nodes mean
		// the page has none.
		Func<int, string, Hashtable[], Hashtable> page = (id, type, nodes) => T("id", id, "name", "p" + id, "type", type,
			"left_page", "p" + id + "-left", "right_page", "p" + id + "-right", "nodes", new ArrayList(nodes ?? new Hashtable[0]), "actions", L());
		var book = HudBook(false);
		book["type"] = "3d";
		book["locales"] = L("default", "ru");
		// The front cover picture for each locale.
		book["settings"] = T("cover-front", T("default", "cover", "ru", "cover-ru"));
		// Keeps only the HUD, the first scene.
		ScenesOf(book).RemoveRange(1, ScenesOf(book).Count - 1);
		// Page 10 carries a NEXT button on its right page, which the tap at 602 443 below reaches.
		ScenesOf(book).AddRange(L(page(10, "read_page", new[] { T("id", 12, "name", "page-button", "position", new float[] { 600, 300, 0 },
			"scale", new float[] { 200, 200, 1 }, "components", T("button", T("ui_type", "NEXT"))) }), page(20, "read_page", null), page(30, "scene3d", null)));
		var pictures = new[] { "cover", "cover-ru", "p10-left", "p10-right", "p20-left", "p20-right", "p30-left", "p30-right" };
		((ArrayList)book["files"]).AddRange(pictures.Select(p => p + ".png").ToArray());
		var folder = Write(book);
		// Every picture is a copy of cat.png under its own name, so the checks tell them apart by
		// texture name only.
		foreach (var picture in pictures) File.Copy(Path.Combine(folder, "cat.png"), Path.Combine(folder, picture + ".png"));
		return folder;
	}

	static FlipBook.Cover Cover { get { return Player.flipBook.cover; } }
	/// <summary>
	/// The names of the textures on the cover's page materials 1 and 2, the two pages shown.
	/// </summary>
	static string Pages { get { return Cover.pagesMaterialsInstance[1].mainTexture.name + " " + Cover.pagesMaterialsInstance[2].mainTexture.name; } }

	[Fact]
	public void ThreeDBookOpensAtItsFirstPageWithTheCoverOfItsLocale()
	{
		Open(Book3D(), null, "click Language-ru");
		// Cover progress is 0 while the shown pages are page 10's, and the front cover uses the ru
		// picture.
		Assert.Equal(0, Cover.progress);
		Assert.Equal("p10-left p10-right", Pages);
		Assert.Equal("cover-ru", Cover.coverMaterialsInstance[0].mainTexture.name);
	}

	[Fact]
	public void ThreeDBookNextAndPreviousTurnAPage()
	{
		Open(Book3D());
		// Half a second in, the page turn is under way; two seconds later it is complete.
		Run(Tap(15, -10), "wait 0.5");
		Assert.InRange(Cover.pagesProgress, 0.02f, 0.98f);
		Run("wait 2");
		Assert.Equal(1, Cover.pagesProgress);
		Assert.Equal("p20-left p20-right", Pages);
		Run(Tap(-15, -10), "wait 3");
		Assert.Equal("p10-left p10-right", Pages);
	}

	[Fact]
	public void ThreeDBookDragAcrossTheRightPageTurnsItAndAShortDragFallsBack()
	{
		Open(Book3D());
		// A 50-pixel drag on the right page falls back without turning; a 550-pixel drag turns to
		// page 20.
		Run("drag 850 443 800 443 0.3", "wait 2");
		Assert.Equal("p10 (ReadPage)", Current);
		Assert.Equal(0, Cover.pagesProgress);
		Run("drag 850 443 300 443 0.5", "wait 2");
		Assert.Equal("p20 (ReadPage)", Current);
		Assert.Equal("p20-left p20-right", Pages);
	}

	[Fact]
	public void ThreeDBookCameraLooksFromTheFrontAtA3DPageAndFromTheTopAtReadPages()
	{
		Open(Book3D());
		Assert.Equal(FlipBook.CameraView.Top, Player.flipBook.cameraControl.cameraView);
		Run(Tap(15, -10), "wait 3", Tap(15, -10), "wait 3");
		Assert.Equal(FlipBook.CameraView.Front, Player.flipBook.cameraControl.cameraView);
		// The front view moves the camera wrapper off the height used by the top view, and that
		// height returns on going back to a read page.
		Assert.NotEqual(71.7f, Player.flipBook.cameraControl.cameraWrapper.position.y, 1);
		Run(Tap(-15, -10), "wait 3");
		Assert.Equal(FlipBook.CameraView.Top, Player.flipBook.cameraControl.cameraView);
		Assert.Equal(71.7f, Player.flipBook.cameraControl.cameraWrapper.position.y, 1);
	}

	[Fact]
	public void ThreeDBookTapOnAPageButtonReachesItsButtonComponent()
	{
		Open(Book3D());
		// The screen point of page-button on the right page; its NEXT leads to p20.
		Run("tap 602 443", "wait 3");
		Assert.Equal("p20 (ReadPage)", Current);
	}
}
