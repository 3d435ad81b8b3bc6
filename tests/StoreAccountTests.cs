/*
 * Drives the store app through host lines and checks its views, texts and saved preferences for
 * each account flow. Some tests seed the Accounts file before Launch so an account already exists,
 * and ReadABook or Read opens a book so the prompts that follow a read come up. Error texts are
 * compared with Term of their keys, and the links the app opens are caught through Opened.
 */
using System.IO;
using BookStore;
using UnityEngine;
using Xunit;

// Sign-up and sign-in, forgot password, device registration, the login prompt, the bonuses and the daily gift,
// the parental gate and rating, through the store start and the server stand-in, with StoreHarness' launch helper.
public class StoreAccountTests : StoreHarness
{
	// An account signed up earlier on another device.
	void Account()
	{
		// Seeds user 900 with no coins and the email and password the tests type; tests write it
		// before Launch.
		File.WriteAllText(Accounts, "{\"users\":{\"900\":{\"key\":\"k\",\"coins\":0,\"email\":\"kid@x.org\",\"password\":\"secret1\"}}}");
	}

	// Book 101 read (downloaded the first time, opened at once after), then back to the store.
	void ReadABook()
	{
		Run("click Book-101", "wait 3");
		// A first read shows DownloadButton after the 3 s wait; later reads open the book without
		// it.
		if (Shown("DownloadButton"))
			Run("click DownloadButton");
		// The open book shows its cat node; the 30 allows for the download.
		WaitFor("cat", 30);
		Run("wait 1", "click EXIT");
		WaitFor("Book-101");
	}

	[Fact]
	public void SignInShowsAWrongPasswordsTextThenTheRegisteredView()
	{
		Account();
		Launch();
		OpenSettings();
		Run("click RegistrationShowLogin", "wait 1", "type LoginEmail kid@x.org", "type LoginPassword secret2", "click LoginLogin", "wait 1");
		Assert.Equal(Term("error_wrong_password"), Text("LoginErrorText"));
		// Retyping the seeded password signs in as user 900.
		Run("type LoginPassword secret1", "click LoginLogin", "wait 2");
		Assert.Equal("kid@x.org", Text("RegisteredEmail"));
		Assert.Equal("900", Text("RegisteredID"));
	}

	[Fact]
	public void SignUpKeepsTheEmailAndPasswordBoundsThenSignsIn()
	{
		Launch();
		OpenSettings();
		// This email is 36 characters, over the limit.
		Run("wait 1", "type RegistrationEmail " + new string('a', 30) + "@x.org", "type RegistrationPassword secret1", "click RegistrationRegistration", "wait 1");
		Assert.Equal(Term("error_new_email_should_be_at_most"), Text("RegistrationErrorText"));
		// A 5-character password is under the minimum.
		Run("type RegistrationEmail kid@x.org", "type RegistrationPassword 12345", "wait 1", "click RegistrationRegistration", "wait 1");
		Assert.Equal(Term("error_new_password_should_be_at_least"), Text("RegistrationErrorText"));
		Run("type RegistrationPassword secret1", "wait 1", "click RegistrationRegistration", "wait 3");
		WaitFor("RegisteredView");
		Assert.Equal("kid@x.org", Text("RegisteredEmail"));
		Assert.True(UserPreferences.instance.isSignedIn);
		// Signing up awards 50 coins.
		WaitFor("CoinsAward");
		Assert.Equal("50", Text("CoinsAwardText"));
	}

	[Fact]
	public void SignUpRefusesAnInvalidEmailALongPasswordAndATakenEmail()
	{
		Account();
		Launch();
		OpenSettings();
		// With no @ the email is invalid.
		Run("type RegistrationEmail kid.x.org", "type RegistrationPassword secret1", "wait 1", "click RegistrationRegistration", "wait 1");
		Assert.Equal(Term("error_notvalid_email"), Text("RegistrationErrorText"));
		// 33 characters is over the password maximum.
		Run("type RegistrationEmail kid@x.org", "type RegistrationPassword " + new string('p', 33), "wait 1", "click RegistrationRegistration", "wait 1");
		Assert.Equal(Term("error_new_password_should_be_at_most"), Text("RegistrationErrorText"));
		// The seeded account already holds this email.
		Run("type RegistrationPassword secret1", "wait 1", "click RegistrationRegistration", "wait 1");
		Assert.Equal(Term("error_email_exists"), Text("RegistrationErrorText"));
		Assert.False(UserPreferences.instance.isSignedIn);
	}

	[Fact]
	public void ForgotPasswordFirstRegistersADeviceWithNoUserThenSendsTheReset()
	{
		Account();
		Launch();
		// With UserID cleared, the reset first registers this device, which then holds id 1003.
		UserPreferences.instance.UserID = string.Empty;
		OpenSettings();
		Run("click RegistrationShowLogin", "wait 1", "click LoginShowLoginForgotPassword", "wait 1", "type ForgotPasswordEmail kid@x.org", "click ForgotPasswordForgotPassword");
		WaitFor("AlertMessage");
		Assert.Equal("1003", UserPreferences.instance.UserID);
		// The reset is recorded on the seeded account in the Accounts file.
		Assert.Contains("password_reset_at", File.ReadAllText(Accounts));
		Run("wait 1", "click AlertMessageOk", "wait 1");
		Assert.True(Shown("LoginView"));
	}

	[Fact]
	public void ForgotPasswordWithAnUnknownEmailShowsItsText()
	{
		Launch();
		OpenSettings();
		Run("click RegistrationShowLogin", "wait 1", "click LoginShowLoginForgotPassword", "wait 1", "type ForgotPasswordEmail nobody@x.org", "click ForgotPasswordForgotPassword", "wait 1");
		Assert.Equal(Term("error_user_not_found"), Text("ForgotPasswordErrorText"));
	}

	[Fact]
	public void TheLoginPromptFollowsAReadOnceADayThenTheRateDialogWritesToUs()
	{
		Launch();
		ReadABook();
		// The first read brings the login prompt; its OK leads through the parent gate to
		// registration.
		WaitFor("AlertLogin");
		Run("wait 1", "click AlertLoginOk");
		PassGate("StoreParentGate");
		Assert.True(Shown("RegistrationView"));
		Run("click SettingsBack", "wait 1");
		ReadABook();
		// The second read brings the rate dialog instead, the login prompt coming once a day.
		WaitFor("RateLikeView");
		Assert.False(Shown("AlertLogin"));
		Run("wait 1", "click RateDislike", "wait 1");
		Assert.StartsWith("mailto:info@alsanix.com?subject=", Opened(() => Run("click RateContactUs")));
	}

	[Fact]
	public void TheReadersRateAsksTheGateAndTheRateDialogGivesTheRateBonus()
	{
		Launch();
		UserPreferences.instance.AlertLoginShowCount = 3;
		Read("101");
		bool answered = false;
		// Rate's callback runs even when the gate is failed, and the book stays unrated.
		ScenesManager.instance.playerStoreBinding.Rate(() => answered = true);
		PassGate("ParentGate", right: false);
		Assert.True(answered && !ScenesManager.instance.playerStoreBinding.IsRated);
		Run("click EXIT");
		WaitFor("RateLikeView");
		Run("wait 1", "click RateLike", "wait 1");
		// Liking leads to the store's rating link.
		Assert.Equal("https://store.example/s/ge3dg", Opened(() => Run("click RateApp")));
		Run("pause", "wait 1", "resume"); // back from the store's page, the reward window shows
		WaitFor("CoinsAward");
		// Rating gives 30 coins and sets RateUs.
		Assert.Equal("30", Text("CoinsAwardText"));
		Assert.True(Preferences.instance.RateUs);
	}

	[Fact]
	public void TheParentGateLetsOnlyTheRightAnswerThrough()
	{
		Launch();
		Run("click SettingsButton");
		// A wrong answer keeps the settings closed; the right one opens them.
		PassGate("StoreParentGate", right: false);
		Assert.False(Shown("Settings"));
		Run("click SettingsButton");
		PassGate("StoreParentGate");
		Assert.True(Shown("Settings"));
	}

	[Fact]
	public void TheDailyGiftGivesCoinsOnceADay()
	{
		Launch();
		Run("click Gift(Clone)");
		// No bonus refresh is sent beside the use: answered after it, it would find the bonus taken and the gift gone.
		Assert.False(ScenesManager.instance.data.bonusManager.inUpdate);
		Run("wait 1");
		// The gift gives 20 coins, and 3 s later the balance reads 120.
		Assert.Equal("20", Text("GiftCoinsText"));
		Run("wait 3");
		Assert.Equal("120", Text("Coins"));
		// A later launch that is not a first run no longer offers the gift.
		Launch(firstRun: false);
		WaitFor("Book-101");
		Run("wait 2");
		Assert.False(Shown("Gift(Clone)"));
	}
}
