// Stand-in for the Android local-notifications plug-in: the scheduled notifications are kept in a list (a test reads Scheduled) and printed; nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
	public class Notification
	{
		public int id;
		public long delayMs;
		public string title, message;
	}

	public static readonly List<Notification> Scheduled = new List<Notification>();
	static LocalNotification() { EngineLoop.OnReset += Scheduled.Clear; }

	// A notification with the same id replaces the earlier one.
	public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string soundName = null, string channel = "default")
	{
		Scheduled.RemoveAll(n => n.id == id);
		Scheduled.Add(new Notification { id = id, delayMs = delayMs, title = title, message = message });
		Console.Out.WriteLine("LocalNotification " + id + " in " + delayMs / 1000 + " s: " + title + " / " + message);
	}

	public static void ClearNotifications() { Scheduled.Clear(); }
}
