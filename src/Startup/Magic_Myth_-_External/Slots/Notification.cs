using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A local notification the device may schedule: what it shows (title, body, action, ticker, icon), when it fires, the
/// data it carries, whether it is to be scheduled now, and what the game does when the player opens the game from it
/// (process_notification, with the custom data it was scheduled with). Each kind of notification is a subclass.
/// </summary>
public abstract class Notification : MonoBehaviour
{
	#region Properties
	/// <summary>The notification's name, unique among the game's notifications.</summary>
	public abstract string Name { get; }
	public abstract string AlertTypeId { get; }
	public abstract DateTime FireTime { get; }
	public abstract string AlertActionText { get; }
	public abstract string AlertBodyText { get; }
	public abstract string AlertTitleText { get; }
	public abstract string TickerText { get; }
	public abstract string IconName { get; }
	public abstract Hashtable CustomData { get; }
	public abstract bool Schedulable { get; }
	#endregion

	#region Methods
	public abstract void process_notification(Hashtable custom_data);
	#endregion

	#region Unity
	/// <summary>Going to the background, the device is given the notification to fire at its time, if it is to be scheduled; coming back, it is taken back.</summary>
	private void OnApplicationPause(bool paused)
	{
		if (!paused)
		{
			NotificationsManager.Instance.cancel_local_notification(Name);
		}
		else if (Schedulable)
		{
			NotificationsManager.Instance.schedule_local_notification(Name, FireTime, AlertTitleText, AlertBodyText);
		}
	}
	#endregion
}
