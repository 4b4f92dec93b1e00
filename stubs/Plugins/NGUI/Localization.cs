// Stand-in for NGUI's Localization: the game's texts by key and language, read once from the CSV resource "Localization"
// (a header row "KEY,English,French,..." then one row a key); a key that is not there (or no CSV at all) gives the key itself.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	static bool mLoaded;
	static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	static string[] mLanguages = new string[0];
	static string mLanguage = "English";
	static int mLanguageIndex = 0;

	/// <summary>Key to its texts, one a known language in the order of knownLanguages.</summary>
	public static Dictionary<string, string[]> dictionary { get { Load(); return mDictionary; } }

	/// <summary>The languages of the CSV's header row.</summary>
	public static string[] knownLanguages { get { Load(); return mLanguages; } }

	/// <summary>The current language (English by default); setting a known one switches the texts and sends OnLocalize through every UIRoot, as NGUI does.</summary>
	public static string language
	{
		get { return mLanguage; }
		set
		{
			Load();
			int index = Array.IndexOf(mLanguages, value);
			if (index < 0 || value == mLanguage)
				return;
			mLanguage = value;
			mLanguageIndex = index;
			UIRoot.Broadcast("OnLocalize");
		}
	}

	public static string Get(string key, bool warnIfMissing = true)
	{
		Load();
		return Get(mLanguageIndex, key);
	}

	/// <summary>The text in the named language (the current one when null or unknown).</summary>
	public static string Get(string key, string language, bool warnIfMissing = true)
	{
		Load();
		return Get(language_index(language), key);
	}

	public static string Format(string key, params object[] parameters)
	{
		return FormatText(Get(key), key, parameters);
	}

	/// <summary>Format in the named language (the current one when null): the quest names that are also kept in English use it.</summary>
	public static string FormatLanguage(string language, string key, params object[] parameters)
	{
		Load();
		return FormatText(Get(language_index(language), key), key, parameters);
	}

	static int language_index(string language)
	{
		int index = language == null ? -1 : Array.IndexOf(mLanguages, language);
		return index < 0 ? mLanguageIndex : index;
	}

	static string Get(int index, string key)
	{
		string[] values;
		if (string.IsNullOrEmpty(key) || !mDictionary.TryGetValue(key, out values) || values.Length == 0)
			return key;
		return index < values.Length && !string.IsNullOrEmpty(values[index]) ? values[index] : values[0];
	}

	static string FormatText(string text, string key, object[] parameters)
	{
		try
		{
			return string.Format(text, parameters);
		}
		catch (FormatException)
		{
			Debug.LogError("string.Format(1): " + text);
			return key;
		}
	}

	static void Load()
	{
		if (mLoaded)
			return;
		mLoaded = true;
		TextAsset asset = Resources.Load("Localization", typeof(TextAsset)) as TextAsset;
		if (asset == null)
			return;
		List<string[]> rows = ReadCSV(asset.text);
		if (rows.Count == 0 || rows[0].Length < 2)
			return;
		mLanguages = new string[rows[0].Length - 1];
		Array.Copy(rows[0], 1, mLanguages, 0, mLanguages.Length);
		for (int r = 1; r < rows.Count; ++r)
		{
			string[] row = rows[r];
			if (string.IsNullOrEmpty(row[0]))
				continue;
			string[] values = new string[mLanguages.Length];
			for (int i = 0; i < values.Length; ++i)
				values[i] = i + 1 < row.Length ? row[i + 1] : "";
			mDictionary[row[0]] = values;
		}
		mLanguageIndex = Math.Max(0, Array.IndexOf(mLanguages, mLanguage));
	}

	/// <summary>CSV rows: fields separated by commas, quoted fields may hold commas, line breaks and doubled quotes; a written "\n" is a line break.</summary>
	static List<string[]> ReadCSV(string text)
	{
		List<string[]> rows = new List<string[]>();
		List<string> fields = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i <= text.Length; ++i)
		{
			char c = i < text.Length ? text[i] : '\n';
			if (quoted)
			{
				if (c != '"')
					field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"')
					field.Append(text[++i]);
				else
					quoted = false;
			}
			else if (c == '"' && field.Length == 0)
				quoted = true;
			else if (c == ',' || c == '\n')
			{
				fields.Add(field.ToString().Replace("\\n", "\n"));
				field.Clear();
				if (c == '\n')
				{
					if (fields.Count > 1 || fields[0].Length > 0)
						rows.Add(fields.ToArray());
					fields.Clear();
				}
			}
			else if (c != '\r')
				field.Append(c);
		}
		return rows;
	}
}
