/*
 * Tests of the data layer under the player: BOR encoding round trips and its rejection of damaged
 * input, file encryption and decryption, LZF decompression, the typed getters on a Hashtable,
 * Prefs persistence and Three.js to Unity rotation conversion. Each test builds its input in
 * memory with BookMaker's T and L helpers or writes it to a temp file, then asserts on what comes
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static BookMaker;

public class DataLayerTests
{
	[Fact]
	public void BorRoundTripKeepsEveryType()
	{
		// One value of each kind the encoder must keep apart, including a null value, an int key
		// and an empty list nested inside a list.
		var table = T("null", null, "yes", true, "no", false, "int", -7, "long", 1L << 40, "float", 0.25f, "double", 0.1,
			"text", "кот", "list", L(1, "a", L()), "bytes", new byte[] { 0, 255 }, "ints", new[] { 1, -2 },
			"floats", new[] { 1.5f }, "color", new Color32(1, 2, 3, 4), 5, "int key");
		var back = (Hashtable)BOR.Decode(BOR.Encode(table));
		// Equal counts show that the null entry and the int key 5 both survived as keys.
		Assert.Equal(table.Count, back.Count);
		Assert.True(back.ContainsKey("null") && back["null"] == null);
		foreach (DictionaryEntry e in table)
			if (e.Value != null)
			{
				// The exact type matters, so an int must not come back as a long, nor a float as a
				// double.
				Assert.IsType(e.Value.GetType(), back[e.Key]);
				Assert.Equal(e.Value, back[e.Key]);
			}
		// The empty list nested in the list must still decode as an ArrayList.
		Assert.IsType<ArrayList>(((ArrayList)back["list"])[2]);
	}

	[Fact]
	public void AnEncryptedFileDecryptsToItsOwnBytes()
	{
		string file = Path.GetTempFileName();
		// Seeding Random with the length makes each run write the same bytes, and the second
		// length checks that a size other than 16 also round trips.
		foreach (int length in new[] { 16, 13 })
		{
			var bytes = new byte[length];
			new System.Random(length).NextBytes(bytes);
			File.WriteAllBytes(file, bytes);
			GALNOTIA.Cryptography.EncryptString(file, file + ".enc");
			GALNOTIA.Cryptography.DecryptString(file + ".enc", file + ".dec");
			Assert.Equal(bytes, File.ReadAllBytes(file + ".dec"));
		}
		foreach (string f in new[] { file, file + ".enc", file + ".dec" })
			File.Delete(f);
	}

	[Fact]
	public void DamagedBorGivesNull()
	{
		byte[] good = BOR.Encode(L("a", new[] { 1, 2 }));
		// A dropped last byte, an appended zero and the two hand-built inputs after the BOR1
		// header must all give null rather than throw or return a partial value.
		Assert.Null(BOR.Decode(good[..^1]));
		Assert.Null(BOR.Decode(new List<byte>(good) { 0 }.ToArray()));
		Assert.Null(BOR.Decode(new byte[] { (byte)'B', (byte)'O', (byte)'R', (byte)'1', 8, 255, 255, 255, 127 }));
		Assert.Null(BOR.Decode(new byte[] { (byte)'B', (byte)'O', (byte)'R', (byte)'1', 99 }));
		Assert.Null(BOR.Decode(null));
	}

	[Fact]
	public void LzfExpandsLiteralsAndBackReferences()
	{
		// "abc"; 7 bytes from 3 back (overlapping); 12 bytes from 1 back (extended length); "!".
		byte[] packed = { 2, (byte)'a', (byte)'b', (byte)'c', 5 << 5, 2, 7 << 5, 3, 0, 0, (byte)'!' };
		// In LZF a control byte below 32 copies that many plus one literals. Above 32, its top
		// three bits plus two give the length, with 7 meaning an extra length byte is added (7 + 3
		// + 2 = 12). The low bits and the next byte, plus one, give the distance back.
		Assert.Equal("abcabcabcaaaaaaaaaaaaa!", System.Text.Encoding.ASCII.GetString(Lzf.LZF.Decompress(packed)));
		// A back reference with nothing written yet, and a literal run of six bytes with only one
		// present, must both give null.
		Assert.Null(Lzf.LZF.Decompress(new byte[] { 1 << 5, 0 }));
		Assert.Null(Lzf.LZF.Decompress(new byte[] { 5, (byte)'a' }));
	}

	[Fact]
	public void GetConvertsStoredValuesAndFallsBackToDefaults()
	{
		var t = T("i", 3, "f", 2.75f, "d", 1.5, "b", 1, "v", new float[] { 1, 2, 3 }, "v2", L(4, 5),
			"flat", new float[] { 1, 2, 3, 4, 5, 6 }, "points", L(new float[] { 1, 2 }, new float[] { 3, 4 }),
			"ints", L(7, 8.9f), "c", new Color32(10, 20, 30, 200), "colors", L(new Color32(1, 1, 1, 1)), "when", 86400, "s", 5);
		// Numbers convert across types: the int 3 reads as 3f, and the float 2.75 read as an int
		// gives 2.
		Assert.Equal(3f, t.GetFloat("i"));
		Assert.Equal(2, t.GetInt("f"));
		Assert.Equal(1.5f, t.Get<float>("d"));
		Assert.True(t.Get<bool>("b"));
		Assert.Equal(-1, t.Get("missing", -1));
		// A stored value of another type gives the default: the int 5 is not a string, so "x"
		// comes back.
		Assert.Equal("x", t.Get("s", "x"));
		Assert.Equal(new Vector3(1, 2, 3), t.Get<Vector3>("v"));
		Assert.Equal(new Vector2(4, 5), t.Get("v2", Vector2.zero));
		// Three floats fill a Vector4 with w left at 0, and the six flat floats on the next line
		// make two Vector3.
		Assert.Equal(new Vector4(1, 2, 3, 0), t.Get<Vector4>("v"));
		Assert.Equal(new[] { new Vector3(1, 2, 3), new Vector3(4, 5, 6) }, t.Get<Vector3[]>("flat"));
		Assert.Equal(new[] { new Vector2(1, 2), new Vector2(3, 4) }, t.Get<Vector2[]>("points"));
		// The float 8.9 in the list becomes 8 in both the array and the list.
		Assert.Equal(new[] { 7, 8 }, t.Get<int[]>("ints"));
		Assert.Equal(new List<int> { 7, 8 }, t.Get<List<int>>("ints"));
		// The last argument scales alpha: 200 × 0.5 = 100, and the white default's 255 × 0.5 =
		// 127.5 gives 127.
		Assert.Equal(100, t.GetColor32("c", new Color32(), 0.5f).a);
		Assert.Equal(127, t.GetColor32("missing", Color.white, 0.5f).a);
		Assert.Single(t.Get<Color32[]>("colors"));
		// A number read as a DateTime counts Unix seconds, so 86400 is one day after the epoch.
		Assert.Equal(new DateTime(1970, 1, 2), t.Get<DateTime>("when"));
		Assert.Null(t.Get<Hashtable>("i"));
	}

	[Fact]
	public void PrefsSurviveAReloadButTemporaryStoresDoNot()
	{
		// The Guid keeps each run's prefs file apart, and the last line deletes it.
		string name = "test-" + Guid.NewGuid();
		var prefs = Prefs.Load(name);
		prefs.Set("read", new List<int> { 3, 7 });
		prefs.Set("state", T("pages", new[] { 10, 20 }));
		prefs.Save();
		var again = Prefs.Load(name);
		Assert.Equal(new List<int> { 3, 7 }, again.Get<List<int>>("read"));
		Assert.Equal(new[] { 10, 20 }, again.Get<Hashtable>("state").Get<int[]>("pages"));
		// A freshly loaded store is not dirty until something is set.
		Assert.False(again.dirty);
		// The second argument makes a temporary store, whose Save leaves nothing for a later load
		// to find.
		var tmp = Prefs.Load(name + "-tmp", true);
		tmp.Set("a", 1);
		tmp.Save();
		Assert.False(Prefs.Load(name + "-tmp").HasKey("a"));
		File.Delete(Path.Combine(Application.persistentDataPath, name + ".prefs"));
	}

	[Fact]
	public void ThreeJsRotationBecomesUnityDegrees()
	{
		Vector3 z = new Vector3(0, 0, 90).ThreeJs2UnityEuler(QuaternionExtensions.RotSeq.zxy_r);
		// A pure 90° turn about z stays on z. Only the sum of x and y is checked, so any pair that
		// cancels passes.
		Assert.Equal(90f, z.z, 3);
		Assert.Equal(0f, z.x + z.y, 3);
		// Rz(0.7) Rx(0.3) Ry(0.5) rewritten as Unity's Ry Rx Rz.
		Vector3 e = (new Vector3(0.3f, 0.5f, 0.7f) * Mathf.Rad2Deg).ThreeJs2UnityEuler(QuaternionExtensions.RotSeq.zxy_r);
		Assert.Equal(-6.344f, e.x, 2);
		Assert.Equal(32.483f, e.y, 2);
		Assert.Equal(42.677f, e.z, 2);
	}
}
