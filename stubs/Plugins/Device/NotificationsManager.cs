// Stand-in for the push-notifications plugin's NotificationsManager: whether this device takes the game's push notifications. No push service reaches this machine; the choice is kept.
using UnityEngine;

public class NotificationsManager
{
	private static NotificationsManager s_instance;
	private bool m_enabled;

	public static NotificationsManager Instance
	{
		get
		{
			if (s_instance == null)
				s_instance = new NotificationsManager();
			return s_instance;
		}
	}

	/// <summary>Registers the device for push notifications (true) or unregisters it (false).</summary>
	public bool NotificationsEnabled
	{
		get { return m_enabled; }
		set
		{
			if (m_enabled == value)
				return;
			m_enabled = value;
			Debug.Log("NotificationsManager: push notifications " + (value ? "enabled" : "disabled"));
		}
	}
}
