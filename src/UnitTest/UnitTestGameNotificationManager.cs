/*
 * Exercises GameNotificationManager's fire-time scheduling against a fixed clock and fixed
 * settings, using GameNotificationUnitTest components attached to a throwaway GameObject. setup
 * pushes the constants below into the manager singleton, then test_notifications runs each
 * scenario in sequence on the shared m_notifications list. Each scenario adds notifications, calls
 * update_notification_fire_times once, asserts each resulting FireTime by list index and clears
 * the list. Manager settings carry over from one scenario to the next, so a scenario that changes
 * them affects those run after it. The blackout checks call is_in_blackout_period directly.
 */
using UnitTest;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitTestGameNotificationManager : UnitTest.TestCase
{
	/// <summary>
	/// Blackout runs from 23:00 to 08:00 the next morning, wrapping past midnight. When it applies,
	/// test_roll_over expects nothing placed after 20:00 or before 08:00.
	/// </summary>
	const float BLACKOUT_HOURS_START = 23f;
	const float BLACKOUT_HOURS_END = 8f;
	/// <summary>
	/// Six per day. Only test_ignore_min_hours_between packs enough notifications onto one day to
	/// reach it.
	/// </summary>
	const int MAX_PER_DAY = 6;
	/// <summary>
	/// Treated as seconds: test_settings expects a notification due at NOW to fire 35 seconds
	/// later, at 08:00:35.
	/// </summary>
	const float MIN_DELAY = 35;
	/// <summary>
	/// Gap between consecutive fire times, in hours. Four-hour steps from 08:00 give the 08, 12, 16
	/// and 20 o'clock slots asserted in test_roll_over.
	/// </summary>
	const float MIN_HOURS_BETWEEN = 4f;
	/// <summary>
	/// Fixed current time handed to the manager in place of the real clock. It falls exactly on the
	/// blackout end, so each first-day slot starts from 08:00 plus MIN_DELAY.
	/// </summary>
	private static readonly DateTime NOW = new DateTime(2020, 1, 1, 8, 0, 0, DateTimeKind.Local);

	/// <summary>
	/// Host for the notification components. It is created in setup and destroyed in shutdown,
	/// which also destroys any components still attached to it.
	/// </summary>
	private GameObject m_test_object;
	/// <summary>
	/// Notifications of the current scenario, in creation order. Assertions index into this list,
	/// so it must be emptied between scenarios or the indices would point at entries from the
	/// previous scenario.
	/// </summary>
	private List<GameNotificationBase> m_notifications = new List<GameNotificationBase>();


	// NOTE: properties can be defined in:
	// - GameNotificationManager.cs 
	// - GameNotificationManager.asset

	public UnitTestGameNotificationManager()
	{
	}

	/// <summary>
	/// Creates the host object and loads the test settings and clock into the singleton manager.
	/// These values stay in force for every scenario until one of them sets new ones.
	/// </summary>
	public override void setup()
	{
		m_test_object = new GameObject();
		// Argument order is blackout start, blackout end, max per day, min delay, min hours
		// between, then current time. test_settings checks that the first five read back
		// unchanged.
		MonoBehaviourSingleton<GameNotificationManager>.Instance.debug_set_unit_test_settings(BLACKOUT_HOURS_START, BLACKOUT_HOURS_END, MAX_PER_DAY, MIN_DELAY, MIN_HOURS_BETWEEN, NOW);
	}

	public override void shutdown()
	{
		// Destroying the host also removes any notification components a scenario left on it.
		UnityEngine.Object.Destroy(m_test_object);
		m_test_object = null;
	}

	/// <summary>
	/// Only this method carries the test attribute; the scenario methods below run through it.
	/// </summary>
	[UnitTestMethod]
	public void test_notifications()
	{
		// Order matters. test_ignore_daily_limit leaves min hours between at 1, and
		// test_ignore_min_hours_between runs under that value. test_blackout changes the blackout
		// start last, so it disturbs no scheduling scenario.
		test_settings();
		test_roll_over();
		test_ignore_blackout();
		test_ignore_daily_limit();
		test_ignore_min_hours_between();
		test_blackout();
	}

	public void test_settings()
	{
		// The first notification sets every text field, priority 1 and schedulable. The second
		// passes only the due time, so all its other values stay at add_notif's defaults.
		add_notif(NOW, "ALERT_ACTION_TEXT", "ALERT_BODY_TEXT", false, false, false, true, null, 1, "TICKER_KEY", "TICKER_TEXT");
		add_notif(NOW);

		// update
		MonoBehaviourSingleton<GameNotificationManager>.Instance.update_notification_fire_times(m_notifications);

		// check that the settings values have been updated
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.BlackoutHoursStart == UnitTestGameNotificationManager.BLACKOUT_HOURS_START);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.BlackoutHoursEnd == UnitTestGameNotificationManager.BLACKOUT_HOURS_END);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.MaxPerDay == UnitTestGameNotificationManager.MAX_PER_DAY);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.MinDelay == UnitTestGameNotificationManager.MIN_DELAY);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.MinHoursBetween == UnitTestGameNotificationManager.MIN_HOURS_BETWEEN);

		// check the notification setting values
		Assert.isTrue(m_notifications[0].AlertActionText == "ALERT_ACTION_TEXT");
		Assert.isTrue(m_notifications[0].AlertBodyText == "ALERT_BODY_TEXT");
		Assert.isTrue(m_notifications[0].Priority == 1);
		Assert.isTrue(m_notifications[0].TickerKey == "TICKER_KEY");
		Assert.isTrue(m_notifications[0].TickerText == "TICKER_TEXT");
		Assert.isTrue(m_notifications[0].IsSchedulable == true);
		// Due at NOW, it is pushed back by MIN_DELAY, so 08:00:00 becomes 08:00:35.
		Assert.isTrue(m_notifications[0].FireTime == NOW.AddSeconds(UnitTestGameNotificationManager.MIN_DELAY));

		// NOTE: by default all notifications are not schedulable
		Assert.isFalse(m_notifications[1].IsSchedulable == true);

		clear_notifs();
	}

	/// <summary>
	/// Seven schedulable notifications are due at NOW with priorities 1 to 7, and seven more are
	/// due one month later with priorities 7 to 1. Higher priority is placed first. On 1 January
	/// priority 7 gets 08:00:35, then priorities 6, 5 and 4 follow at 12:00:35, 16:00:35 and
	/// 20:00:35. The next slot, 00:00:35, falls in blackout, so priority 3 rolls to 08:00 on 2
	/// January with the 35 seconds dropped, followed by 12:00 and 16:00.
	/// </summary>
	public void test_roll_over()
	{
		// create a below enough notifications to cover all the day-time hours the same number of times
		add_notif(NOW, null, null, false, false, false, true, null, 1);
		add_notif(NOW, null, null, false, false, false, true, null, 2);
		add_notif(NOW, null, null, false, false, false, true, null, 3);
		add_notif(NOW, null, null, false, false, false, true, null, 4);
		add_notif(NOW, null, null, false, false, false, true, null, 5);
		add_notif(NOW, null, null, false, false, false, true, null, 6);
		add_notif(NOW, null, null, false, false, false, true, null, 7);

		// create enough notifications to roll over to the next day(s) a couple of times
		DateTime next_month = NOW.AddMonths(1);
		// One month ahead is already past NOW plus MIN_DELAY, so the February group starts exactly
		// at 08:00 with no delay, unaffected by the January group.
		add_notif(next_month, null, null, false, false, false, true, null, 7);
		add_notif(next_month, null, null, false, false, false, true, null, 6);
		add_notif(next_month, null, null, false, false, false, true, null, 5);
		add_notif(next_month, null, null, false, false, false, true, null, 4);
		add_notif(next_month, null, null, false, false, false, true, null, 3);
		add_notif(next_month, null, null, false, false, false, true, null, 2);
		add_notif(next_month, null, null, false, false, false, true, null, 1);

		MonoBehaviourSingleton<GameNotificationManager>.Instance.update_notification_fire_times(m_notifications);

		// Index 0 holds priority 1, the lowest, so it gets the latest slot.
		Assert.isTrue(m_notifications[0].FireTime == new DateTime(2020, 1, 2, 16, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[1].FireTime == new DateTime(2020, 1, 2, 12, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[2].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local));
		// The 35 seconds from MIN_DELAY carry through every slot on the first day.
		Assert.isTrue(m_notifications[3].FireTime == new DateTime(2020, 1, 1, 20, 0, 35, DateTimeKind.Local));	// previous day
		Assert.isTrue(m_notifications[4].FireTime == new DateTime(2020, 1, 1, 16, 0, 35, DateTimeKind.Local));	// previous day
		Assert.isTrue(m_notifications[5].FireTime == new DateTime(2020, 1, 1, 12, 0, 35, DateTimeKind.Local));	// previous day
		Assert.isTrue(m_notifications[6].FireTime == new DateTime(2020, 1, 1, 8, 0, 35, DateTimeKind.Local));		// previous day

		// Priorities were added in descending order here, so fire times rise with the list index.
		Assert.isTrue(m_notifications[7].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[8].FireTime == new DateTime(2020, 2, 1, 12, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[9].FireTime == new DateTime(2020, 2, 1, 16, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[10].FireTime == new DateTime(2020, 2, 1, 20, 0, 0, DateTimeKind.Local));
		// 20:00 plus four hours lands at midnight, inside blackout, so index 11 moves to 08:00 on
		// 2 February.
		Assert.isTrue(m_notifications[11].FireTime == new DateTime(2020, 2, 2, 8, 0, 0, DateTimeKind.Local));	// next day
		Assert.isTrue(m_notifications[12].FireTime == new DateTime(2020, 2, 2, 12, 0, 0, DateTimeKind.Local));	// next day
		Assert.isTrue(m_notifications[13].FireTime == new DateTime(2020, 2, 2, 16, 0, 0, DateTimeKind.Local));	// next day

		clear_notifs();
	}

	/// <summary>
	/// Uses the same fourteen notifications as test_roll_over but with ignore_blackout_period set,
	/// so the spacing continues through the night. The January slots run every four hours from
	/// 08:00:35 to 08:00:35 the next day, and none is moved to the next morning's 08:00.
	/// </summary>
	public void test_ignore_blackout()
	{
		// create a below enough notifications to cover all the day-time hours the same number of times
		// IGNORE BLACKOUT HOURS
		add_notif(NOW, null, null, true, false, false, true, null, 1);
		add_notif(NOW, null, null, true, false, false, true, null, 2);
		add_notif(NOW, null, null, true, false, false, true, null, 3);
		add_notif(NOW, null, null, true, false, false, true, null, 4);
		add_notif(NOW, null, null, true, false, false, true, null, 5);
		add_notif(NOW, null, null, true, false, false, true, null, 6);
		add_notif(NOW, null, null, true, false, false, true, null, 7);

		// create enough notifications to roll over to the next day(s) a couple of times
		DateTime next_month = NOW.AddMonths(1);
		add_notif(next_month, null, null, true, false, false, true, null, 7);
		add_notif(next_month, null, null, true, false, false, true, null, 6);
		add_notif(next_month, null, null, true, false, false, true, null, 5);
		add_notif(next_month, null, null, true, false, false, true, null, 4);
		add_notif(next_month, null, null, true, false, false, true, null, 3);
		add_notif(next_month, null, null, true, false, false, true, null, 2);
		add_notif(next_month, null, null, true, false, false, true, null, 1);

		MonoBehaviourSingleton<GameNotificationManager>.Instance.update_notification_fire_times(m_notifications);

		// 1 Jan
		Assert.isTrue(m_notifications[0].FireTime == new DateTime(2020, 1, 1, 8, 0, 35, DateTimeKind.Local).AddHours(24));
		Assert.isTrue(m_notifications[1].FireTime == new DateTime(2020, 1, 1, 8, 0, 35, DateTimeKind.Local).AddHours(20));
		Assert.isTrue(m_notifications[2].FireTime == new DateTime(2020, 1, 1, 8, 0, 35, DateTimeKind.Local).AddHours(16));
		Assert.isTrue(m_notifications[3].FireTime == new DateTime(2020, 1, 1, 8, 0, 35, DateTimeKind.Local).AddHours(12));
		Assert.isTrue(m_notifications[4].FireTime == new DateTime(2020, 1, 1, 8, 0, 35, DateTimeKind.Local).AddHours(8));
		Assert.isTrue(m_notifications[5].FireTime == new DateTime(2020, 1, 1, 8, 0, 35, DateTimeKind.Local).AddHours(4));
		// Priority 7, the highest, takes the first slot at NOW plus MIN_DELAY.
		Assert.isTrue(m_notifications[6].FireTime == new DateTime(2020, 1, 1, 8, 0, 35, DateTimeKind.Local));

		// 1 Feb
		Assert.isTrue(m_notifications[7].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[8].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(4));
		Assert.isTrue(m_notifications[9].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(8));
		Assert.isTrue(m_notifications[10].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(12));
		Assert.isTrue(m_notifications[11].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(16));
		Assert.isTrue(m_notifications[12].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(20));
		Assert.isTrue(m_notifications[13].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(24));

		clear_notifs();
	}

	/// <summary>
	/// Sets min hours between to 1 and ignores the daily limit, so seven notifications fit on one
	/// day where MAX_PER_DAY would allow six. Due at 08:00 on 2 January, priority 7 fires at 08:00
	/// and priority 1 at 14:00.
	/// </summary>
	public void test_ignore_daily_limit()
	{
		float sep = 1;	// 1 hour
		// Only the spacing argument differs from setup, and it stays in force after this scenario
		// returns.
		MonoBehaviourSingleton<GameNotificationManager>.Instance.debug_set_unit_test_settings(BLACKOUT_HOURS_START, BLACKOUT_HOURS_END, MAX_PER_DAY, MIN_DELAY, sep, NOW);
		// create a below enough notifications to cover all the day-time hours the same number of times
		DateTime tomorrow = NOW.AddDays(1);
		add_notif(tomorrow, null, null, false, true, false, true, null, 1);
		add_notif(tomorrow, null, null, false, true, false, true, null, 2);
		add_notif(tomorrow, null, null, false, true, false, true, null, 3);
		add_notif(tomorrow, null, null, false, true, false, true, null, 4);
		add_notif(tomorrow, null, null, false, true, false, true, null, 5);
		add_notif(tomorrow, null, null, false, true, false, true, null, 6);
		add_notif(tomorrow, null, null, false, true, false, true, null, 7);

		DateTime next_month = NOW.AddMonths(1);
		add_notif(next_month, null, null, false, true, false, true, null, 7);
		add_notif(next_month, null, null, false, true, false, true, null, 6);
		add_notif(next_month, null, null, false, true, false, true, null, 5);
		add_notif(next_month, null, null, false, true, false, true, null, 4);
		add_notif(next_month, null, null, false, true, false, true, null, 3);
		add_notif(next_month, null, null, false, true, false, true, null, 2);
		add_notif(next_month, null, null, false, true, false, true, null, 1);

		MonoBehaviourSingleton<GameNotificationManager>.Instance.update_notification_fire_times(m_notifications);

		// 2 Jan
		Assert.isTrue(m_notifications[0].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local).AddHours(sep * 6));
		Assert.isTrue(m_notifications[1].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local).AddHours(sep * 5));
		Assert.isTrue(m_notifications[2].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local).AddHours(sep * 4));
		Assert.isTrue(m_notifications[3].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local).AddHours(sep * 3));
		Assert.isTrue(m_notifications[4].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local).AddHours(sep * 2));
		Assert.isTrue(m_notifications[5].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local).AddHours(sep));
		// Priority 7 fires at its due time, since 08:00 on 2 January is already past NOW plus
		// MIN_DELAY and outside blackout.
		Assert.isTrue(m_notifications[6].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local));

		// 1 Feb
		Assert.isTrue(m_notifications[7].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[8].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(sep));
		Assert.isTrue(m_notifications[9].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(sep * 2));
		Assert.isTrue(m_notifications[10].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(sep * 3));
		Assert.isTrue(m_notifications[11].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(sep * 4));
		Assert.isTrue(m_notifications[12].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(sep * 5));
		Assert.isTrue(m_notifications[13].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local).AddHours(sep * 6));

		clear_notifs();
	}

	/// <summary>
	/// Ignoring min hours between lets every notification keep its due time, but the daily limit of
	/// six still holds. On 2 January priorities 2 to 7 all fire at 08:00, and priority 1, the
	/// seventh, moves to 08:00 on 3 January.
	/// </summary>
	public void test_ignore_min_hours_between()
	{
		// create a below enough notifications to cover all the day-time hours the same number of times
		DateTime tomorrow = NOW.AddDays(1);
		add_notif(tomorrow, null, null, false, false, true, true, null, 1);
		add_notif(tomorrow, null, null, false, false, true, true, null, 2);
		add_notif(tomorrow, null, null, false, false, true, true, null, 3);
		add_notif(tomorrow, null, null, false, false, true, true, null, 4);
		add_notif(tomorrow, null, null, false, false, true, true, null, 5);
		add_notif(tomorrow, null, null, false, false, true, true, null, 6);
		add_notif(tomorrow, null, null, false, false, true, true, null, 7);

		DateTime next_month = NOW.AddMonths(1);
		add_notif(next_month, null, null, false, false, true, true, null, 7);
		add_notif(next_month, null, null, false, false, true, true, null, 6);
		add_notif(next_month, null, null, false, false, true, true, null, 5);
		add_notif(next_month, null, null, false, false, true, true, null, 4);
		add_notif(next_month, null, null, false, false, true, true, null, 3);
		add_notif(next_month, null, null, false, false, true, true, null, 2);
		add_notif(next_month, null, null, false, false, true, true, null, 1);

		MonoBehaviourSingleton<GameNotificationManager>.Instance.update_notification_fire_times(m_notifications);

		// 2 Jan
		// NOTE: these will stack up on the same time as they all get moved forward by the
		// same amount.
		Assert.isTrue(m_notifications[0].FireTime == new DateTime(2020, 1, 3, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[1].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[2].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[3].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[4].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[5].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[6].FireTime == new DateTime(2020, 1, 2, 8, 0, 0, DateTimeKind.Local));

		// 1 Feb
		Assert.isTrue(m_notifications[7].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[8].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[9].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[10].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[11].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local));
		Assert.isTrue(m_notifications[12].FireTime == new DateTime(2020, 2, 1, 8, 0, 0, DateTimeKind.Local));
		// Index 13 is priority 1 here, the seventh of the day, so it moves to the next morning's
		// blackout end.
		Assert.isTrue(m_notifications[13].FireTime == new DateTime(2020, 2, 2, 8, 0, 0, DateTimeKind.Local));

		clear_notifs();
	}

	/// <summary>
	/// Moves the blackout start to fractional hours and checks is_in_blackout_period to the second:
	/// 23.9 hours is 23:54 and 23.1 hours is 23:06. The boundary instant itself counts as blackout,
	/// while one second earlier does not.
	/// </summary>
	public void test_blackout()
	{
		// 23:54 is start of blackout period
		MonoBehaviourSingleton<GameNotificationManager>.Instance.debug_set_unit_test_settings(23.9f, BLACKOUT_HOURS_END, MAX_PER_DAY, MIN_DELAY, MIN_HOURS_BETWEEN, NOW);

		// The fixed-time checks must still pass under the new start, since 23:59:59 is after both
		// 23:54 and 23:06.
		test_blackout_period();

		// One second before 23:54:00 is still outside blackout.
		DateTime time = new DateTime(2018, 6, 28, 23, 53, 59, DateTimeKind.Local);
		Assert.isFalse(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		// The boundary is inclusive.
		time = new DateTime(2018, 6, 28, 23, 54, 00, DateTimeKind.Local);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		time = new DateTime(2018, 6, 28, 23, 54, 01, DateTimeKind.Local);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));

		// 23:06 is start of blackout period
		MonoBehaviourSingleton<GameNotificationManager>.Instance.debug_set_unit_test_settings(23.1f, BLACKOUT_HOURS_END, MAX_PER_DAY, MIN_DELAY, MIN_HOURS_BETWEEN, NOW);
		test_blackout_period();

		// 23:05:59 is one second early; 23:06:00 and later are inside.
		time = new DateTime(2018, 6, 28, 23, 5, 59, DateTimeKind.Local);
		Assert.isFalse(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		time = new DateTime(2018, 6, 28, 23, 6, 00, DateTimeKind.Local);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		time = new DateTime(2018, 6, 28, 23, 6, 01, DateTimeKind.Local);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
	}

	/// <summary>
	/// Checks two evening times well before the blackout and one just before midnight, each built
	/// with Local, Unspecified and Utc kinds. The assertions expect the same answer for every kind,
	/// so the result must not depend on DateTimeKind.
	/// </summary>
	public void test_blackout_period()
	{
		// 19:20 NOT BLACKOUT
		DateTime time = new DateTime(2018, 6, 28, 19, 20, 00, DateTimeKind.Local);
		Assert.isFalse(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		// The Unspecified and Utc forms of the same clock time must give the same result as the
		// Local form.
		time = new DateTime(2018, 6, 28, 19, 20, 00, DateTimeKind.Unspecified);
		Assert.isFalse(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		time = new DateTime(2018, 6, 28, 19, 20, 00, DateTimeKind.Utc);
		Assert.isFalse(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		// 18:20 NOT BLACKOUT
		time = new DateTime(2018, 6, 28, 18, 20, 00, DateTimeKind.Local);
		Assert.isFalse(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		time = new DateTime(2018, 6, 28, 18, 20, 00, DateTimeKind.Unspecified);
		Assert.isFalse(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		time = new DateTime(2018, 6, 28, 18, 20, 00, DateTimeKind.Utc);
		Assert.isFalse(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		// 23:59:59 BLACKOUT
		time = new DateTime(2018, 6, 28, 23, 59, 59, DateTimeKind.Local);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		time = new DateTime(2018, 6, 28, 23, 59, 59, DateTimeKind.Unspecified);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
		time = new DateTime(2018, 6, 28, 23, 59, 59, DateTimeKind.Utc);
		Assert.isTrue(MonoBehaviourSingleton<GameNotificationManager>.Instance.is_in_blackout_period(time));
	}

	// Creates a notification configured for this unit test class.
	private void add_notif(DateTime original_fire_Time,
						   string alert_action_text=null,
						   string alert_body_text=null,
						   bool ignore_blackout_period=false,
						   bool ignore_daily_limit=false,
						   bool ignore_min_hours_between=false,
						   bool is_schedulable=false,
						   PlayerResourceChangeData player_resource=null,
						   int priority=0,
						   string ticker_key=null,
						   string ticker_text=null)
	{
		// AddComponent attaches the notification to m_test_object, so destroying the host destroys
		// it too.
		GameNotificationUnitTest notif = m_test_object.AddComponent<GameNotificationUnitTest>();
		// Added before set, so list order is creation order, which the assertions index by.
		m_notifications.Add(notif);
		// Until set runs, the component reports DateTime.MaxValue as its due time and is not
		// schedulable.
		notif.set(original_fire_Time, alert_action_text, alert_body_text, ignore_blackout_period,
				  ignore_daily_limit, ignore_min_hours_between, is_schedulable, player_resource,
				  priority, ticker_key, ticker_text);
	}

	// destroys all the notifications
	private void clear_notifs()
	{
		// Destroys each notification component while the list still references it. The list is
		// then emptied so the next scenario's indices start at 0.
		for (int i = m_notifications.Count - 1; i >= 0; --i)
		{
			UnityEngine.Object.Destroy(m_notifications[i]);
		}
		m_notifications.Clear();
	}

}
