/// <summary>
/// A card's kind (the card list's "card_type", parsed without regard to case).
/// </summary>
public enum CardType
{
	Invalid = -1,
	Unit = 0,
	Spell = 1,
	Tower = 2,
	Caltrops = 3
}
