/*
 * Provides key-value preference storage that either forwards to Unity's PlayerPrefs or works on an
 * in-memory dictionary. When isEditMode is set, Init copies the records of a CustomPlayerPrefs
 * asset loaded from Resources into that dictionary. Every getter and setter then reads or writes
 * the dictionary, and Save writes it back into the asset's list and raises onSave. Otherwise each
 * call goes straight to PlayerPrefs. The shared instance is created and initialised on the first
 * access of Instance, so callers don't call Init themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GALNOTIA
{
	public class BookStorePrefs
	{
		private static BookStorePrefs instance = null;

		private CustomPlayerPrefs prefs;
		private Dictionary<string, PlayerPrefsRecord> records;
		/// <summary>
		/// Decides, for every call, whether the dictionary or PlayerPrefs is used; Init sets it to
		/// false on Android and iPhone.
		/// </summary>
		private bool isEditMode;

		public static BookStorePrefs Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BookStorePrefs();
					instance.Init();

					return instance;
				}

				return instance;
			}
		}

		public static Action onSave;

		public void Init()
		{
			if (Application.platform == RuntimePlatform.Android
				|| Application.platform == RuntimePlatform.IPhonePlayer)
				isEditMode = false;

			if (isEditMode)
			{
				if (prefs == null)
					prefs = Resources.Load("PlayerPrefs", typeof(CustomPlayerPrefs)) as CustomPlayerPrefs;

				if (prefs == null)
					Debug.Log("CustomPlayerPrefs not found");

				// The dictionary exists only when the asset loaded, so every edit-mode call needs
				// the asset. Add throws if the asset holds two records with the same key.
				if (prefs != null)
				{
					this.records = new Dictionary<string, PlayerPrefsRecord>();
					foreach (var record in prefs.records)
					{
						records.Add(record.key, record);
					}
				}
			}
		}

		public void DeleteAll()
		{
			if (isEditMode)
				records.Clear();
			else
				PlayerPrefs.DeleteAll();
		}

		public void DeleteKey(string key)
		{
			if (isEditMode)
				records.Remove(key);
			else
				PlayerPrefs.DeleteKey(key);
		}

		public float GetFloat(string key, float defaultValue)
		{
			if (isEditMode)
			{
				if (records.ContainsKey(key))
					return records[key].floatRecord;

				return defaultValue;
			}
			return PlayerPrefs.GetFloat(key, defaultValue);
		}

		public float GetFloat(string key)
		{
			if (isEditMode)
			{
				return GetFloat(key, 0.0f);
			}
			return PlayerPrefs.GetFloat(key);
		}

		public int GetInt(string key, int defaultValue)
		{
			if (isEditMode)
			{
				// A record created by a different setter keeps this field at its default: after
				// SetString("a", "x"), GetInt("a", 5) returns 0, not 5, because the key exists.
				if (records.ContainsKey(key))
					return records[key].intRecord;

				return defaultValue;
			}
			return PlayerPrefs.GetInt(key, defaultValue);
		}

		public int GetInt(string key)
		{
			if (isEditMode)
			{
				return GetInt(key, 0);
			}
			return PlayerPrefs.GetInt(key);
		}

		public string GetString(string key, string defaultValue)
		{
			if (isEditMode)
			{
				if (records.ContainsKey(key))
					return records[key].stringRecord;

				return defaultValue;
			}
			return PlayerPrefs.GetString(key, defaultValue);
		}

		public string GetString(string key)
		{
			if (isEditMode)
			{
				return GetString(key, string.Empty);
			}
			return PlayerPrefs.GetString(key);
		}

		public bool HasKey(string key)
		{
			if (isEditMode)
				return records.ContainsKey(key);
			return PlayerPrefs.HasKey(key);
		}

		public void Save()
		{
			if (isEditMode)
			{
				// Rebuilds the asset's list from scratch and restamps each record's key from its
				// dictionary key, so keys removed by DeleteKey or DeleteAll disappear from the
				// asset too.
				prefs.records.Clear();
				foreach (string key in records.Keys)
				{
					records[key].key = key;
					prefs.records.Add(records[key]);
				}

				if (onSave != null)
					onSave();
			}
			else
				PlayerPrefs.Save();
		}

		public void SetFloat(string key, float value)
		{
			if (isEditMode)
			{
				// For an existing key only the float field is overwritten; the type tag stays as
				// the first setter for that key chose.
				if (records.ContainsKey(key))
					records[key].floatRecord = value;
				else
					records.Add(key, new PlayerPrefsRecord(key, value));
			}
			else
				PlayerPrefs.SetFloat(key, value);
		}

		public void SetInt(string key, int value)
		{
			if (isEditMode)
			{
				if (records.ContainsKey(key))
					records[key].intRecord = value;
				else
					records.Add(key, new PlayerPrefsRecord(key, value));
			}
			else
				PlayerPrefs.SetInt(key, value);
		}

		public void SetString(string key, string value)
		{
			if (isEditMode)
			{
				if (records.ContainsKey(key))
					records[key].stringRecord = value;
				else
					records.Add(key, new PlayerPrefsRecord(key, value));
			}
			else
				PlayerPrefs.SetString(key, value);
		}

		public void OnApplicationQuit()
		{
			Save();
		}
	}
}
