using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads and writes the game's save files: JSON files in the save file directory (Application.persistentDataPath),
/// one a save name. Errors holds what went wrong in the last read or write.
/// </summary>
public static class SaveStateExporter
{
#region Constants

	private const string FILE_EXTENSION = ".json";

#endregion

#region Properties

	/// <summary>The errors of the last import or export (empty when it succeeded).</summary>
	public static List<string> Errors { get; } = new List<string>();

#endregion

#region Public Methods

	/// <summary>The directory of the save files (created when missing).</summary>
	public static string get_save_file_directory()
	{
		string directory = Application.persistentDataPath;
		try
		{
			Directory.CreateDirectory(directory);
		}
		catch (Exception e)
		{
			Debug.LogWarning("SaveStateExporter: could not create " + directory + ": " + e.Message);
		}
		return directory;
	}

	public static string get_save_file_path(string file_name)
	{
		return Path.Combine(get_save_file_directory(), file_name + FILE_EXTENSION);
	}

	/// <summary>Writes the values to the save file; false (with Errors) when it could not be written.</summary>
	public static bool export(string file_name, Dictionary<string, object> data)
	{
		Errors.Clear();
		try
		{
			string path = get_save_file_path(file_name);
			string temp_path = path + ".tmp";
			File.WriteAllText(temp_path, data.to_json());
			File.Move(temp_path, path, true);
			return true;
		}
		catch (Exception e)
		{
			Errors.Add(e.ToString());
			return false;
		}
	}

	/// <summary>
	/// Reads the values of the save file. True with null data when there is no such file; false (with Errors) when the
	/// file could not be read or does not hold a JSON object.
	/// </summary>
	public static bool import(string file_name, out Dictionary<string, object> data)
	{
		Errors.Clear();
		data = null;
		try
		{
			string path = get_save_file_path(file_name);
			if (!File.Exists(path))
			{
				return true;
			}

			Exception error;
			data = MiniJsonExtensions.decode(File.ReadAllText(path), out error) as Dictionary<string, object>;
			if (data == null)
			{
				Errors.Add(error != null ? error.ToString() : "The save file " + path + " does not hold a JSON object");
				return false;
			}
			return true;
		}
		catch (Exception e)
		{
			Errors.Add(e.ToString());
			return false;
		}
	}

	/// <summary>Deletes the save file; false (with Errors) when it could not be deleted.</summary>
	public static bool delete(string file_name)
	{
		Errors.Clear();
		try
		{
			File.Delete(get_save_file_path(file_name));
			return true;
		}
		catch (Exception e)
		{
			Errors.Add(e.ToString());
			return false;
		}
	}

#endregion
}
