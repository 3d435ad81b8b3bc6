using System.Collections.Generic;
using System.Linq;
using BookStore;
using UnityEngine;
using Xunit;

// The buying jobs from the store start: coins, the coin shop, buy all, restore, trials, temp-free books and the
// reader's purchase gate. The IAP stand-in declines every purchase.
public class StorePurchaseTests : StoreHarness
{
	// What the game logs while it runs.
	static List<string> Logged(System.Action run)
	{
		var log = new List<string>();
		Application.LogCallback add = (text, stack, type) => log.Add(text);
		Application.logMessageReceived += add;
		run();
		Application.logMessageReceived -= add;
		return log;
	}

	[Fact]
	public void ABookIsBoughtWithEnoughCoinsAndRefusedWithTooFew()
	{
		Launch();
		Launch(firstRun: false);
		WaitFor("Book-102");
		Run("wait 2", "click Book-106", "wait 2", "click BuyButton", "wait 1");
		Assert.True(Shown("CoinShop"));
		Run("click CoinShopClose", "wait 1", "click Book-102", "wait 2", "click BuyButton");
		WaitFor("cat", 30);
		Assert.True(Book("102").IsPurchased && !Book("106").IsPurchased);
		Assert.Equal(50, UserPreferences.instance.Coins);
	}

	[Fact]
	public void TheCoinBalanceComesFromTheServer()
	{
		Launch();
		Assert.Equal("100", Text("Coins")); // the install bonus', at once
		Json(Accounts, accounts => accounts["users"][UserPreferences.instance.UserID]["coins"] = 777);
		Launch(firstRun: false);
		WaitFor("Book-101");
		Run("wait 2");
		Assert.Equal("777", Text("Coins"));
	}

	[Fact]
	public void TheCoinShopAsksTheParentGateAndTheStoreDeclines()
	{
		Launch();
		Run("click CoinsButton", "wait 1");
		// The stand-in's 99 roubles, with 18 % VAT outside the test group "a".
		Assert.Equal("116.82 p.", Text("Coins-100-Price"));
		Run("click Coins-100");
		Assert.Contains("inapp: FAILED", Logged(() => PassGate("StoreParentGate")));
		Assert.False(UserPreferences.instance.IsBuyingUser);
	}

	[Fact]
	public void InTheTestGroupAPricesShowAsTheStoreGivesThem()
	{
		Server(rules => rules["test_ab"] = "a");
		Launch();
		Run("click CoinsButton", "wait 1");
		Assert.StartsWith("99", Text("Coins-100-Price"));
		Assert.DoesNotContain("p.", Text("Coins-100-Price"));
	}

	[Fact]
	public void BuyAllShowsAfterAReadWithMoreThanThreeBooksLockedAndTheStoreDeclines()
	{
		Server(rules => rules["temp_free"]["105"] = 1000);
		Launch();
		Assert.True(Badge("105", "Lock") && !Shown("BuyAllButton"));
		ScenesManager.instance.ReadsBookCount = 1;
		Launch(firstRun: false);
		WaitFor("BuyAllButton");
		Run("wait 2", "click BuyAllButton");
		Assert.Contains("inapp: FAILED", Logged(() => PassGate("StoreParentGate")));
		Assert.True(Badge("102", "Lock") && Shown("BuyAllButton") && !UserPreferences.instance.BuyAllUsed);
	}

	[Fact]
	public void OnTheIPhoneRestoringPurchasesFromSettingsGoesThroughTheAppStoreAndRestoresNothing()
	{
		platform = RuntimePlatform.IPhonePlayer;
		Launch();
		OpenSettings();
		// The store's restore answers, then the app's receipt goes to the server.
		Assert.Contains("UserID" + UserPreferences.instance.UserID, Logged(() => Run("click Restore")));
		Assert.True(Shown("Processing"));
		Run("wait 1");
		Assert.False(Shown("Processing") || Book("103").IsPurchased);
	}

	[Fact]
	public void TheTrialOpensAndBuyingItsFullVersionInTheReaderIsDeclined()
	{
		Launch();
		Read("104");
		Run("click NEXT", "wait 2");
		Assert.Equal("Купить за 99 ₽", Text("Coins").Replace('\u00a0', ' '));
		Assert.Contains("inapp: FAILED", Logged(() => Run("click Buy", "wait 2")));
		Assert.False(Book("103").IsPurchased || Shown("Purchase"));
		Assert.Equal("p1 (Scene2D)", BookPlayer.Player.instance.GetCurrentScene().name);
	}

	[Fact]
	public void APaidPageOfAnUnpurchasedBookShowsThePurchasePopupAndTheInAppActionsAnswerNoAndFail()
	{
		Launch();
		Read("104");
		// Its first page asks IsPurchased, then on No Purchase, then on Fail Restore, whose Fail shows "answered".
		Assert.True(Reader.Get<BookPlayer.Node>(19).Visible);
		Run("tap 512 384", "wait 2");
		Assert.True(Shown("Purchase"));
		Assert.Equal("p1 (Scene2D)", BookPlayer.Player.instance.GetCurrentScene().name);
	}

	[Fact]
	public void TheInAppActionsAskTheStoreWhoseIapDeclinesThePurchase()
	{
		platform = RuntimePlatform.IPhonePlayer; // where Billing asks the store for a restore too (on Android it answers false itself)
		Launch();
		Assert.Contains("===>product.definition.id : com.alsanix.book.103", Logged(() => Read("104")));
		// The purchase was declined (its processing ended), then the restore answered true: the node its Fail shows stays hidden.
		Assert.False(Shown("Processing") || Reader.Get<BookPlayer.Node>(19).Visible);
		ScenesManager.instance.data.SetIsPurchased("com.alsanix.book.103", true);
		Assert.True(ScenesManager.instance.playerStoreBinding.IsPurchased("com.alsanix.book.103"));
	}

	[Fact]
	public void BuyingAFullVersionTheStoreDoesNotKnowFailsAndThePopupCloses()
	{
		Catalogue(books => books.Cast<System.Collections.Hashtable>().First(b => (string)b["key"] == "103")["inapp"] = "com.alsanix.book.999", null);
		Launch();
		Read("104");
		Run("click NEXT", "wait 2");
		Assert.Contains("inapp: FAILED", Logged(() => Run("click Buy", "wait 2")));
		Assert.False(Shown("Purchase") || BookPlayer.Player.instance.loading);
	}

	// A sign-up from settings: temp-free books are free only to a signed-in user.
	void SignUp()
	{
		OpenSettings();
		Run("type RegistrationEmail kid@x.org", "type RegistrationPassword secret1", "click RegistrationRegistration", "wait 3", "click SettingsBack", "wait 1");
	}

	[Fact]
	public void ATempFreeBookOpensWhileItsExpiryIsAheadAndLocksOnceItHasPassed()
	{
		Launch();
		SignUp();
		Read("105");
		Server(rules => rules["temp_free"]["105"] = 1000);
		Launch(firstRun: false);
		WaitFor("Book-105");
		Run("wait 2", "click Book-105", "wait 3");
		Assert.True(Badge("105", "Lock") && Shown("BuyButton") && !Shown("ReadButton"));
	}

	[Fact]
	public void ATempFreeBookWhoseFreeTimeEndsMidSessionIsRefusedWithTheServersReason()
	{
		Launch();
		SignUp();
		Server(rules => rules["temp_free"]["105"] = 1000);
		Run("click Book-105", "wait 3", "click DownloadButton", "wait 3");
		Assert.Equal("Эта книга не куплена.", Text("ConnectionErrorTitle"));
	}
}
