/// <summary>
/// The kinds of ability a unit card can carry (the "type" of an entry of a card's "abilities" list).
/// </summary>
public enum CardAbilityType
{
	Battlecry = 0,
	CriticalStrike = 1,
	Damage = 2,
	Deathrattle = 3,
	Emerge = 4,
	Enrage = 5,
	Flying = 6,
	Freeze = 7,
	Haste = 8,
	Hoard = 9,
	Inspire = 10,
	ManaGain = 11,
	ModifyProperty = 12,
	SerialEffect = 13,
	Siege = 14,
	Spawn = 15,
	Splash = 16,
	Taunt = 17
}
