/// <summary>
/// Row for chest products; uses WidgetShopRowBase behavior unchanged.
/// </summary>
public class WidgetShopRowChests : WidgetShopRowBase {
	
}
