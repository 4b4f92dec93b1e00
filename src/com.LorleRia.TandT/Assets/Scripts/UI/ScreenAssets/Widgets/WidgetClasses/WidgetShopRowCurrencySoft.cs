/// <summary>
/// Row for soft currency products; uses WidgetShopRowBase behavior unchanged.
/// </summary>
public class WidgetShopRowCurrencySoft : WidgetShopRowBase {

}
