// Stand-in for I2 Localization: LocalizationManager with its terms read from Resources/I2Languages.txt (tab-separated: a "Key" column, then a column a language headed "Name [code]").
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		public delegate void OnLocalizeCallback();
		// Raised when the language changes, so that components show the new one.
		public static event OnLocalizeCallback OnLocalizeEvent;

		static List<string> names, codes;
		static Dictionary<string, string[]> terms;
		static int current;

		static LocalizationManager() { EngineLoop.OnReset += () => terms = null; }

		// The first load starts in the system's language when the file has it, else in the first column.
		static void Load()
		{
			if (terms != null) return;
			names = new List<string>(); codes = new List<string>(); terms = new Dictionary<string, string[]>();
			var asset = Resources.Load<TextAsset>("I2Languages");
			if (asset == null) { Debug.LogError("I2Languages not found in Resources"); names.Add(""); codes.Add(""); return; }
			var lines = asset.text.Replace("\r", "").Split('\n');
			foreach (var column in lines[0].Split('\t'))
			{
				int bracket = column.IndexOf('[');
				if (bracket < 0) continue;
				names.Add(column.Substring(0, bracket).Trim());
				codes.Add(column.Substring(bracket + 1).TrimEnd(']', ' '));
			}
			for (int i = 1; i < lines.Length; i++)
			{
				var cells = lines[i].Split('\t');
				if (cells[0].Length == 0) continue;
				var texts = new string[names.Count];
				for (int j = 0; j < texts.Length && j + 1 < cells.Length; j++) texts[j] = cells[j + 1].Replace("\\n", "\n");
				terms[cells[0]] = texts;
			}
			current = Math.Max(0, names.IndexOf(Application.systemLanguage.ToString()));
		}

		static void Select(int index, bool force)
		{
			if (index < 0) return;
			bool changed = index != current;
			current = index;
			if (changed || force) OnLocalizeEvent?.Invoke();
		}

		public static string CurrentLanguageCode
		{
			get { Load(); return codes[current]; }
			set { Load(); Select(codes.IndexOf(value), false); }
		}

		// The code is looked up first (without its region, e.g. "ru" of "ru-RU", when asked), then the name.
		public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RemoveRegionCode = true, bool Force = false)
		{
			Load();
			if (RemoveRegionCode && LanguageCode != null && LanguageCode.Contains("-")) LanguageCode = LanguageCode.Substring(0, LanguageCode.IndexOf('-'));
			int index = codes.IndexOf(LanguageCode);
			Select(index >= 0 ? index : names.IndexOf(LanguageName), Force);
		}

		// The term's text in the current language; null for a term the file does not hold.
		public static string GetTermTranslation(string Term)
		{
			Load();
			return Term != null && terms.TryGetValue(Term, out var texts) && !string.IsNullOrEmpty(texts[current]) ? texts[current] : null;
		}
	}
}
