/*
 * Reminds a lapsed player to return, firing m_days after the current time. Its type and delay are
 * set on each component, and it depends only on an AB switch, not on whether server data has
 * loaded.
 */
using UnityEngine;

//-----------------------------------------------
public class GameNotificationPlayerLapsed : GameNotificationBase
{
	[SerializeField] NotificationType m_notification_type = NotificationType.Invalid;

	/// <summary>
	/// Fractional values work; 0.5 fires twelve hours from now.
	/// </summary>
	[SerializeField] double m_days;

	public override bool IsSchedulable { get { return ABVariables.NOTIFICATIONS_LOCAL_BATTLE_AWAITS.Value; } }

	public override NotificationType NotificationType { get { return m_notification_type; } }
	public override System.DateTime OriginalFireTime { get { return System.DateTime.Now.AddDays(m_days); } }

	public override string TickerText { get { return Localization.Get("NOTIFICATION_ALERT_BODY_TEXT_PLAYER_LAPSED", false); } }
}
