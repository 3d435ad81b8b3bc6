/*
 * Drives the store app end to end through StoreHarness's launches, clicks and waits, then checks
 * the files under the test's persistent folder, the badges and the reader's current page. The
 * tests cover reading a downloaded book and going back to the store, reopening at the saved page,
 * and queued and paused downloads with both the app's own downloader and the native one. They also
 * cover deleting books from settings and updating to a new catalogue version, including one whose
 * package is missing.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BookStore;
using UnityEngine;
using Xunit;

// The reading jobs from the store start: downloads, their queue, pause and resume, delete, update,
// the reader and its HUD, the book's state.
public class StoreReadingTests : StoreHarness
{
	/// <summary>
	/// Name of the player's current scene, or null when none is open.
	/// </summary>
	static string Page { get { return BookPlayer.Player.instance.GetCurrentScene()?.name; } }

	/// <summary>
	/// Where a book is unpacked: its key with the "-ru" suffix, under the persistent files folder
	/// of the test's directory.
	/// </summary>
	string Files(string key) { return Path.Combine(dir, "persistent", "files", key + "-ru"); }

	[Fact]
	public void AFreeBookDownloadsOpensTurnsItsPagesAndTheHudTakesItBack()
	{
		Launch();
		Read("101");
		// The download has left the book's data file in its folder by the time the first page
		// shows.
		Assert.True(File.Exists(Path.Combine(Files("101"), "out.data")));
		Assert.Equal("p1 (Scene2D)", Page);
		Run("click NEXT", "wait 3");
		Assert.Equal("p2 (Scene2D)", Page);
		Run("click EXIT");
		WaitFor("Book-101");
		// Once it has been read, the book no longer carries the download badge.
		Assert.False(Badge("101", "DownloadBadge"));
	}

	[Fact]
	public void ABookOpensAgainAtThePageItWasLeftOnAndCountsItsPages()
	{
		Launch();
		Read("101");
		Run("click NEXT", "wait 3", "click EXIT");
		WaitFor("Book-101");
		Run("wait 2", "click Book-101");
		WaitFor("p2 (Scene2D)");
		// Pages 0 and 1 were both seen, and opening the book a second time raised its read count
		// to 2.
		Assert.Equal(new List<int> { 0, 1 }, Book("101").BookPrefs.Get<List<int>>("book-savedPages-101"));
		Assert.Equal(2, Book("101").ReadsCount);
	}

	[Fact]
	public void TwoBooksQueueAndAPausedDownloadResumes()
	{
		Pad("101", 48);
		Launch();
		// The download in the app's own code, as with the settings' native download off (the native one has its test below).
		Preferences.instance.AndroidNativeDownload = false;
		Run("click Book-104", "wait 3", "click BookCardClose", "wait 1");
		Run("click Book-101", "wait 3", "click DownloadButton", "wait 0.1", "click PauseButton", "wait 0.1");
		Assert.True(Shown("ContinueButton") && !Shown("DownloadProgress"));
		Run("click ContinueButton", "click BookCardClose", "wait 0.5", "click Book-104", "wait 0.5", "click DownloadButton", "wait 0.1");
		// Both books wait in the queue, yet 104 is not the one downloading while 101 goes on.
		Assert.Equal(2, BooksDownloadManager.instance.BooksCountInQueue);
		Assert.True(Shown("PauseButton") && !BooksDownloadManager.instance.IsDownloadingBook(Book("104")));
		WaitFor("cat", 30);
		Assert.True(Directory.Exists(Files("101")) && Directory.Exists(Files("104")));
	}

	[Fact]
	public void DeleteModeRemovesADownloadedBook()
	{
		Launch();
		Read("101");
		Run("click EXIT");
		WaitFor("Book-101");
		Run("wait 2");
		OpenSettings();
		Run("click DeleteBooks", "wait 1.5", "click CheckBox", "click DeleteSelected", "wait 1.5");
		Assert.False(Directory.Exists(Files("101")));
		Assert.True(Badge("101", "DownloadBadge"));
	}

	[Fact]
	public void ABookWhoseVersionChangedOffersItsUpdate()
	{
		Launch();
		Read("101");
		Catalogue(books => books.Cast<Hashtable>().First(b => (string)b["key"] == "101")["version"] = 2, "2");
		Launch(firstRun: false);
		WaitFor("Book-101");
		// After the version bump, the installed book shows the update badge instead of the
		// download badge.
		Assert.True(Badge("101", "Update") && !Badge("101", "DownloadBadge"));
		Run("wait 2", "click Book-101", "wait 3");
		Assert.True(Shown("DownloadButton") && !Shown("ReadButton"));
		Run("click DownloadButton");
		WaitFor("cat", 30);
		// The download replaced the first version with version 2.
		Assert.Equal(2, Book("101").DownloadedVersion);
		// Version 3's size can't be had, so it has no room: the installed version 2 stays, its folder and its number.
		Catalogue(books => books.Cast<Hashtable>().First(b => (string)b["key"] == "101")["version"] = 3, "3");
		File.Delete(Path.Combine(Store, "books", "101-android-ru-lowres.zip"));
		Launch(firstRun: false);
		WaitFor("Book-101");
		Run("wait 2", "click Book-101", "wait 3", "click DownloadButton", "wait 1");
		Assert.True(Shown("AlertInfo") && Directory.Exists(Files("101")) && Book("101").DownloadedVersion == 2);
	}

	[Fact]
	public void WithTheNativeDownloadABookDownloadsPausesResumesAndOpens()
	{
		Pad("101", 16);
		Launch();
		string zip = Files("101") + ".zip";
		Run("click Book-101", "wait 3", "click DownloadButton", "wait 0.3", "click PauseButton", "wait 0.1");
		// Bytes on disk at the pause. More than 1 MiB (1 << 20) must have been written, and no
		// download may still be running.
		long part = new FileInfo(zip).Length;
		Assert.True(Shown("ContinueButton") && part > 1 << 20 && AssetsManager.instance.DownloadsInProgress == 0);
		// Resumed, the zip grows from the bytes on disk.
		Run("click ContinueButton");
		// Steps the engine up to 100 times at 0.1 s, ten seconds in all, until the zip grows.
		for (int i = 0; i < 100 && new FileInfo(zip).Length == part; i++)
			EngineLoop.Run(0.1f);
		Assert.True(new FileInfo(zip).Length > part);
		WaitFor("cat", 30);
		// Once the book has opened, the downloaded zip is gone.
		Assert.False(File.Exists(zip));
	}
}
