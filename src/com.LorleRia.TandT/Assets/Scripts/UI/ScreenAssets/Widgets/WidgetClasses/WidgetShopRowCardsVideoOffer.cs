/// <summary>
/// Card row variant chosen when any product in the row is a video offer.
/// </summary>
public class WidgetShopRowCardsVideoOffer : WidgetShopRowCards {
	
}
