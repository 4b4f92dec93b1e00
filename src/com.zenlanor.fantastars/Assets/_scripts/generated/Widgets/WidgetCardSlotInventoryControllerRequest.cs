/// <summary>
/// Controller type that Request-type inventory slots request from UIPrefabReferences.
/// </summary>
public class WidgetCardSlotInventoryControllerRequest : WidgetCardSlotInventoryController
{
}
