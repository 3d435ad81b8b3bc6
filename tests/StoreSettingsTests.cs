using System.Globalization;
using System.IO;
using BookStore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Settings and the side menu, language, ad banners, privacy, analytics and an old install's
// data, through the store start and the server stand-in, with StoreHarness' launch helper.
public class StoreSettingsTests : StoreHarness
{
	[Fact]
	public void TheSideMenuShowsTheAvatarAndItsTabsTheSettingsOnlyPastTheGate()
	{
		Launch();
		Assert.NotNull(Find("Avatar").GetComponent<RawImage>().texture);
		Run("click LikedTab", "wait 1");
		Assert.True(Shown("LikedBooks") && !Shown("BooksScroll"));
		Run("click SideSettings");
		// A wrong answer (the product plus one) leaves the gate shut, so Settings stays hidden
		// until the gate is reopened and answered right.
		PassGate("StoreParentGate", right: false);
		Assert.False(Shown("Settings"));
		Run("click SideSettings");
		PassGate("StoreParentGate");
		Assert.True(Shown("Settings") && !Shown("LikedBooks"));
	}

	[Fact]
	public void TheSettingsOpenPrivacyAndMailAndKeepTheirToggles()
	{
		Launch();
		OpenSettings();
		Assert.Equal("Player version: 150", Text("Version"));
		// Opened returns the last URL the app opened during the action, or null if it opened none.
		Assert.Equal("http://www.publisher.example/privacy/", Opened(() => Run("click PrivacyLink")));
		Assert.StartsWith("mailto:info@alsanix.com?subject=", Opened(() => Run("click ContactUs")));
		bool native = Preferences.instance.AndroidNativeDownload;
		Run("click NativeDownload");
		// The click flips the stored flag; the true default applies only if the key was never
		// written.
		Assert.Equal(!native, Preferences.instance.prefs.Get<bool>("android_native_download", true));
	}

	[Fact]
	public void TheLanguagePopupHighlightsTheLanguageThatStaysRussian()
	{
		Launch();
		Run("click LanguageButton", "wait 1", "click Language-en", "wait 1");
		// Picking English is expected to leave the language Russian both in memory and in the
		// stored prefs.
		Assert.Equal("ru", UserPreferences.instance.Language);
		Assert.Equal("ru", Prefs.Get<string>("language", null));
		Assert.Equal(Color.blue, Find("Language-ru").GetComponent<Image>().color);
		Assert.Equal(Color.gray, Find("Language-en").GetComponent<Image>().color);
	}

	[Fact]
	public void TheBannersOnTheShelfAndInTheCoinShopOpenTheirUrlPastTheGate()
	{
		Launch();
		Assert.Equal("Another tale app", Text("BookBannerDescription"));
		Run("click BookBannerButton");
		Assert.Null(Opened(() => PassGate("StoreParentGate", right: false)));
		Run("click BookBannerButton");
		Assert.Equal("https://example.org/tales", Opened(() => PassGate("StoreParentGate")));
		Run("click CoinsButton", "wait 1");
		Assert.NotNull(Find("ShopBannerImage").GetComponent<RawImage>().texture);
		Run("click ShopBannerButton");
		Assert.Equal("https://example.org/tales", Opened(() => PassGate("StoreParentGate")));
	}

	[Fact]
	public void ThePrivacyLinksOpenOnlineAndTheirViewsInTheLanguageOffline()
	{
		// Without the first-run flow the consent screen stays up, so its title, font and links can
		// be checked.
		Launch(firstRun: false);
		Run("wait 1");
		Assert.Equal(Term("user_permission_title"), Text("PrivacyTitle"));
		Assert.Equal("Font-ru", Find("PrivacyTitle").GetComponent<Text>().font.name);
		Assert.Equal("http://publisher.example/terms.html", Opened(() => Run("click TermsLink")));
		// With no network the privacy link is expected to show the local Russian view rather than
		// open a page.
		Application.internetReachability = NetworkReachability.NotReachable;
		Run("click PrivacyLink");
		Assert.True(Shown("PrivacyView-ru") && !Shown("PrivacyView-en"));
	}

	[Fact]
	public void EventsAndLogLinesReachTheServer()
	{
		// The device once had 0.9.9, below the app's 1.0: the user is not new.
		Server(s => s["versions"][0]["version"] = "0.9.9");
		// The first launch goes through consent and the install bonus; the second is the return
		// visit that should log the second start.
		Launch();
		Launch(firstRun: false);
		WaitFor("Book-101");
		string events = File.ReadAllText(Path.Combine(Store, "events.jsonl"));
		Assert.Contains("\"app/first_start\"", events);
		Assert.Contains("\"app/second_start\"", events);
		Assert.True(events.Contains("user_notNew") && !events.Contains("user_isNew"));
		Assert.Contains("StartBookStore", File.ReadAllText(Path.Combine(Store, "logs.jsonl")));
	}

	[Fact]
	public void AnOldInstallsCoinsAndBooksCarryOver()
	{
		// Before the store is built, the old install's prefs and its encrypted books file are
		// written into the device folder, as an earlier app would have left them.
		Fresh.Launch(dir);
		PlayerPrefs.SetInt("userIntId", 77);
		PlayerPrefs.SetInt("userCoins", 40);
		PlayerPrefs.SetString("userBooks", "com.dorvitia.bookstore.threebears");
		PlayerPrefs.SetString("CryptoKey", "test-key-0000028");
		var crypto = new GALNOTIA.Cryptography();
		crypto.SetKey("test-key-0000028");
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "books.xml"), crypto.EncryptStringData(
			"<books><ru_andr_m4><book><productId>com.dorvitia.bookstorenew.three_bears</productId><usdCost>1.99</usdCost><isFree>False</isFree></book></ru_andr_m4></books>"));
		// A key whose IDEA rounds meet the 0 (65536) factor, and a price, read under a comma-decimal culture.
		var culture = CultureInfo.CurrentCulture;
		// ru-RU uses a comma as its decimal separator, unlike the 1.99 price in the books file;
		// the finally restores the previous culture even if the launch fails.
		CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
		try
		{
			Launch(firstRun: false);
			Run("wait 1", "click PrivacyPolicyOk");
			WaitFor("BooksAward");
		}
		finally { CultureInfo.CurrentCulture = culture; }
		string accounts = File.ReadAllText(Accounts);
		Assert.Contains("\"coins\":40", accounts);
		// The old product id is expected to arrive in the account as the purchased book key 375,
		// alongside the 40 coins.
		Assert.Contains("\"purchased\":[\"375\"]", accounts);
	}
}
