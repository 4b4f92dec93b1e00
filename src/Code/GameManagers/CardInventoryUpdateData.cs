/// <summary>
/// What one change of the card inventory was (CardManager.on_card_inventory_update_event): the card's entry, how many
/// copies it gained, where they came from and, for a chest, which chest.
/// </summary>
public class CardInventoryUpdateData
{
	#region Properties
	public int Amount { get; set; }
	public ChestDefinition Chest { get; set; }
	public CardInventory Inventory { get; set; }
	public CardInventorySource Source { get; set; }
	#endregion
}
