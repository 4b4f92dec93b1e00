/// <summary>
/// Controller type that Deck-type inventory slots request from UIPrefabReferences.
/// </summary>
public class WidgetCardSlotInventoryControllerDeck : WidgetCardSlotInventoryController
{
}
