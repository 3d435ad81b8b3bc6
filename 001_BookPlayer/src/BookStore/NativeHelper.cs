/*
 * Wraps Android calls made through Unity's Java bridge. One checks whether a package has a launch
 * intent, optionally launching it. The other asks a native plugin class whether notifications are
 * enabled for the current activity.
 */
using System;
using UnityEngine;

namespace BookStore
{
	public class NativeHelper
	{
		public NativeHelper ()
		{
		}

		/// <summary>
		/// The argument is passed on as a package name, without launching.
		/// </summary>
		public static bool CheckCustomURL(string customUrl)
		{
			return CheckAppInstalledAndroid(customUrl);
		}
		
		/// <summary>
		/// Returns true only when the package manager yields a launch intent. A thrown exception is
		/// logged and leaves the intent null, so the result is false. With launch set, the intent
		/// is also started.
		/// </summary>
		static bool CheckAppInstalledAndroid(string bundleID,bool launch = false)
		{
			AndroidJavaClass uc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject ca = uc.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject pm = ca.Call<AndroidJavaObject>("getPackageManager");
			
			NDebug.Log (" ********LaunchOtherApp ");
			AndroidJavaObject  LaunchIntent = null;
			try
			{
				LaunchIntent = pm.Call<AndroidJavaObject>("getLaunchIntentForPackage",bundleID);
				if(launch)
				{
					ca.Call("startActivity",LaunchIntent);
				}
			}
			catch (Exception e)
			{
				NDebug.Log("exception"+e.Message);
			}
			if(LaunchIntent == null )
			{
				return false;
			}
			
			return true;
		}

		public static bool CheckNotificationSettings()
		{
			return CheckNotificationSettingsAndroid ();
		}
		
		static bool CheckNotificationSettingsAndroid ()
		{
			// The using blocks dispose the Java references once the static query returns.
			using(AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) 
			using(AndroidJavaObject mainActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity")) 
			using(AndroidJavaClass notifInfo = new AndroidJavaClass("com.alsanix.libnotif.NotifInfo")) {
				bool isEnabled = notifInfo.CallStatic<bool>(
					"isNotificationEnabled" 
					, mainActivity
					);          
				Debug.Log("======isNotificationEnabled"+isEnabled);
				return isEnabled;
			}
		}
	}
}
