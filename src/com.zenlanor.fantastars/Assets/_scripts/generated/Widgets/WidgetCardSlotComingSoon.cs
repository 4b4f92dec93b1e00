/// <summary>
/// A card slot of the collection that stands for cards still to come (a slot of its own prefab, like WidgetCardSlotLocked).
/// </summary>
public class WidgetCardSlotComingSoon : WidgetCardSlot
{
}
