/*
 * Shop video offer notification that can be scheduled while ProductManager has a video offer, and
 * fires when that offer ends.
 */
using System;

public class GameNotificationVideoOfferReady : GameNotificationBase
{
	public GameNotificationVideoOfferReady()
	{
	}

	public override bool IsSchedulable
	{
		get {return MonoBehaviourSingleton<ProductManager>.Instance.ProductVideo != null;}
	}

	public override NotificationType NotificationType { get { return NotificationType.ShopVideoOfferReady; } }

	public override DateTime OriginalFireTime
	{
		get 
		{
			ProductVideoOfferBase offer = MonoBehaviourSingleton<ProductManager>.Instance.ProductVideo;
			// Seconds left are OfferEndTime minus Main.CurrentTime, so an end of 1000 and a
			// current time of 400 give a fire time 600 seconds from now.
			return DateTime.Now.AddSeconds(offer.OfferEndTime - Main.CurrentTime);
		}
	}
	public override string TickerText { get { return Localization.Get("NOTIFICATION_ALERT_BODY_TEXT_VIDEO_AVAILABLE"); } }
}
