/*
 * Forwards every Unity log message whose type is switched on to AccountManager.LogDebug as a
 * one-element array of hashtables. Each entry holds a timestamp, platform, app version and log
 * type, with the message, stack trace and device model nested under params.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LogOutputHandler : MonoBehaviour {

	public static LogOutputHandler instance;
	public bool warnings = false;
	public bool errors = true;
	public bool asserts = true;
	public bool logs = true;
	public bool exceptions = true;

	public void OnEnable()
	{
		instance = this;
		// Keeps the handler, and its log subscription, alive across scene loads.
		DontDestroyOnLoad(this);
		Application.logMessageReceived += HandleLog;
	}
	
	public void OnDisable()
	{
		// Unsubscribing keeps a disabled handler from forwarding messages.
		Application.logMessageReceived -= HandleLog;
	}
	
	public void HandleLog(string logString, string stackTrace, LogType type)
	{
		// Each type passes only while its flag is true; with the defaults, warnings are dropped
		// and the other four types are sent.
		if (type == LogType.Error && !errors)
			return;
		if (type == LogType.Assert && !asserts)
			return;
		if (type == LogType.Log && !logs)
			return;
		if (type == LogType.Exception && !exceptions)
			return;
		if (type == LogType.Warning && !warnings)
			return;
		
		Hashtable debugInfo = new Hashtable();
		Hashtable additionalInfo = new Hashtable();
		
		debugInfo.Add("timestamp", BookStore.UserPreferences.instance.UnixTimeNow());
		debugInfo.Add("platform", "android");
		debugInfo.Add("version", BookStore.AppVersions.CurrentAppVersion.ToString());
		debugInfo.Add("message", type.ToString());
		
		additionalInfo.Add("Stack", stackTrace);
		additionalInfo.Add("Message", logString);
		additionalInfo.Add("Device_Model", SystemInfo.deviceModel);
		
		debugInfo.Add("params", additionalInfo);
		
		BookStore.AccountManager.instance.LogDebug(new Hashtable[] { debugInfo });
	}
}
