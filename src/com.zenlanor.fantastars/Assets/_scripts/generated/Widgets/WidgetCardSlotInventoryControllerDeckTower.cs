/// <summary>
/// Controller type that DeckTower-type inventory slots request from UIPrefabReferences.
/// </summary>
public class WidgetCardSlotInventoryControllerDeckTower : WidgetCardSlotInventoryController
{
}
