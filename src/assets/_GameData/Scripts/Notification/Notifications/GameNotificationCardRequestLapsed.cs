//-----------------------------------------------
public class GameNotificationCardRequestLapsed : GameNotificationBase
{
	const double LAPSE_DAYS = 1.0;

	/// <summary>
	/// Schedulable only while the lapse moment is still ahead. Once a full day has passed since the
	/// cooldown ended, the span is zero or negative and nothing is scheduled.
	/// </summary>
	public override bool IsSchedulable {
		get {
			return
				Main.IsServerDataLoaded &&
				ABVariables.NOTIFICATIONS_LOCAL_REMEMBER_TO_REQUEST.Value &&
				TimeSpanUntilLapse > System.TimeSpan.Zero;
		}
	}

	public override NotificationType NotificationType { get { return NotificationType.CardRequestLapsed; } }
	public override System.DateTime OriginalFireTime {
		get {
			return System.DateTime.Now.Add(TimeSpanUntilLapse);
		}
	}

	public override string TickerText { get { return Localization.Get("NOTIFICATION_ALERT_BODY_TEXT_CARD_REQUEST_LAPSED", false); } }

	public System.TimeSpan TimeSpanUntilLapse {
		get {
			// The lapse moment is one day after the card-request cooldown ends, measured from
			// Main.Date. For example, a cooldown ending at 10:00 with Main.Date at 09:00 gives 25
			// hours. OriginalFireTime adds this span to DateTime.Now.
			return MonoBehaviourSingleton<DonationManager>.Instance.CooldownEndCardRequest.AddDays(LAPSE_DAYS) - Main.Date;
		}
	}
}
