/*
 * Drives the store app end to end through StoreHarness. Each test launches it, runs scripted input
 * such as key presses, clicks, taps and waits, then checks what is on screen, files on disk or the
 * server's account file. Launch(firstRun: false) opens the app again over what earlier launches
 * left, such as a shifted start time or a paused download.
 */
using System.IO;
using System.Linq;
using BookStore;
using BookStore.Notification;
using UnityEngine;
using Xunit;

// The store as on the phone, Android (the start's default) and the iPhone on request, on the
// device stand-in, through the store start and the server stand-in, with StoreHarness' launch helper.
public class StorePlatformTests : StoreHarness
{
	[Fact]
	public void BackClosesTheReaderThenTheSettingsThenAsksToQuit()
	{
		Launch();
		Read("101");
		// The first Escape closes the reader, and the test waits for the store's book tile before
		// it opens settings.
		Run("key Escape");
		WaitFor("Book-101");
		Run("wait 2");
		OpenSettings();
		// The second Escape only closes settings, with no quit question yet. A third Escape on the
		// bare store asks to quit.
		Run("key Escape", "wait 1");
		Assert.False(Shown("Settings") || Shown("AlertQuestion"));
		Run("key Escape", "wait 1");
		Assert.Equal(Term("are_you_sure_to_exit"), Text("AlertQuestionText"));
	}

	[Fact]
	public void RemindersComeFromNineAndARelaunchADayLaterSendsTheMetricAndTheNextVariant()
	{
		Launch();
		Assert.Equal(new[] { 25, 48, 72, 168 }, LocalNotification.Scheduled.Select(n => n.id));
		var now = UserPreferences.instance.UnixDateTime(UserPreferences.instance.UnixTimeNow());
		foreach (var n in LocalNotification.Scheduled)
		{
			// Each id is a delay in hours, and the schedule may add up to nine hours to it. For id
			// 25 the delay must lie between 90000 and 122400 seconds.
			Assert.InRange(n.delayMs / 1000 - n.id * 3600, 0, 9 * 3600);
			// The added time is what moves a reminder to 9 o'clock or later on its day.
			Assert.True(now.AddMilliseconds(n.delayMs).Hour >= 9);
		}
		// Moving the last start back 3 * 86400 = 259200 seconds makes the next launch look like a
		// return three days later.
		Find("NotificationManager").GetComponent<NotificationManager>().LastStartTime -= 3 * 86400;
		Launch(firstRun: false);
		Run("wait 3", "pause", "wait 1");
		Assert.Contains("notification_metric_data", File.ReadAllText(Path.Combine(Store, "events.jsonl")));
		// After the relaunch the 25-hour reminder is no longer scheduled. The other three are
		// still scheduled.
		Assert.Equal(new[] { 48, 72, 168 }, LocalNotification.Scheduled.Select(n => n.id));
	}

	[Fact]
	public void TheStorageToggleMovesTheBooksAndAPausedDownloadToTheSdCardAndBack()
	{
		Pad("104", 48);
		Launch();
		// With native download off, the partial 104-ru.zip is written under persistent/files,
		// where the test measures it.
		Preferences.instance.AndroidNativeDownload = false;
		Read("101");
		Run("click EXIT");
		WaitFor("Book-101");
		Run("wait 2", "click Book-104", "wait 3", "click DownloadButton", "wait 0.1", "click PauseButton");
		// Closed with the download paused (a move drops the downloads of this run), then opened again.
		Launch(firstRun: false);
		WaitFor("Book-101");
		Run("wait 2");
		OpenSettings();
		string internal_ = Path.Combine(dir, "persistent", "files"), sd = Path.Combine(AndroidDevice.SdCard, "files");
		// The paused archive's size, to check that the move carries the partial bytes across
		// unchanged.
		long partial = new FileInfo(Path.Combine(internal_, "104-ru.zip")).Length;
		// The first toggle moves the book folders and the partial archive to the SD card and
		// leaves nothing internal.
		Run("click ExternalStorage", "wait 3");
		Assert.True(Directory.Exists(Path.Combine(sd, "101-ru")) && !Directory.Exists(Path.Combine(internal_, "101-ru")));
		Assert.Equal(partial, new FileInfo(Path.Combine(sd, "104-ru.zip")).Length);
		// The second toggle brings both back to internal storage.
		Run("click ExternalStorage", "wait 3");
		Assert.True(Directory.Exists(Path.Combine(internal_, "101-ru")) && File.Exists(Path.Combine(internal_, "104-ru.zip")));
		Run("click SettingsBack", "wait 1", "click Book-104", "wait 3", "click DownloadButton", "wait 0.1");
		// Resuming after the round trip grows the archive past its paused size. "cat" then shows
		// once the book is ready.
		Assert.True(new FileInfo(Path.Combine(internal_, "104-ru.zip")).Length > partial);
		WaitFor("cat", 30);
	}

	[Fact]
	public void AnAdForAnAppThatIsNotInstalledShows()
	{
		string plist = Path.Combine(Served, "adv", "m4_ru", "AdConfig_android.plist");
		File.WriteAllText(plist, File.ReadAllText(plist).Replace("<string>adbook</string>", "<string>adbook</string><key>customURL</key><string>org.example.tales</string>"));
		Launch();
		Assert.Equal("Another tale app", Text("BookBannerDescription"));
	}

	[Fact]
	public void TheDeviceRegistersWithItsAndroidId()
	{
		Launch();
		Assert.Contains("\"device\":\"" + AndroidDevice.androidId + "\"", File.ReadAllText(Accounts));
	}
}
