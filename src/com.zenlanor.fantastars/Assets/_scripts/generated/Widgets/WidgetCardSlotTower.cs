/// <summary>
/// Inventory card slot subclass that adds no members of its own.
/// </summary>
public class WidgetCardSlotTower : WidgetCardSlotInventory
{
}
