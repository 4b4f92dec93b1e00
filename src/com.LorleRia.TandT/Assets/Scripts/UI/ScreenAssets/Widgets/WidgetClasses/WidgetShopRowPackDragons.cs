/// <summary>
/// Row built for packs whose asset type is Dragons or SupportUsDragons.
/// </summary>
public class WidgetShopRowPackDragons : WidgetShopRowPack {

}
