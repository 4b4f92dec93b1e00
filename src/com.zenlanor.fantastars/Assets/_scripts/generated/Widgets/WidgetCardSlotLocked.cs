/// <summary>
/// Card slot subclass that adds no members to WidgetCardSlot.
/// </summary>
public class WidgetCardSlotLocked : WidgetCardSlot
{
}
