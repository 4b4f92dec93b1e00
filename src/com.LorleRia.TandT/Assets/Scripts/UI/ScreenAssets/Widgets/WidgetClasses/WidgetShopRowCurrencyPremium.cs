/// <summary>
/// Row for premium currency products; uses WidgetShopRowBase behavior unchanged.
/// </summary>
public class WidgetShopRowCurrencyPremium : WidgetShopRowBase {
	
}
