/*
 * Schedules the notification components found under this object and records which ones have fired
 * since the last check. update_notification_fire_times starts from each schedulable notification's
 * natural time and pushes it at least MinDelay seconds out and past the blackout window. It then
 * buckets notifications by day offset from Now, applying the daily cap and minimum spacing and
 * repeating while the spacing pass has to clamp a time out of blackout. Fire times are saved
 * through each notification's FireTime. On setup and on every application resume,
 * on_game_notifications_fired collects notifications whose saved time falls between the last
 * processed date and Now, then raises an event. Tuning values come from AB variables, except
 * during unit tests, when the fields set by debug_set_unit_test_settings are used.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Debug = UnityEngine.Debug;

//-----------------------------------------------
public class GameNotificationManager : MonoBehaviourSingleton<GameNotificationManager>
{
	/// <summary>
	/// Holds the Now of the last on_game_notifications_fired call. Notifications due before it were
	/// already reported.
	/// </summary>
	const string SAVE_KEY_DATE_NOTIFICATIONS_PROCESSED = "GameNotificationManager::DateNotificationsProcessed";

	/// <summary>
	/// Raised after each collection pass, once PreviousNotificationsFired and
	/// TimeSinceNotificationsFired have been updated.
	/// </summary>
	public static event System.Action on_game_notifications_fired_event;
	/// <summary>
	/// Raised by process_notification_coroutine after any reward has been granted.
	/// </summary>
	public static event System.Action<GameNotificationBase> on_game_notification_processed_event;
	public static event System.Action<PushNotificationType> on_push_notification_processed_event;

    /// <summary>
    /// Filled in Awake from child components. Every method that reads it must run after Awake.
    /// </summary>
    List<GameNotificationBase> m_notifications;
    /// <summary>
    /// Rebuilt in place by on_game_notifications_fired. PreviousNotificationsFired returns this
    /// same list instance.
    /// </summary>
    List<GameNotificationBase> m_previous_notifications_fired = new List<GameNotificationBase>();

	/// <summary>
	/// Unit-test defaults for the tuning properties below. These are hours of the local day, so 23
	/// to 8 is a window that crosses midnight.
	/// </summary>
	float m_blackout_hours_start = 23f;
	float m_blackout_hours_end = 8f;

	int m_max_per_day = 6;

	float m_min_delay = 35f;
	float m_min_hours_between = 4f;

	/// <summary>
	/// Read only while Main.IsRunningUnitTests is true, so tests run against a fixed clock.
	/// </summary>
	DateTime m_now = new DateTime();

	/// <summary>
	/// Set when a scheduling pass finishes outside tests, and cleared by the zero-delay
	/// GameHelper.wait_to_call callback queued at that point. Until then, further calls return
	/// early.
	/// </summary>
	bool m_updated;

	//-----------------------------------------------
	public TimeSpan TimeSinceNotificationsFired { get; private set; }

	/// <summary>
	/// Each tuning property returns the test field while unit tests run and the AB variable
	/// otherwise.
	/// </summary>
	public float BlackoutHoursStart { get { return Main.IsRunningUnitTests ? m_blackout_hours_start : ABVariables.NOTIFICATIONS_LOCAL_BLACKOUT_HOURS_START.Value; } }
	public float BlackoutHoursEnd { get { return Main.IsRunningUnitTests ? m_blackout_hours_end : ABVariables.NOTIFICATIONS_LOCAL_BLACKOUT_HOURS_END.Value; } }

	public int MaxPerDay { get { return Main.IsRunningUnitTests ? m_max_per_day : ABVariables.NOTIFICATIONS_LOCAL_MAX_PER_DAY.Value; } }

	public float MinDelay { get { return Main.IsRunningUnitTests ? m_min_delay : ABVariables.NOTIFICATIONS_LOCAL_MIN_DELAY.Value; } }
	public float MinHoursBetween { get { return Main.IsRunningUnitTests ? m_min_hours_between : ABVariables.NOTIFICATIONS_LOCAL_MIN_HOURS_BETWEEN.Value; } }

	public DateTime Now { get { return Main.IsRunningUnitTests ? m_now : System.DateTime.Now; } }
    public List<GameNotificationBase> PreviousNotificationsFired { get { return m_previous_notifications_fired; } }

    DateTime DateNotificationsProcessed {
		get { return SaveSystem.get_date(SAVE_KEY_DATE_NOTIFICATIONS_PROCESSED, default(DateTime)); }
		set { SaveSystem.set_date(SAVE_KEY_DATE_NOTIFICATIONS_PROCESSED, value); }
	}

	/// <summary>
	/// Sorts by ascending fire time, with higher priority first when times are equal. For example,
	/// two notifications at 10:00 with priorities 1 and 3 sort as 3 then 1. FireTime is read from
	/// SaveSystem on every comparison.
	/// </summary>
	static int compare_notifications_by_fire_time(GameNotificationBase notif_a, GameNotificationBase notif_b)
	{
		if (notif_a.FireTime == notif_b.FireTime)
		{
			return notif_b.Priority.CompareTo(notif_a.Priority);
		}

		return System.DateTime.Compare(notif_a.FireTime, notif_b.FireTime);
	}

	/// <summary>
	/// Sorts by descending priority, then by earlier fire time. It is used only when building the
	/// debug listing.
	/// </summary>
	static int compare_notifications_by_priority(GameNotificationBase notif_a, GameNotificationBase notif_b)
	{
		if (notif_b.Priority == notif_a.Priority)
		{
			return System.DateTime.Compare(notif_a.FireTime, notif_b.FireTime);
		}

		return notif_b.Priority.CompareTo(notif_a.Priority);
	}

	//-----------------------------------------------
	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public void debug_set_unit_test_settings(float blackout_hours_start, float blackout_hours_end, int max_per_day, float min_delay, float min_hours_between, System.DateTime now)
	{
		// The values are read back only while Main.IsRunningUnitTests is true. Because of the
		// Conditional attributes, calls to this method are removed from builds that define neither
		// DEBUG nor UNITY_EDITOR.
		m_blackout_hours_start = blackout_hours_start;
		m_blackout_hours_end = blackout_hours_end;
		m_max_per_day = max_per_day;
		m_min_delay = min_delay;
		m_min_hours_between = min_hours_between;
		m_now = now;
	}

	//-----------------------------------------------
	public void setup()
	{
		// Awake also subscribes this handler. Removing it before adding keeps exactly one
		// subscription; without the removal, each resume would be handled twice.
		SessionManager.OnApplicationResumeEvent -= on_application_resume_listener;
		SessionManager.OnApplicationResumeEvent += on_application_resume_listener;

		// Checks at once for notifications that fired while the app was not running.
		on_game_notifications_fired();
	}

	//-----------------------------------------------
	public bool is_in_blackout_period(DateTime date)
	{
		// Only the time of day counts. For example, 23:30 gives 23.5, which is past a 23 start,
		// and 07:59 gives about 7.98, before an 8 end, so both are in blackout, while 08:00 is
		// not. The OR test fits a window that crosses midnight, with the start hour later than the
		// end hour.
		TimeSpan time_span = new TimeSpan(date.Hour, date.Minute, date.Second);
		float hours = (float)time_span.TotalHours;

		// Equals makes the exact start hour part of the blackout; the exact end hour is outside
		// it.
		return Equals(hours, BlackoutHoursStart) || hours > BlackoutHoursStart || hours < BlackoutHoursEnd;
	}

	//-----------------------------------------------
	public void check_for_push_notifications()
	{
	}

	//-----------------------------------------------
	public void update_notification_fire_times(List<GameNotificationBase> notifications)
    {
		// Outside tests, a call made before the queued reset clears m_updated does nothing.
		if (!Main.IsRunningUnitTests && m_updated)
		{
			return;
		}

		List<GameNotificationBase> notifications_to_schedule = new List<GameNotificationBase>(notifications.Count);
		for (int i = 0; i < notifications.Count; ++i)
        {
			GameNotificationBase notification = notifications[i];
			// Notifications that are not schedulable keep their saved FireTime and IsCancelled
			// flag unchanged.
			if (!notification.IsSchedulable)
			{
				continue;
			}

			// A subclass returns DateTime.MaxValue when there is nothing to wait for, so the
			// notification is marked cancelled instead of being scheduled.
			if (notification.OriginalFireTime == System.DateTime.MaxValue)
			{
				notification.IsCancelled = true;
			}
			else
			{
				// The natural time is saved first; the passes below then adjust it in place.
				notification.FireTime = notification.OriginalFireTime;
				notifications_to_schedule.Add(notification);
			}
		}

		notifications_to_schedule.Sort(compare_notifications_by_fire_time);

		// The earliest allowed time. For example, Now 22:59:40 plus a 35-second MinDelay is
		// 23:00:15. That is in blackout, so blackout_fire_time becomes 08:00 the next day.
		DateTime minimum_fire_time = Now.AddSeconds(MinDelay);
		DateTime blackout_fire_time = clamp_around_blackout_period(minimum_fire_time);

		for (int i = 0; i < notifications_to_schedule.Count; ++i)
		{
			GameNotificationBase notification = notifications_to_schedule[i];
			// Only notifications due before the minimum are moved here. Later ones that fall in
			// blackout are clamped at the end of check_hour_limits.
			if (notification.FireTime < minimum_fire_time)
			{
				if (!notification.IgnoreBlackoutPeriod && is_in_blackout_period(minimum_fire_time))
				{
					notification.FireTime = blackout_fire_time;
				}
				else
				{
					notification.FireTime = minimum_fire_time;
				}
			}
		}

		bool changes_were_made = false;

		// Each key is the whole number of days between the floored fire time and the floored Now.
		// 0 means today and 1 means tomorrow.
		Dictionary<int, List<GameNotificationBase>> notifications_per_day = new Dictionary<int, List<GameNotificationBase>>(notifications_to_schedule.Count);

		// Buckets are rebuilt on every pass because the cap and spacing passes can move
		// notifications to other days.
		do
		{
			notifications_per_day.Clear();
			for (int i = 0; i < notifications_to_schedule.Count; ++i)
			{
				GameNotificationBase notification = notifications_to_schedule[i];

				int day_index = (int)(notification.FireTime.floor_to_day() - Now.floor_to_day()).TotalDays;

				if (!notifications_per_day.ContainsKey(day_index))
				{
					notifications_per_day[day_index] = new List<GameNotificationBase>(10);
				}

				notifications_per_day[day_index].Add(notification);
			}

			changes_were_made = false;

			// The daily cap runs before spacing. Only check_hour_limits' result decides whether
			// another pass runs.
			check_daily_limit(notifications_per_day);
			changes_were_made = check_hour_limits(notifications_per_day);

		} while (changes_were_made);

		if (!Main.IsRunningUnitTests)
		{
			m_updated = true;
			// Queues the callback that clears m_updated and reopens the guard at the top of this
			// method.
			GameHelper.wait_to_call(this, () => { m_updated = false; }, 0f, false);

			if (Debug.isDebugBuild)
			{
				// Debug builds format every notification twice, first sorted by fire time and then
				// by priority. Non-schedulable and cancelled notifications are included.
				List<GameNotificationBase> debug_notifications = new List<GameNotificationBase>(notifications);

				for (int i = 0; i < 2; ++i)
				{
                    string sort_type = null;
                    if (i == 0)
                    {
                        debug_notifications.Sort(compare_notifications_by_fire_time);
                        sort_type = "FireTime";
                    }
                    else if (i == 1)
                    {
                        debug_notifications.Sort(compare_notifications_by_priority);
                        sort_type = "Priority";
                    }

                    System.Text.StringBuilder log_message = new System.Text.StringBuilder(100);
                    log_message.AppendLine(string.Format("GameNotificationManager: {0} Notifications Scheduled ({1}), Sort by {2}",
                        notifications_to_schedule.Count, Now, sort_type));
					

					for (int j = 0; j < debug_notifications.Count; ++j)
					{
						GameNotificationBase notification = debug_notifications[j];

                        log_message.Append(string.Format("{0} Schedulable: {1} | Cancelled: {2}",
                            notification.NotificationType, notification.IsSchedulable, notification.IsCancelled));

						if (notification.IsSchedulable && !notification.IsCancelled)
						{
							// Shows SAME when the fire time and the natural time match once
							// milliseconds are trimmed, so only adjusted times print in full.
							string str_original_fire_time = System.DateTime.Equals(notification.FireTime.trim_milliseconds(), notification.OriginalFireTime.trim_milliseconds()) ? "SAME" : notification.OriginalFireTime.ToString();
                            log_message.Append(string.Format(", FireTime: {0}, OriginalFireTime: {1}",
                                notification.FireTime, str_original_fire_time));
						}

						log_message.Append("\n");
					}
				}
			}
		}
	}
    

	//-----------------------------------------------
	public GameNotificationBase get_notification(NotificationType type, bool update_fire_times = false)
	{
		// Can reschedule first. Returns the first notification of the given type, or null if there
		// is none.
		if (update_fire_times)
		{
			update_notification_fire_times(m_notifications);
		}

		return m_notifications.FirstOrDefault(x => x.NotificationType == type);
	}

	//-----------------------------------------------
	public void process_notification(NotificationType type, Hashtable custom_data)
	{
		GameNotificationBase notif = get_notification(type);
		// The reward and the event are handled in a coroutine started on this component.
		StartCoroutine(process_notification_coroutine(notif));
	}

	//-----------------------------------------------
	System.Collections.IEnumerator process_notification_coroutine(GameNotificationBase notif)
	{
		// Waits one frame before granting anything.
		yield return null;

		Dictionary<PlayerResourceType, int> rewards_earned = new Dictionary<PlayerResourceType, int>();

		if (notif == null)
			yield break;

		// A reward is granted only for a valid resource type with a positive amount. When a type
		// repeats, the larger amount is kept.
		if (notif.PlayerResource != null && notif.PlayerResource.PlayerResourceType != PlayerResourceType.Invalid && notif.PlayerResource.Amount > 0)
		{
			int amount = 0;
			if (rewards_earned.TryGetValue(notif.PlayerResource.PlayerResourceType, out amount))
			{
				if (notif.PlayerResource.Amount > amount)
				{
					rewards_earned[notif.PlayerResource.PlayerResourceType] = notif.PlayerResource.Amount;
				}
			}
			else
			{
				rewards_earned[notif.PlayerResource.PlayerResourceType] = notif.PlayerResource.Amount;
			}
		}

		foreach (KeyValuePair<PlayerResourceType, int> pair in rewards_earned)
		{
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(
				pair.Key,
				pair.Value,
				PlayerResourceSource.Notifications);
		}

		// Raised even when no reward was granted, as long as a notification was found.
		if (on_game_notification_processed_event != null)
		{
			on_game_notification_processed_event(notif);
		}
	}

	//-----------------------------------------------
	DateTime clamp_around_blackout_period(DateTime date)
    {
        // Moves a blackout time to the next blackout end. For example, 23:30 on day D first
        // becomes 08:00 on D, which is earlier, so a day is added to give 08:00 on D+1. 03:00 on D
        // becomes 08:00 on D directly. Times outside blackout come back unchanged.
        if (is_in_blackout_period(date))
        {
            DateTime blackout_fire_time = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, date.Kind).AddHours(BlackoutHoursEnd);
            if (blackout_fire_time < date)
            {
                blackout_fire_time = blackout_fire_time.AddDays(1);
            }

            return blackout_fire_time;
        }

        return date;
    }

    //-----------------------------------------------
    void check_daily_limit(Dictionary<int, List<GameNotificationBase>> notifications_per_day)
    {
        // Pushes notifications beyond MaxPerDay on any day to the following day, starting with the
        // latest and skipping those that ignore the limit. After each move it starts again from
        // the earliest day, so a pushed notification counts against the next day's cap.
        bool changes_were_made = false;
		List<int> keys = null;

        do
        {
            changes_were_made = false;

			keys = notifications_per_day.Keys.ToList();
			// Days are walked in ascending order so that overflow cascades forward.
			keys.Sort((int x, int y) => { return x.CompareTo(y); });

			for (int k = 0; k < keys.Count; ++k)
			{
				List<GameNotificationBase> notifications = notifications_per_day[keys[k]];
				notifications.Sort(compare_notifications_by_fire_time);

				// Walks from the latest notification down to index 1, so the earliest notification
				// of a day never moves. For example, with MaxPerDay 6 and 8 on one day, index 7
				// moves first, the restart moves the next one, and this stops once 6 remain.
				for (int n = notifications.Count - 1; n >= 1 && notifications.Count >= MaxPerDay; --n)
				{
					if (notifications.Count <= MaxPerDay)
					{
						break;
					}

					GameNotificationBase notification = notifications[n];

					if (notification.IgnoreDailyLimit)
					{
						continue;
					}

					// One day later at the same time. Unless blackout is ignored, this snaps to
					// that next day's midnight plus BlackoutHoursEnd, so 21:00 on D goes to 08:00
					// on D+1.
					DateTime next_day_at_8 = notification.FireTime.AddDays(1.0);
                    DateTime new_fire_time = notification.IgnoreBlackoutPeriod ? next_day_at_8 : new DateTime(next_day_at_8.Year, next_day_at_8.Month, next_day_at_8.Day, 0, 0, 0, 0, next_day_at_8.Kind).AddHours(BlackoutHoursEnd);

                    bool date_index_change = set_new_fire_time(notifications_per_day, notification, new_fire_time);
                    // Stops after the first move to another day, because the list being walked has
                    // just changed. Keys and sort order are rebuilt before continuing.
                    if (!changes_were_made && date_index_change)
                    {
                        changes_were_made = true;
                        break;
                    }
                }

				if (changes_were_made)
				{
					break;
				}
            }
        } while (changes_were_made);
    }

    //-----------------------------------------------
    bool set_new_fire_time(Dictionary<int, List<GameNotificationBase>> notifications_per_day, GameNotificationBase notification, System.DateTime new_date)
    {
        // Saves the new time. When the day of the month differs, it also moves the notification
        // from its old bucket to the new one and returns true. The notification's current fire
        // time must map to an existing bucket, or the dictionary indexer throws.
        bool date_change = false;
        if (notification.FireTime.Day != new_date.Day)
        {
            int old_day_index = (int)(notification.FireTime.floor_to_day() - Now.floor_to_day()).TotalDays;
            int new_day_index = (int)(new_date.floor_to_day() - Now.floor_to_day()).TotalDays;

            notifications_per_day[old_day_index].Remove(notification);

            if (!notifications_per_day.ContainsKey(new_day_index))
            {
                notifications_per_day[new_day_index] = new List<GameNotificationBase>();
            }

            notifications_per_day[new_day_index].Add(notification);
            date_change = true;
        }

        notification.FireTime = new_date;
        return date_change;
    }

    //-----------------------------------------------
    bool check_hour_limits(Dictionary<int, List<GameNotificationBase>> notifications_per_day)
    {
        // Spaces notifications within each day at least MinHoursBetween apart, then moves any that
        // land in blackout out of it. The key list is taken once, so buckets created during this
        // call are not visited until the caller's next pass.
        bool notifications_per_day_changed = false;
        List<int> keys = notifications_per_day.Keys.ToList();
        keys.Sort((int x, int y) => { return x.CompareTo(y); });

        do
        {
            notifications_per_day_changed = false;

            for (int k = 0; k < keys.Count; ++k)
            {
                List<GameNotificationBase> notifications = notifications_per_day[keys[k]];
                notifications.Sort(compare_notifications_by_fire_time);

                for (int n = 1; n < notifications.Count; ++n)
                {
                    GameNotificationBase notification = notifications[n];
                    GameNotificationBase prev_notification = notifications[n - 1];

                    // When two notifications share a time and neither ignores spacing, the later
                    // one in sort order, which has lower or equal priority, is pushed
                    // MinHoursBetween later. For example, at 10:00 with priorities 2 and 1 and 4
                    // hours between, priority 1 moves to 14:00.
                    if (notification.FireTime == prev_notification.FireTime && !notification.IgnoreMinHoursBetween && !prev_notification.IgnoreMinHoursBetween)
                    {
                        if (notification.Priority > prev_notification.Priority || (notification.IgnoreMinHoursBetween && !prev_notification.IgnoreMinHoursBetween))
                        {
                            set_new_fire_time(notifications_per_day, prev_notification, prev_notification.FireTime.AddHours(MinHoursBetween));
                            notifications_per_day_changed = true;
                        }
                        else if (!notification.IgnoreMinHoursBetween)
                        {
                            set_new_fire_time(notifications_per_day, notification, notification.FireTime.AddHours(MinHoursBetween));
                            notifications_per_day_changed = true;
                        }

                        if (notifications_per_day_changed)
                        {
                            // Skips the spacing check below for this pair. The day is sorted again
                            // on the next do-while pass.
                            continue;
                        }
                    }

                    // A notification at or within MinHoursBetween of the previous one is moved to
                    // the previous time plus MinHoursBetween. For example, 10:00 then 12:00 with 4
                    // hours between gives 14:00.
                    DateTime min_notify_time = prev_notification.FireTime.AddHours(MinHoursBetween);
                    if (!notification.IgnoreMinHoursBetween && notification.FireTime <= min_notify_time)
                    {
                        notification.FireTime = min_notify_time;
                        // No change to keys, so no need to set new_fire_time
                    }
                }
            }
        } while (notifications_per_day_changed);


        // Clamp any fire times that are in the blackout period out of blackout period, skipping any that are set to ignore.
        bool notifications_change = false;
        for (int k = 0; k < keys.Count; ++k)
        {
            List<GameNotificationBase> notifications = notifications_per_day[keys[k]];
            for (int n = 0; n < notifications.Count; ++n)
            {
                GameNotificationBase notification = notifications[n];
                if (!notification.IgnoreBlackoutPeriod && is_in_blackout_period(notification.FireTime))
                {
                    set_new_fire_time(notifications_per_day, notification, clamp_around_blackout_period(notification.FireTime));
					notifications_change = true;
                }
            }
        }

        // Only blackout clamps are reported. Spacing changes alone return false, so the caller
        // stops.
        return notifications_change;
    }

    //-----------------------------------------------
    public void on_game_notifications_fired()
    {
        // Collects notifications whose saved fire time lies in the range from
        // DateNotificationsProcessed up to, but not including, Now, skipping cancelled, unset
        // (MinValue) and MaxValue ones. For example, with the last processed time at 09:00 and Now
        // at 15:00, a 12:00 notification is collected but 08:00 and 16:00 are not.
        m_previous_notifications_fired.Clear();

        foreach (GameNotificationBase notification in m_notifications)
        {
            if (notification.IsCancelled)
                continue;

            if (notification.FireTime == System.DateTime.MinValue)
                continue;

            if (notification.FireTime == System.DateTime.MaxValue)
                continue;

			if (notification.FireTime < DateNotificationsProcessed)
				continue;

            if (notification.FireTime >= Now)
                continue;

            m_previous_notifications_fired.Add(notification);
        }

		// On the first run the save holds default(DateTime), so the elapsed time is reported as
		// TimeSpan.MaxValue.
		if (DateNotificationsProcessed == System.DateTime.MinValue)
		{
			TimeSinceNotificationsFired = System.TimeSpan.MaxValue;
		}
		else
		{
			TimeSinceNotificationsFired = Now - DateNotificationsProcessed;
		}

		// Saved before the event is raised, so the next call only collects notifications due at or
		// after this moment.
		DateNotificationsProcessed = Now;

		if (on_game_notifications_fired_event != null)
		{
			on_game_notifications_fired_event();
		}
    }

    //-----------------------------------------------
    void on_application_resume_listener(bool is_new_session_on_return)
    {
        check_for_push_notifications();
        on_game_notifications_fired();
    }

    //-----------------------------------------------
    void Awake()
    {
        // Registers the singleton, then gathers notification components from this object and, by
        // GetComponentsInChildren's default, its active children.
        MonoBehaviourSingleton<GameNotificationManager>.Instance = this;

        m_notifications = new List<GameNotificationBase>(GetComponentsInChildren<GameNotificationBase>());
        // setup removes this subscription before adding its own, so the handler stays registered
        // once.
        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
    }
}
