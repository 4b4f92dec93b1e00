/// <summary>
/// The kinds of effect a spell or tower card has (the "type" of an entry of a card's "effects" list).
/// </summary>
public enum CardEffectType
{
	ApplyEffect = 0,
	Damage = 1,
	Flag = 2,
	Freeze = 3,
	Haste = 4,
	Heal = 5,
	Hoard = 6,
	Knockback = 7,
	ModifyProperty = 8,
	SerialEffect = 9,
	Spawn = 10,
	Splash = 11,
	Wildfire = 12
}
