//-----------------------------------------------
public class GameNotificationOfferWallEventStarted : GameNotificationBase
{
	public override bool IsSchedulable {
		get {
			ProductOfferWall offer_wall = MonoBehaviourSingleton<ProductManager>.Instance.ProductOfferWall;

			// Only notify if there's an event coming up and it isn't already running
			return offer_wall != null && !MonoBehaviourSingleton<ProductManager>.Instance.IsOfferWallEventVisible;
		}
	}

	public override NotificationType NotificationType { get { return NotificationType.ShopOfferWallEventStarted; } }
	public override System.DateTime OriginalFireTime {
		get {
			ProductOfferWall offer_wall = MonoBehaviourSingleton<ProductManager>.Instance.ProductOfferWall;
			// The difference between OfferWallEventStartTime and Main.CurrentTime is added as
			// seconds to local time. For example, a start 7200 ahead fires two hours from now.
			// offer_wall must be non-null here, which IsSchedulable checks first.
			return System.DateTime.Now.AddSeconds(offer_wall.OfferWallEventStartTime - Main.CurrentTime);
		}
	}

	public override string TickerText { get { return Localization.Get("NOTIFICATION_ALERT_BODY_TEXT_OFFERWALL_EVENT_STARTED", false); } }
}
