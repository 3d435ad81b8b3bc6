using System.Collections;
using System.IO;
using UnityEngine;

// Named settings stores, each a Hashtable saved with BOR as <persistentDataPath>/<name>.prefs.
// The static Get, Set and Save use the store named "prefs".
public static class Prefs
{
	public class Data
	{
		public bool dirty;
		Hashtable data;
		string path;

		internal Data(string path)
		{
			this.path = path;
			data = (path != null && File.Exists(path) ? BOR.Decode(File.ReadAllBytes(path)) as Hashtable : null) ?? new Hashtable();
		}

		public T Get<T>(string key, T def = default(T))
		{
			return data.Get(key, def);
		}

		public void Set(string key, object value)
		{
			data[key] = value;
			dirty = true;
		}

		public bool HasKey(string key)
		{
			return data.ContainsKey(key);
		}

		public void DeleteKey(string key)
		{
			data.Remove(key);
			dirty = true;
		}

		public void DeleteAll()
		{
			data.Clear();
			dirty = true;
		}

		public Hashtable GetData()
		{
			return data;
		}

		// Writes the store whether dirty or not; a temporary store stays in memory.
		public void Save()
		{
			if (path != null)
				File.WriteAllBytes(path, BOR.Encode(data));
			dirty = false;
		}
	}

	static Data defaultData;

	static Data Default
	{
		get { return defaultData ?? (defaultData = Load("prefs")); }
	}

	// A temporary store (the sync batch "user-prefs-tmp") starts empty and is never written.
	public static Data Load(string name, bool temporary = false)
	{
		return new Data(temporary ? null : Path.Combine(Application.persistentDataPath, name + ".prefs"));
	}

	public static T Get<T>(string key, T def = default(T))
	{
		return Default.Get(key, def);
	}

	public static void Set(string key, object value)
	{
		Default.Set(key, value);
	}

	// Save(false), at pause and quit, writes only when something changed.
	public static void Save(bool force = true)
	{
		if (force || Default.dirty)
			Default.Save();
	}
}
