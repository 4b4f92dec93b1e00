// Stand-in for CoreTech's native DeviceUtilities: this machine as the device. Its id is stable for this installation (made once and kept in a file
// under Application.persistentDataPath) and serves as advertiser id, vendor id and unique identifier; the advertiser id arrives on a later frame
// through NativeUtilitiesCallbackManager; each permission asked for is granted; a native dialog is printed and its first button pressed on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using CoreTech.NativeUtilities;
using UnityEngine;

public static class DeviceUtilities
{
	public enum NetworkType
	{
		Invalid,
		Mobile,
		WIFI
	}

	private const string DEVICE_ID_FILE = "DeviceID.txt";

	private static string s_device_id_path;
	private static string s_device_id;
	private static readonly HashSet<AndroidDangerousPermissions> s_granted = new HashSet<AndroidDangerousPermissions>();

	private static Action<string> s_on_advertiser_id_obtained;

	/// <summary>The device's advertiser id, once obtained (its id): raised on a later frame after the game starts (subscribing wakes the native side).</summary>
	public static event Action<string> OnAdvertiserIDObtained
	{
		add
		{
			s_on_advertiser_id_obtained += value;
			NativeUtilitiesCallbackManager.wake();
		}
		remove { s_on_advertiser_id_obtained -= value; }
	}

	public static bool IsAdvertiserIDObtained { get { return NativeUtilitiesCallbackManager.Instance.AdvertiserIDDelivered; } }
	public static string AdvertiserID { get { return IsAdvertiserIDObtained ? DeviceID : string.Empty; } }
	public static string vendor_id { get { return DeviceID; } }
	public static string system_info_device_unique_identifier { get { return DeviceID; } }

	/// <summary>The id of this installation: read from its file under Application.persistentDataPath, made there the first time.</summary>
	private static string DeviceID
	{
		get
		{
			string path = Path.Combine(Application.persistentDataPath, DEVICE_ID_FILE);
			if (path == s_device_id_path)
				return s_device_id;
			string id = File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
			if (id.Length == 0)
			{
				id = Guid.NewGuid().ToString();
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(path, id);
			}
			s_device_id_path = path;
			s_device_id = id;
			return id;
		}
	}

	public static bool is_permission_granted(AndroidDangerousPermissions permission)
	{
		return s_granted.Contains(permission);
	}

	/// <summary>Asks the person for the permission where it is not granted yet; they allow it.</summary>
	public static void check_and_request_permission(AndroidDangerousPermissions permission)
	{
		if (s_granted.Add(permission))
			Debug.Log("DeviceUtilities: permission " + permission + " granted");
	}

	/// <summary>Shows the device's own dialog: it is printed, and its first button is pressed on a later frame.</summary>
	public static void show_native_dialog(string title, string message, string button_1, string button_2, Action on_button_1, Action on_button_2 = null)
	{
		string buttons = "[" + button_1 + "]" + (string.IsNullOrEmpty(button_2) ? string.Empty : " [" + button_2 + "]");
		Debug.Log("Native dialog: " + title + "\n" + message + "\n" + buttons + " -> " + button_1);
		StandInPump.later(() =>
		{
			if (on_button_1 != null)
				on_button_1();
		});
	}

	internal static void advertiser_id_received()
	{
		if (s_on_advertiser_id_obtained != null)
			s_on_advertiser_id_obtained(AdvertiserID);
	}
}
