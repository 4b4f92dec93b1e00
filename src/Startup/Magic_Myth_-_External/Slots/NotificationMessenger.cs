/*
 * Serializable bridge that exposes one game notification through the Notification interface. Every
 * alert field and the schedulable test are forwarded to the GameNotificationBase that the manager
 * returns for m_notification_type, which is looked up afresh on each access. process_notification
 * hands the custom data back to the manager for the same type.
 */
using System;
using System.Collections;
using UnityEngine;

public class NotificationMessenger : Notification
{
	[SerializeField] private NotificationType m_notification_type = NotificationType.Invalid;

	/// <summary>
	/// The type number is padded to two digits, so type 7 gives Notification07.
	/// </summary>
	public override string Name { get{ return "Notification"+((int)m_notification_type).ToString("00"); } }
	public override string AlertTypeId { get { return GameNotification.AlertTypeId; } }
	public override DateTime FireTime { get { return GameNotification.FireTime; } }
	public override string AlertActionText { get { return GameNotification.AlertActionText; } }
	public override string AlertBodyText { get { return GameNotification.AlertBodyText; } }
	public override string AlertTitleText { get { return GameNotification.AlertTitleText; } }
	public override string TickerText { get { return GameNotification.TickerText; } }
	public override string IconName { get { return GameNotification.IconName; } }
	public override Hashtable CustomData { get { return null; } }
	/// <summary>
	/// A cancelled notification is never schedulable, whatever IsSchedulable says.
	/// </summary>
	public override bool Schedulable { get { return GameNotification.IsCancelled == false && GameNotification.IsSchedulable; } }

	private GameNotificationBase GameNotification
	{
		get {return MonoBehaviourSingleton<GameNotificationManager>.Instance.get_notification(m_notification_type, true);}
	}

	public override void process_notification(Hashtable custom_data)
	{
		MonoBehaviourSingleton<GameNotificationManager>.Instance.process_notification(m_notification_type, custom_data);
	}

}
