using System;
using System.Net.NetworkInformation;
using UnityEngine;

/// <summary>
/// Whether the device can reach the game's servers, and over which kind of network, as the device's network interfaces
/// tell: an interface that is up and carries traffic (Wi-Fi or a wired LAN count as WIFI, a cellular or dial-up link as
/// Mobile; the loopback interface counts where the current environment's servers are on this machine).
/// The state is read again when asked for, at most every CHECK_INTERVAL_SECONDS, and each change raises its events;
/// stop() ends the watching (on pause and quit) until the state is asked for again.
/// </summary>
public static class NetworkStateManager
{
	#region Constants
	private const float CHECK_INTERVAL_SECONDS = 2f;
	#endregion

	#region Fields
	private static bool s_is_watching;
	private static float s_next_check_time;
	private static bool s_is_connected;
	private static DeviceUtilities.NetworkType s_network_type = DeviceUtilities.NetworkType.Invalid;
	#endregion

	#region Events
	/// <summary>Raised when the device gains (true) or loses (false) its connection.</summary>
	public static event Action<bool> OnConnectedEvent;
	/// <summary>(from, to) when the kind of network changes.</summary>
	public static event Action<DeviceUtilities.NetworkType, DeviceUtilities.NetworkType> OnNetworkTypeChangedEvent;
	#endregion

	#region Properties
	public static bool isConnected
	{
		get
		{
			refresh();
			return s_is_connected;
		}
	}

	public static DeviceUtilities.NetworkType NetworkType
	{
		get
		{
			refresh();
			return s_network_type;
		}
	}
	#endregion

	#region Public
	/// <summary>Stops watching the network; the next question about it reads it again.</summary>
	public static void stop()
	{
		s_is_watching = false;
	}
	#endregion

	#region Private
	private static void refresh()
	{
		float now = Time.realtimeSinceStartup;
		if (s_is_watching && now < s_next_check_time)
		{
			return;
		}

		s_is_watching = true;
		s_next_check_time = now + CHECK_INTERVAL_SECONDS;

		DeviceUtilities.NetworkType old_type = s_network_type;
		bool was_connected = s_is_connected;

		s_network_type = read_network_type();
		s_is_connected = s_network_type != DeviceUtilities.NetworkType.Invalid;

		if (s_network_type != old_type && OnNetworkTypeChangedEvent != null)
		{
			OnNetworkTypeChangedEvent(old_type, s_network_type);
		}
		if (s_is_connected != was_connected && OnConnectedEvent != null)
		{
			OnConnectedEvent(s_is_connected);
		}
	}

	private static DeviceUtilities.NetworkType read_network_type()
	{
		NetworkInterface[] interfaces;
		try
		{
			interfaces = NetworkInterface.GetAllNetworkInterfaces();
		}
		catch (NetworkInformationException e)
		{
			Debug.LogWarning("NetworkStateManager - the network interfaces cannot be read: " + e.Message);
			return DeviceUtilities.NetworkType.Invalid;
		}

		bool servers_are_local = are_servers_local();
		DeviceUtilities.NetworkType best = DeviceUtilities.NetworkType.Invalid;
		for (int i = 0; i < interfaces.Length; ++i)
		{
			if (interfaces[i].OperationalStatus != OperationalStatus.Up && interfaces[i].NetworkInterfaceType != NetworkInterfaceType.Loopback)
			{
				continue;
			}

			DeviceUtilities.NetworkType type = get_network_type(interfaces[i].NetworkInterfaceType, servers_are_local);
			if (type == DeviceUtilities.NetworkType.WIFI)
			{
				return type;
			}
			if (type == DeviceUtilities.NetworkType.Mobile)
			{
				best = type;
			}
		}
		return best;
	}

	private static DeviceUtilities.NetworkType get_network_type(NetworkInterfaceType interface_type, bool servers_are_local)
	{
		switch (interface_type)
		{
			case NetworkInterfaceType.Loopback:
				return servers_are_local ? DeviceUtilities.NetworkType.WIFI : DeviceUtilities.NetworkType.Invalid;

			case NetworkInterfaceType.Wireless80211:
			case NetworkInterfaceType.Ethernet:
			case NetworkInterfaceType.Ethernet3Megabit:
			case NetworkInterfaceType.FastEthernetFx:
			case NetworkInterfaceType.FastEthernetT:
			case NetworkInterfaceType.GigabitEthernet:
				return DeviceUtilities.NetworkType.WIFI;

			case NetworkInterfaceType.Wwanpp:
			case NetworkInterfaceType.Wwanpp2:
			case NetworkInterfaceType.Ppp:
				return DeviceUtilities.NetworkType.Mobile;

			default:
				return DeviceUtilities.NetworkType.Invalid;
		}
	}

	/// <summary>True where the current environment's REST server is on this machine (a loopback address).</summary>
	private static bool are_servers_local()
	{
		Uri uri;
		return Uri.TryCreate(EnvironmentManager.RESTfulURL, UriKind.Absolute, out uri) && uri.IsLoopback;
	}
	#endregion
}
