/// <summary>
/// Where a change of the card inventory came from.
/// </summary>
public enum CardInventorySource
{
	Invalid = -1,
	Setup = 0,
	Chest = 1,
	DebugMenu = 2,
	Donation = 3,
	ExternalOffer = 4,
	IAP = 5,
	Loot = 6,
	ProductCard = 7,
	ProductChest = 8,
	Tutorial = 9,
	Upgrade = 10
}
