using System.Reflection;

// A test's launch of the program: a new process starts with fresh statics, so the game's statics that outlive the engine's reset, and the network a test may have cut, start over too.
static class Fresh
{
	public static void Launch(string dataRoot, UnityEngine.RuntimePlatform? platform = null)
	{
		Tween.StopAll();
		BookStore.BasePopupM4.windowIsActive = BookStore.EVMETOR.WindowBase.windowIsActive = false;
		typeof(Prefs).GetField("defaultData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		UnityEngine.Application.internetReachability = UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork;
		Start.Host.Prepare(new Start.Options { dataRoot = dataRoot, platform = platform });
	}
}
