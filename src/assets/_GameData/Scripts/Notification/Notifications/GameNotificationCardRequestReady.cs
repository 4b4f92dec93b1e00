//-----------------------------------------------
public class GameNotificationCardRequestReady : GameNotificationBase
{
	/// <summary>
	/// Schedulable only while a card-request cooldown still has time left, so the fire time lands
	/// when the cooldown runs out.
	/// </summary>
	public override bool IsSchedulable {
		get {
			return
				Main.IsServerDataLoaded &&
				ABVariables.NOTIFICATIONS_LOCAL_CARD_REQUEST_AVAILABLE.Value &&
				MonoBehaviourSingleton<DonationManager>.Instance.RemainingCooldownCardRequest > 0;
		}
	}

	public override NotificationType NotificationType { get { return NotificationType.CardRequestAvailable; } }
	/// <summary>
	/// RemainingCooldownCardRequest is treated as seconds and added to local time. For example,
	/// 3600 fires one hour from now.
	/// </summary>
	public override System.DateTime OriginalFireTime { get { return System.DateTime.Now.AddSeconds(MonoBehaviourSingleton<DonationManager>.Instance.RemainingCooldownCardRequest); } }

	public override string TickerText { get { return Localization.Get("NOTIFICATION_ALERT_BODY_TEXT_CARD_REQUEST_AVAILABLE", false); } }
}
