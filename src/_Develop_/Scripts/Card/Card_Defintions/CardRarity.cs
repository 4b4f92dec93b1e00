/// <summary>
/// A card's rarity (the card list's "rarity", parsed without regard to case).
/// </summary>
public enum CardRarity
{
	Invalid = -1,
	Common = 0,
	Rare = 1,
	Epic = 2,
	Legendary = 3
}
