// Stand-in for the notifications plugin's NotificationsManager: whether this device takes the game's notifications (no push service reaches
// this machine; the choice is kept), and the local notifications that the device is to fire, which it prints while they are enabled.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationsManager
{
	private static NotificationsManager s_instance;
	private bool m_enabled;
	private readonly HashSet<string> m_local_notifications = new HashSet<string>();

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

	/// <summary>Has the device fire a local notification at that time (one of the same name is replaced); none while notifications are disabled.</summary>
	public void schedule_local_notification(string name, DateTime fire_time, string title, string body)
	{
		if (!m_enabled)
			return;
		m_local_notifications.Add(name);
		Debug.Log("NotificationsManager: " + name + " at " + fire_time.ToString("yyyy-MM-dd HH:mm:ss") + ": " + title + ": " + body);
	}

	/// <summary>The device drops the local notification of that name, if it holds one.</summary>
	public void cancel_local_notification(string name)
	{
		if (m_local_notifications.Remove(name))
			Debug.Log("NotificationsManager: " + name + " cancelled");
	}
}
