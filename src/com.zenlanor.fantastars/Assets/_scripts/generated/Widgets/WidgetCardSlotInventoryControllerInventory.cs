/// <summary>
/// Controller type that Inventory-type inventory slots request from UIPrefabReferences.
/// </summary>
public class WidgetCardSlotInventoryControllerInventory : WidgetCardSlotInventoryController
{
}
