/// <summary>
/// Row built for packs whose asset type is Original or SupportUs.
/// </summary>
public class WidgetShopRowPack : WidgetShopRowBase {

}
