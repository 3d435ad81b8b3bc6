/*
 * Get hands the raw value to Convert, which gives null for anything it cannot turn into the asked
 * type, so Get falls back to def; GetInt, GetFloat and GetColor32 are typed shortcuts over Get.
 * Convert reaches into Item, Number and Vector for elements and components. AddValue and AddValues
 * write into the same table and return it, so calls chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Typed reads of BOR, JSON and Prefs tables. A missing key, or a value that does not convert,
// gives the default. Numbers and bools convert into each other (to int by truncation); lists of
// numbers give Vector2/3/4, and arrays of vectors from a flat list or a list of lists; other
// arrays and List<T> convert item by item; a number gives a DateTime as Unix seconds (UTC).
public static class HashtableExtensions
{
	public static T Get<T>(this Hashtable table, string key, T def = default(T))
	{
		// A missing key reads as null from a Hashtable, which Convert passes through, so def comes
		// back.
		object value = Convert(table[key], typeof(T));
		return value == null ? def : (T)value;
	}

	public static int GetInt(this Hashtable table, string key, int def = 0)
	{
		return table.Get(key, def);
	}

	public static float GetFloat(this Hashtable table, string key, float def = 0f)
	{
		return table.Get(key, def);
	}

	public static Color32 GetColor32(this Hashtable table, string key, Color32 def, float opacity = 1f)
	{
		Color32 color = table.Get(key, def);
		// Opacity scales the alpha: alpha 200 with opacity 0.5 gives 100.
		color.a = (byte)(color.a * opacity);
		return color;
	}

	public static Hashtable AddValue(this Hashtable table, object key, object value)
	{
		table[key] = value;
		return table;
	}

	public static Hashtable AddValues(this Hashtable table, params object[] keysAndValues)
	{
		// Keys and values are taken in pairs; an odd last argument has no value and is skipped, so
		// five arguments set two keys.
		for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
			table[keysAndValues[i]] = keysAndValues[i + 1];
		return table;
	}

	public static Dictionary<string, object> ToDictionary(this Hashtable table)
	{
		var dictionary = new Dictionary<string, object>();
		foreach (DictionaryEntry e in table)
			dictionary[e.Key.ToString()] = e.Value;
		return dictionary;
	}

	static object Convert(object v, Type t)
	{
		// A value already of the asked type is returned as it is.
		if (v == null || t.IsInstanceOfType(v))
			return v;
		var list = v as IList;
		if (t.IsPrimitive)
			return v is IConvertible && !(v is string) && !(v is DateTime) ? Number(System.Convert.ToDouble(v), t) : null;
		if (t == typeof(DateTime))
			return v is IConvertible && !(v is string) ? new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(System.Convert.ToDouble(v)) : null;
		if (Dimension(t) > 0)
			return list != null ? Vector(t, list, 0) : null;
		if (list == null)
			return null;
		if (t == typeof(ArrayList))
			return new ArrayList(list);
		if (t.IsArray)
		{
			Type item = t.GetElementType();
			int d = Dimension(item);
			// A flat list is cut into vectors: Vector2[] from [1,2,3,4,5] gives 5/2 = 2 vectors,
			// (1,2) and (3,4); the trailing 5 is dropped.
			bool flat = d > 0 && list.Count > 0 && !(list[0] is IList);
			Array array = Array.CreateInstance(item, flat ? list.Count / d : list.Count);
			for (int i = 0; i < array.Length; i++)
				array.SetValue(flat ? Vector(item, list, i * d) : Item(list[i], item), i);
			return array;
		}
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
		{
			var result = (IList)Activator.CreateInstance(t);
			Type item = t.GetGenericArguments()[0];
			foreach (object o in list)
				result.Add(Item(o, item));
			return result;
		}
		return null;
	}

	static object Item(object v, Type t)
	{
		// An element that does not convert becomes its type's default (0, a zero vector or null)
		// instead of being left out, so the indices stay as in the list.
		return Convert(v, t) ?? (t.IsValueType ? Activator.CreateInstance(t) : null);
	}

	static object Number(double d, Type t)
	{
		if (t == typeof(bool)) return d != 0;
		// The cast truncates toward zero: 2.9 gives 2, -2.9 gives -2.
		if (t == typeof(int)) return (int)d;
		if (t == typeof(float)) return (float)d;
		if (t == typeof(long)) return (long)d;
		return System.Convert.ChangeType(d, t);
	}

	static int Dimension(Type t)
	{
		return t == typeof(Vector2) ? 2 : t == typeof(Vector3) ? 3 : t == typeof(Vector4) ? 4 : 0;
	}

	static object Vector(Type t, IList list, int offset)
	{
		var f = new float[4];
		// A short list leaves the missing components at 0: [1,2] read as Vector3 gives (1,2,0).
		for (int i = 0; i < Dimension(t) && offset + i < list.Count; i++)
			f[i] = System.Convert.ToSingle(list[offset + i]);
		if (t == typeof(Vector2)) return new Vector2(f[0], f[1]);
		if (t == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
		return new Vector4(f[0], f[1], f[2], f[3]);
	}
}
