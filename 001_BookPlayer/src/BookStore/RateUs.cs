/*
 * Serializable pairing of a Unity runtime platform with a URL string.
 */
using System;
using UnityEngine;

namespace BookStore
{
	[Serializable]
    public struct RateUs
	{
		public RuntimePlatform platform;
		public string url;
	}
}
