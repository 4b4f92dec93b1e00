/// <summary>
/// The card stats that an upgrade can change (CardUpgradeData.StatType), each shown with its own icon.
/// </summary>
public enum CardStatType
{
	Invalid = -1,
	HP = 0,
	AttackDamageAll = 1,
	DamageDamageAmountAll = 2,
	DamageDamageAmountTower = 3,
	DamageDamageAmountTroop = 4,
	DamageDeathRattleDamageAll = 5,
	DamageDeathRattleDamageTower = 6,
	DamageDeathRattleDamageTroop = 7,
	DamagePerformerDamageAll = 8,
	EnrageAttackDamage = 9,
	HealAmountAll = 10,
	HealAmountTower = 11,
	HealAmountTroop = 12,
	ModifyAttackDamageBuff = 13,
	ModifyAttackDamageDebuff = 14,
	SerialDamageAll = 15,
	SerialDamageTower = 16,
	SerialDamageTroop = 17,
	SerialTargetCount = 18,
	SpawnUnitLevel = 19,
	SplashDamageAmountAll = 20,
	SplashDamageAmountTower = 21,
	SplashDamageAmountTroop = 22
}
