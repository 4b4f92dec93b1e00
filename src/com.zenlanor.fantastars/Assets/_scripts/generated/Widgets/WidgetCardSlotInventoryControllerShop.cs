/// <summary>
/// Controller type that Shop-type inventory slots request from UIPrefabReferences.
/// </summary>
public class WidgetCardSlotInventoryControllerShop : WidgetCardSlotInventoryController
{
}
