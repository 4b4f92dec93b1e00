/// <summary>
/// Row for offer wall products; uses WidgetShopRowBase behavior unchanged.
/// </summary>
public class WidgetShopRowOfferWall : WidgetShopRowBase {

}
