// Stand-in for the plist plug-in: XML property lists through System.Xml (dict, array, string, integer, real, bool, date, data).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

public static class Plist
{
	// Throws on bytes that are not an XML plist.
	public static object Decode(byte[] bytes)
	{
		XElement root = XDocument.Load(new MemoryStream(bytes)).Root;
		return Read(root.Name == "plist" ? root.Elements().First() : root);
	}

	static object Read(XElement e)
	{
		switch (e.Name.LocalName)
		{
			case "dict":
				var table = new Hashtable();
				foreach (XElement key in e.Elements("key"))
					table[key.Value] = Read(key.ElementsAfterSelf().First());
				return table;
			case "array": return new ArrayList(e.Elements().Select(Read).ToList());
			case "string": return e.Value;
			case "integer":
				long n = long.Parse(e.Value, CultureInfo.InvariantCulture);
				return n >= int.MinValue && n <= int.MaxValue ? (object)(int)n : n;
			case "real": return double.Parse(e.Value, CultureInfo.InvariantCulture);
			case "true": return true;
			case "false": return false;
			case "date": return DateTime.Parse(e.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
			case "data": return Convert.FromBase64String(e.Value.Trim());
		}
		throw new FormatException("plist: unknown element " + e.Name);
	}
}
