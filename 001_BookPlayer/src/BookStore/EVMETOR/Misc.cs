using System;
using System.Globalization;
using UnityEngine;

namespace BookStore.EVMETOR
{
	// Small helpers of the store: connectivity, colours from hex and Unix times. Times count the
	// device's clock as if it were UTC, like UserPreferences.UnixTimeNow.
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
			return UnixTime(DateTime.Now);
		}

		public static int UnixTime(DateTime date)
		{
			return (int)(date - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		public static DateTime ConvertFromUnixTimestamp(double timestamp)
		{
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp);
		}
	}
}
