using System;
using System.Globalization;
using UnityEngine;

namespace BookStore.EVMETOR
{
	// Small helpers of the store: connectivity, colours from hex and Unix times (UserPreferences's).
	public static class Misc
	{
		public static bool InternetAvailable()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		// "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
		public static Color HexToColor(string hex)
		{
			hex = hex.TrimStart('#');
			byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
			return new Color32(byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber), byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber), byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber), a);
		}

		public static int UnixTimeNow()
		{
			return UserPreferences.instance.UnixTimeNow();
		}

		public static int UnixTime(DateTime date)
		{
			return UserPreferences.instance.UnixTime(date);
		}

		public static DateTime ConvertFromUnixTimestamp(int timestamp)
		{
			return UserPreferences.instance.UnixDateTime(timestamp);
		}
	}
}
