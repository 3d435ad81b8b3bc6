// BOR, the project's binary object format: books (out.data, LZF-packed as out.datalzf), the
// catalogue (data.bor), Resources/LoadingSWF/*.bor and the saved Prefs stores.
//
// A buffer is the 4 bytes "BOR1" followed by one value. Numbers are little-endian.
// A value is a tag byte and its payload:
//   0 null            1 false           2 true
//   3 int (4 bytes)   4 long (8)        5 float (4)       6 double (8)
//   7 string: int byte count, UTF-8 bytes
//   8 list (ArrayList): int count, that many values
//   9 table (Hashtable): int count, that many key value then value value (keys are ints or strings)
//  10 byte[]: int count, bytes      11 int[]: int count, ints      12 float[]: int count, floats
//  13 Color32: r, g, b, a bytes
// Vectors are float[] (x, y[, z[, w]]), lists of points a flat float[] or a list of float[];
// dates are seconds since 1970-01-01 UTC (HashtableExtensions converts them).
// Decode gives null for a buffer that is not exactly one whole value.
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

public static class BOR
{
	static readonly byte[] magic = { (byte)'B', (byte)'O', (byte)'R', (byte)'1' };

	public static object Decode(byte[] bytes)
	{
		if (bytes == null || bytes.Length < 5 || bytes[0] != magic[0] || bytes[1] != magic[1] || bytes[2] != magic[2] || bytes[3] != magic[3])
			return null;
		try
		{
			var r = new BinaryReader(new MemoryStream(bytes, 4, bytes.Length - 4));
			object value = Read(r);
			return r.BaseStream.Position == r.BaseStream.Length ? value : null;
		}
		catch (Exception)
		{
			return null;
		}
	}

	static int Count(BinaryReader r)
	{
		int n = r.ReadInt32();
		if (n < 0 || n > r.BaseStream.Length - r.BaseStream.Position)
			throw new InvalidDataException();
		return n;
	}

	static object Read(BinaryReader r)
	{
		byte tag = r.ReadByte();
		int n;
		switch (tag)
		{
			case 0: return null;
			case 1: return false;
			case 2: return true;
			case 3: return r.ReadInt32();
			case 4: return r.ReadInt64();
			case 5: return r.ReadSingle();
			case 6: return r.ReadDouble();
			case 7: n = Count(r); return Encoding.UTF8.GetString(r.ReadBytes(n));
			case 8:
				n = Count(r);
				var list = new ArrayList(n);
				for (int i = 0; i < n; i++) list.Add(Read(r));
				return list;
			case 9:
				n = Count(r);
				var table = new Hashtable(n);
				for (int i = 0; i < n; i++)
				{
					object key = Read(r);
					table[key] = Read(r);
				}
				return table;
			case 10: n = Count(r); return r.ReadBytes(n);
			case 11:
				var ints = new int[Count(r)];
				for (int i = 0; i < ints.Length; i++) ints[i] = r.ReadInt32();
				return ints;
			case 12:
				var floats = new float[Count(r)];
				for (int i = 0; i < floats.Length; i++) floats[i] = r.ReadSingle();
				return floats;
			case 13: return new Color32(r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte());
		}
		throw new InvalidDataException();
	}

	public static byte[] Encode(object value)
	{
		var stream = new MemoryStream();
		var w = new BinaryWriter(stream);
		w.Write(magic);
		Write(w, value);
		return stream.ToArray();
	}

	static void Write(BinaryWriter w, object v)
	{
		if (v == null) w.Write((byte)0);
		else if (v is bool) w.Write((byte)((bool)v ? 2 : 1));
		else if (v is int) { w.Write((byte)3); w.Write((int)v); }
		else if (v is long) { w.Write((byte)4); w.Write((long)v); }
		else if (v is float) { w.Write((byte)5); w.Write((float)v); }
		else if (v is double) { w.Write((byte)6); w.Write((double)v); }
		else if (v is string)
		{
			byte[] b = Encoding.UTF8.GetBytes((string)v);
			w.Write((byte)7); w.Write(b.Length); w.Write(b);
		}
		else if (v is byte[]) { w.Write((byte)10); w.Write(((byte[])v).Length); w.Write((byte[])v); }
		else if (v is int[]) { w.Write((byte)11); w.Write(((int[])v).Length); foreach (int i in (int[])v) w.Write(i); }
		else if (v is float[]) { w.Write((byte)12); w.Write(((float[])v).Length); foreach (float f in (float[])v) w.Write(f); }
		else if (v is Color32) { var c = (Color32)v; w.Write((byte)13); w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(c.a); }
		else if (v is IDictionary)
		{
			w.Write((byte)9); w.Write(((IDictionary)v).Count);
			foreach (DictionaryEntry e in (IDictionary)v) { Write(w, e.Key); Write(w, e.Value); }
		}
		else if (v is IList)
		{
			w.Write((byte)8); w.Write(((IList)v).Count);
			foreach (object o in (IList)v) Write(w, o);
		}
		else throw new ArgumentException("BOR cannot hold " + v.GetType());
	}
}
