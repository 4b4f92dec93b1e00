/*
 * Base component for the game's scheduled local notifications. Each subclass supplies three
 * things: its type, whether it can be scheduled right now, and the natural time it would fire. The
 * base saves the adjusted fire time through SaveSystem under a key built from the notification
 * type. It also exposes priority, localized text, and per-notification exemptions from the
 * manager's blackout, daily-cap and spacing rules.
 */
using UnityEngine;
using System;


//-----------------------------------------------
public abstract class GameNotificationBase : MonoBehaviour
{
	/// <summary>
	/// 365 days × 86,400 seconds = 31,536,000.
	/// </summary>
	public const double MAX_SCHEDULE_TIME = 31536000; // Seconds in a year
	public const string ICON_NAME = "tacticz";

	protected const string SAVE_KEY_NOTIFICATION_PREFIX = "GameNotification";

	[SerializeField] protected int m_priority = 0;
	[SerializeField] protected string m_ticker_key;

	[SerializeField] protected bool m_ignore_blackout_period = false;
	[SerializeField] protected bool m_ignore_daily_limit = false;
	[SerializeField] protected bool m_ignore_min_hours_between = false;

	string m_save_key_fire_time;

	//-----------------------------------------------
	public bool IsCancelled { get; set; }

	public virtual string AlertTypeId { get { return EnumCache.NOTIFICATION_TYPE[this.NotificationType]; } }

	/// <summary>
	/// The save key is built on first get or set, because NotificationType comes from the subclass.
	/// A notification that was never saved reads back as default(DateTime), which is
	/// DateTime.MinValue. The manager skips that value when it collects fired notifications.
	/// </summary>
	public virtual DateTime FireTime {
		get {
			if (m_save_key_fire_time == null)
			{
				m_save_key_fire_time = SAVE_KEY_NOTIFICATION_PREFIX + EnumCache.NOTIFICATION_TYPE[this.NotificationType] + "FireTime";
			}

			return SaveSystem.get_date(m_save_key_fire_time, default(DateTime));
		}
		set {
			if (m_save_key_fire_time == null)
			{
				m_save_key_fire_time = SAVE_KEY_NOTIFICATION_PREFIX + EnumCache.NOTIFICATION_TYPE[this.NotificationType] + "FireTime";
			}

			SaveSystem.set_date(m_save_key_fire_time, value);
		}
	}

	public int Priority { get { return m_priority; } }

	public virtual string AlertActionText { get { return TickerText; } }
	public virtual string AlertBodyText { get { return TickerText; } }
	public string AlertTitleText { get { return "Tacticz"; } }
	/// <summary>
	/// By default this is localized from m_ticker_key. AlertActionText and AlertBodyText return
	/// this text unless they are overridden too.
	/// </summary>
	public virtual string TickerText { get { return Localization.Get(m_ticker_key, false); } }
	public string IconName { get { return ICON_NAME; } }

	public bool IgnoreBlackoutPeriod { get { return m_ignore_blackout_period; } }
	public bool IgnoreDailyLimit { get { return m_ignore_daily_limit; } }
	public bool IgnoreMinHoursBetween { get { return m_ignore_min_hours_between; } }

	public virtual PlayerResourceChangeData PlayerResource { get { return null; } }

	public string TickerKey { get { return m_ticker_key; } }

	//-----------------------------------------------
	public abstract NotificationType NotificationType { get; }
	public abstract DateTime OriginalFireTime { get; }
	public abstract bool IsSchedulable { get; }
}
