using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Generates a statistics CSV file for graphing progression samples. To produce a file, just build a build in DEBUG or Editor mode.
/// Output will be in Application.persistentDataPath/TacticzStatistics.csv .
/// </summary>
public static class StatisticsSampler
{
	private const string CSV_FILENAME = "TacticzStatistics.csv";
	
	private const string COLUMN_DELIMINATOR = ",";
	
	private const string KEY_TIME = "Total Time";
	private const string KEY_CURRENCY_SOFT_EARNED = "Lifetime Soft Currency Earned";
	private const string KEY_CURRENCY_SOFT_AMOUNT = "Current Liquid Soft Currency";
	
	private static List<Dictionary<string, object>> s_samples = null;
	
	//
	// Primary Methods
	//
	
	/// <summary>
	/// Initialize StatisticsSampler to prepare for a new recorded session
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void setup()
	{
		// Must run before sample, which otherwise throws on the null list. 300 is only the
		// starting capacity.
		s_samples = new List<Dictionary<string, object>>(300);
	}
	
	/// <summary>
	/// Sample the the current state of the game and store it to the list of samples.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void sample()
	{
		// Generate a new sample
		s_samples.Add(new Dictionary<string, object>());
		
		// Set each relevant statistic.
		set_field(KEY_TIME, Main.PlayTimeSeconds);
		set_field(KEY_CURRENCY_SOFT_EARNED, Statistics.get_num_acquired(PlayerResourceType.CurrencySoft));
		set_field(KEY_CURRENCY_SOFT_AMOUNT, MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencySoft));
		
		// Writes and clears the buffer on every call, so each sample becomes one row in the file
		// straight away.
		output_csv();
	}
	
	//
	// Helpers
	//
	
	private static void set_field(string field_key, object field_value)
	{
		// With no sample started, the value is dropped.
		if (s_samples.Count == 0)
		{
			return;
		}
		
		s_samples[s_samples.Count - 1][field_key] = field_value;
	}
	
	/// <summary>
	/// Gets list of all fields to be included in output table and the order they should be included
	/// </summary>
	private static List<string> get_field_list()
	{
		// Columns follow the order each key is first seen across the buffered samples.
		List<string> list = new List<string>();
		// Iterate through samples to find all fields and potentially
		// different field orderings between samples
		foreach (Dictionary<string, object> sample in s_samples)
		{
			foreach (string key in sample.Keys)
			{
				if (!list.Contains(key))
				{
					list.Add(key);
				}
			}
		}
		return list;
	}
	
	/// <summary>
	/// Convert our samples to a csv-compatible list
	/// Ex. "key1,key2,key3", "1,2,3", "4,5,6"
	/// </summary>
	private static List<string> create_csv_list(bool write_header)
	{
		List<string> file = new List<string>(s_samples.Count + 1);
		// Get sample list
		List<string> list = get_field_list();
		int sample_length = list.Count;
		// Create csv header of fields
		if (write_header)
		{
			string str = string.Empty;
			for (int l = 0; l < sample_length; l++)
			{
				if (l != 0)
				{
					str += COLUMN_DELIMINATOR;
				}
				str += list[l];
			}
			file.Add(str);
		}

		// Create csv line for each sample
		System.Text.StringBuilder builder = new System.Text.StringBuilder();
		foreach (var sample in s_samples)
		{
			builder.Length = 0;
			for (int l = 0; l < sample_length; l++)
			{
				if (l != 0)
				{
					builder.Append(COLUMN_DELIMINATOR);
				}
				if (sample.ContainsKey(list[l]))
				{
					// A field missing from a sample leaves an empty cell. Values are written
					// unquoted, as their string form.
					builder.Append(sample[list[l]]);
				}
			}
			file.Add(builder.ToString());
		}
		// Cleared so the next write appends only new rows.
		s_samples.Clear();	// Clear the buffer
		return file;
	}

	/// <summary>
	/// Outputs a csv file formatted with fields created from data samples.
	/// </summary>
	private static void output_csv()
	{
		// Append to pre-existing file or make new one
		string file_path = Application.persistentDataPath + "/" + CSV_FILENAME;
		// The header is written only when the file is created. Later batches append rows under
		// that first header.
		bool write_header = !File.Exists(file_path);
		List<string> file = create_csv_list(write_header);
		
		// True opens the file for appending rather than overwriting it.
		using (StreamWriter writer = new StreamWriter(file_path, true))
		{
			foreach (string str in file)
			{
				writer.WriteLine(str);
			}
		}
	}
	
	private class MilestoneInfo
	{
		public int BuildingIndex { get; set; }
		public int Tier { get; set; }
	}
}
