/*
 * Test double whose notification values all come from set rather than from game state, so a test
 * can feed the scheduler chosen due times, priorities and ignore flags. FireTime is the one
 * writable property, so the scheduler's result is read back through it.
 */
using System;

public class GameNotificationUnitTest : GameNotificationBase
{
	/// <summary>
	/// Holds DateTime.MinValue until something assigns FireTime.
	/// </summary>
	private DateTime m_fire_time = new DateTime();
	private string m_alert_action_text;
	private string m_alert_body_text;
	private bool m_is_schedulable;
	private string m_ticker_text;
	private PlayerResourceChangeData m_player_resource;
	/// <summary>
	/// Holds DateTime.MaxValue until set is called.
	/// </summary>
	private DateTime m_original_fire_Time = DateTime.MaxValue;

	public GameNotificationUnitTest()
	{
	}

	/// <summary>
	/// Overwrites every value, including the ignore flags, priority and ticker key declared on
	/// GameNotificationBase. Optional arguments left out reset to null, false or 0 rather than
	/// keeping earlier values.
	/// </summary>
	public void set(DateTime original_fire_Time,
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
		m_original_fire_Time = original_fire_Time;
		m_alert_action_text = alert_action_text;
		m_alert_body_text = alert_body_text;
		m_ignore_blackout_period = ignore_blackout_period;
		m_ignore_daily_limit = ignore_daily_limit;
		m_ignore_min_hours_between = ignore_min_hours_between;
		m_is_schedulable = is_schedulable;
		m_player_resource = player_resource;
		m_priority = priority;
		m_ticker_key = ticker_key;
		m_ticker_text = ticker_text;
	}


	public override DateTime FireTime { get {return m_fire_time;} set {m_fire_time = value;} }
	public override string AlertActionText { get { return m_alert_action_text; } }
	public override string AlertBodyText { get { return m_alert_body_text; } }
	public override bool IsSchedulable { get { return m_is_schedulable; } }
	public override NotificationType NotificationType { get { return NotificationType.UnitTest; } }
	public override DateTime OriginalFireTime { get { return m_original_fire_Time; } }
	public override PlayerResourceChangeData PlayerResource { get{ return m_player_resource; } }
	public override string TickerText { get { return m_ticker_text; } }
}
