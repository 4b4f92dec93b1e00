/*
 * Notification for the shop video offer type that is never schedulable and reports
 * DateTime.MaxValue as its fire time. Only its type and localized ticker text carry data.
 */
using System;

public class GameNotificationShopVideoOfferAvailable : GameNotificationBase
{
	public GameNotificationShopVideoOfferAvailable()
	{
	}

	public override bool IsSchedulable
	{
		get {return false;}
	}

	public override DateTime OriginalFireTime
	{
		get {return DateTime.MaxValue;}
	}

	public override NotificationType NotificationType { get { return NotificationType.ShopVideoOfferReady; } }
	public override string TickerText { get { return Localization.Get("NOTIFICATION_ALERT_BODY_TEXT_VIDEO_AVAILABLE"); } }
}
