using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BookStore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The store's jobs through "store --serve <copy of data/store>" as the start builds it,
// against the server stand-in hosted in-process.
public abstract class StoreHarness : IDisposable
{
	/// <summary>
	/// A fresh GUID per harness instance; xUnit builds one instance per test, so each test gets its
	/// own folder.
	/// </summary>
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "store-tests-" + Guid.NewGuid().ToString("N"));
	protected string Served { get { return Path.Combine(dir, "server"); } }
	protected string Store { get { return Path.Combine(Served, "store"); } }
	protected string Accounts { get { return Path.Combine(Store, "accounts.json"); } }
	protected readonly StringWriter output = new StringWriter();
	protected Start.Host host;
	// The store runs as the start runs it: on Android unless a test says otherwise.
	protected RuntimePlatform platform = RuntimePlatform.Android;

	/// <summary>
	/// Copying at construction means Catalogue and Server edits change only this test's copy, never
	/// the build output.
	/// </summary>
	protected StoreHarness()
	{
		Copy(Path.Combine(AppContext.BaseDirectory, "data", "store"), Served);
	}

	public void Dispose()
	{
		// The server is static and shared with the start, so it is cleared before the next test
		// launches.
		Start.StoreProgram.Server?.Dispose();
		Start.StoreProgram.Server = null;
		// A file still held open stops the delete; the temp folder is then left behind rather than
		// failing the test.
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}

	static void Copy(string from, string to)
	{
		foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			// The relative path keeps the source's subfolders under the target.
			string target = Path.Combine(to, Path.GetRelativePath(from, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target, true);
		}
	}

	// MB more of a book: its download takes a frame more for each, a chunk a frame.
	protected void Pad(string key, int mb)
	{
		// Adds an uncompressed entry of mb << 20 zero bytes, so the zip grows by the full amount,
		// e.g. 3 MB adds 3,145,728 bytes.
		using (var zip = ZipFile.Open(Path.Combine(Store, "books", key + "-android-ru-lowres.zip"), ZipArchiveMode.Update))
		using (var pad = zip.CreateEntry("pad", CompressionLevel.NoCompression).Open())
			pad.Write(new byte[mb << 20]);
	}

	// A launch of the app on the same device (data folder); the first accepts the privacy consent
	// and dismisses the install bonus' window.
	protected void Launch(string url = null, bool firstRun = true)
	{
		Fresh.Launch(dir, platform);
		// A null url serves the local copy; any other url points the store at that address, e.g.
		// one where nothing listens.
		Start.StoreProgram.Build(url == null ? new[] { "--serve", Served } : new[] { "--url", url });
		host = new Start.Host(output);
		// Returning here leaves the privacy consent screen up for the test to handle.
		if (!firstRun)
			return;
		Run("wait 1", "click PrivacyPolicyOk");
		WaitFor("CoinsAwardFirst");
		Run("wait 1", "click CoinsAwardFirstOk", "wait 1");
	}

	protected void Run(params string[] lines)
	{
		foreach (var line in lines)
			host.Execute(line);
	}

	protected void WaitFor(string name, float seconds = 20)
	{
		// Unpacking and loading run on threads in real time: the frames leave them time to.
		for (float t = 0; t < seconds && !Shown(name); t += 0.1f)
		{
			EngineLoop.Run(0.1f);
			System.Threading.Thread.Sleep(5);
		}
		Assert.True(Shown(name), name + " is not shown");
	}

	protected static bool Shown(string name)
	{
		// activeInHierarchy counts an object under an inactive parent as hidden.
		return EngineLoop.AllGameObjects().Any(g => g.name == name && g.activeInHierarchy);
	}

	protected static GameObject Find(string name)
	{
		return Start.Host.Find(name);
	}

	protected static string Text(string name)
	{
		return Find(name).GetComponent<Text>().text;
	}

	protected static bool Badge(string book, string badge)
	{
		// Including inactive children lets First find a hidden badge and report false; a missing
		// badge throws.
		return Find("Book-" + book).GetComponentsInChildren<Transform>(true).First(t => t.name == badge).gameObject.activeInHierarchy;
	}

	// Changes the catalogue's Russian books, with a new data.time if a stamp is given.
	protected void Catalogue(Action<ArrayList> change, string stamp)
	{
		// The casts expect the decoded data to hold locales, then ru, then a books list.
		var data = (Hashtable)BOR.Decode(File.ReadAllBytes(Path.Combine(Store, "data.bor")));
		change((ArrayList)((Hashtable)((Hashtable)data["locales"])["ru"])["books"]);
		File.WriteAllBytes(Path.Combine(Store, "data.bor"), BOR.Encode(data));
		// Without a stamp, data.time stays as it was, and the test that relies on this expects the
		// relaunched app not to pick up the change.
		if (stamp != null)
			File.WriteAllText(Path.Combine(Store, "data.time"), stamp);
	}

	protected void PassGate(string gate, bool right = true)
	{
		WaitFor(gate);
		var q = Text(gate + "Question").Split(' ');
		// The first and third words of the question are multiplied: 3 and 4 give 12, or 13 when
		// right is false.
		int answer = int.Parse(q[0]) * int.Parse(q[2]) + (right ? 0 : 1);
		Run("wait 1", "type " + gate + "Answer " + answer, "click " + gate + "Ok", "wait 1");
	}

	protected void Server(Action<System.Text.Json.Nodes.JsonObject> change)
	{
		Json(Path.Combine(Store, "server.json"), change);
	}

	// Changes a JSON file of the server's.
	protected static void Json(string file, Action<System.Text.Json.Nodes.JsonObject> change)
	{
		var json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file)).AsObject();
		change(json);
		File.WriteAllText(file, json.ToJsonString());
	}

	// Downloads the book from its card; the reader opens it at its first page.
	protected void Read(string book)
	{
		Run("click Book-" + book, "wait 3", "click DownloadButton");
		WaitFor("cat", 30);
		Run("wait 1");
	}

	protected void OpenSettings()
	{
		Run("click SettingsButton");
		PassGate("StoreParentGate");
	}

	// The URL the app opens while doing what.
	protected static string Opened(Action what)
	{
		string url = null;
		Action<string> seen = u => url = u;
		// The handler is attached only for the action, so later openings are not seen; when
		// several URLs open, the last one is returned.
		Application.urlOpened += seen;
		what();
		Application.urlOpened -= seen;
		return url;
	}

	protected static BookStore.Structure.Book Book(string key)
	{
		return ScenesManager.instance.data.CurrentLanguageData.booksCache[key];
	}

	protected static string Term(string term)
	{
		return I2.Loc.LocalizationManager.GetTermTranslation(term);
	}
}

public class StoreTests : StoreHarness
{
	[Fact]
	public void PrivacyConsentComesFirstAndOnlyOnce()
	{
		Launch(firstRun: false);
		Run("wait 3");
		Assert.True(Shown("PrivacyPolicy"));
		Assert.False(Shown("Book-101"));
		Run("click PrivacyPolicyOk");
		// The store's first tab is set at once: the shelf does not slide in, and input stays on.
		for (int i = 0; i < 300 && UnityEngine.Object.FindObjectOfType<Tabs>()?.CurrentTab != 0; i++)
			EngineLoop.Run(1 / 30f);
		Assert.True(UnityEngine.EventSystems.EventSystem.current != null && Find("BooksScroll").transform.localPosition.x == 0);
		WaitFor("Book-101");
		Launch(firstRun: false);
		Run("wait 1");
		Assert.False(Shown("PrivacyPolicy"));
		WaitFor("Book-101");
	}

	[Fact]
	public void WithNoServerTheNoInternetAlertRetries()
	{
		// A server started and disposed at once leaves a port with nothing listening, so the
		// launch cannot reach the store.
		var probe = new StoreServer.Server(Served);
		int port = probe.Port;
		probe.Dispose();
		Launch("http://127.0.0.1:" + port, firstRun: false);
		Run("wait 1", "click PrivacyPolicyOk");
		WaitFor("AlertInfo");
		Assert.Equal(Term("error_no_internet_connection_popup_text"), Text("AlertInfoText"));
		Assert.False(Shown("Book-101"));
		// A new server on the same port answers the retry triggered by the alert's OK.
		Start.StoreProgram.Server = new StoreServer.Server(Served, port);
		Run("wait 1", "click AlertInfoOk");
		WaitFor("Book-101");
	}

	[Fact]
	public void ANewDataTimeReloadsTheCatalogue()
	{
		Launch();
		Catalogue(books =>
		{
			var book = (Hashtable)((Hashtable)books[0]).Clone();
			book["key"] = "107";
			books.Add(book);
		}, null);
		UserPreferences.instance.Session = 3;
		Launch(firstRun: false);
		WaitFor("Book-101");
		Assert.False(Shown("Book-107"));
		// Rewriting the data unchanged with a new stamp is what makes the next launch load book
		// 107.
		Catalogue(books => { }, "2");
		Launch(firstRun: false);
		WaitFor("Book-107");
		Assert.True(Badge("107", "New") && !Badge("101", "New"));
	}

	[Fact]
	public void TheShelfShowsCoversAndBadges()
	{
		// A first category with no books does not keep the shelf from showing.
		var data = (Hashtable)BOR.Decode(File.ReadAllBytes(Path.Combine(Store, "data.bor")));
		((ArrayList)((Hashtable)((Hashtable)data["locales"])["ru"])["categories"]).Insert(0, new Hashtable { { "title", "Скоро" }, { "book_type", "all" } });
		File.WriteAllBytes(Path.Combine(Store, "data.bor"), BOR.Encode(data));
		Launch();
		Assert.True(Shown("Book-101"));
		Run("wait 2");
		Assert.NotNull(Find("Book-102").GetComponentInChildren<RawImage>().texture);
		Assert.True(Badge("102", "Lock") && Badge("103", "Lock") && Badge("106", "Lock"));
		Assert.False(Badge("101", "Lock") || Badge("104", "Lock") || Badge("105", "Lock"));
		Assert.True(Badge("101", "Present") && Badge("101", "DownloadBadge"));
	}

	[Fact]
	public void SearchHidesBooksWhoseTitleDoesNotMatch()
	{
		Launch();
		Run("type Search coin");
		Assert.True(Shown("Book-102"));
		Assert.False(Shown("Book-101") || Shown("Book-103"));
		// Typing an empty query brings book 101 back.
		Run("type Search ");
		Assert.True(Shown("Book-101"));
	}

	[Fact]
	public void ABookCardShowsItsScreensAndTheButtonItsStateCallsFor()
	{
		Launch();
		Run("click Book-102", "wait 2");
		Assert.True(Shown("BuyButton") && !Shown("DownloadButton") && !Shown("ReadButton"));
		Assert.Equal("50", Text("BookPrice"));
		Assert.NotNull(Find("Screen-1").GetComponent<RawImage>().texture);
		Run("click BookCardClose", "wait 1", "click Book-104", "wait 3");
		Assert.True(Shown("DownloadButton") && !Shown("BuyButton"));
	}

	[Fact]
	public void AMistakenCommandIsPrintedAndTheNextRuns()
	{
		Launch();
		// RunCommands reads one command per line; the failed click is printed to the host's output
		// and the remaining lines still run.
		host.RunCommands(new StringReader("click Nope\nclick SettingsButton\nwait 1\n"));
		Assert.Contains("click Nope: no active GameObject named Nope", output.ToString());
		Assert.True(Shown("StoreParentGate"));
	}

	[Fact]
	public void TheLoadingScreenPlaysAndStops()
	{
		Launch(firstRun: false);
		Run("wait 1");
		Assert.True(Shown("LoadingScreen") && Shown("1"));
		Run("click PrivacyPolicyOk");
		WaitFor("Book-101");
		Run("wait 2");
		Assert.False(Shown("LoadingScreen"));
	}
}
