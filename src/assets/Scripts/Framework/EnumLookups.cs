/*
 * Defines integer-backed enums that name kinds of visual effects, tile flashes, impacts, and web
 * redirect sources and destinations; most of them reserve -1 as Invalid.
 */
using UnityEngine;

public enum VisualEffectAnimEventType
{
	Invalid = -1,

	BuildingUpgrade = 0,
	StarSplosion = 1,
	LightRays = 2,
	Fireworks = 3
}

public enum VisualEffectType
{
	/// <summary>
	/// No member has the value 0, so default(VisualEffectType) matches no named value.
	/// </summary>
	Invalid = -1,

	// --- GENERAL STUFF ---
	TapInterface = 1,
	UnitDeathLocal = 2,
	UnitDeathEnemy = 3,
	UnitSummonLocal = 4,
	UnitSummonEnemy = 5,
	UnitTriggeredAbility = 6,
	// --- END GENERAL STUFF ---

	// Tutorial
	TutorialBattleIntroLight = 50,
	TutorialBattleLight00 = 51,
	TutorialBattleLight01 = 52,
	// End Tutorial

	// mana stuff
	ManaHubGlow = 100,
	/// <summary>
	/// Mana values are grouped in tens: 11x is normal, 12x is bonus and 13x is destroy, and the
	/// last digit picks the variant.
	/// </summary>
	ManaGemActivateNormal = 110,
	ManaGemActivateNormalGlow = 111,
	ManaGemActivateBonusGlow = 121,
	ManaGemActivateBonus = 120,
	ManaGemDestroy = 130,
	ManaGemDestroyBonus = 131
	// end mana stuff
}

public enum VisualEffectTileFlashType
{
	Invalid = -1,

	Buff = 0,
	Debuff = 1,
	Fire = 2,
	Lightning = 3,
	Ice = 4
}

public enum VisualEffectImpactType
{
	/// <summary>
	/// This enum has no Invalid member, so default(VisualEffectImpactType) is AttackNormal.
	/// </summary>
	AttackNormal = 0,
	AttackCritical = 1,
	AttackEnraged = 2,
	AttackPierce = 3,
	AttackShockwave = 4,
	AttackSiege = 5,

	Battlecry = 50,
	Deathrattle = 51
}

public enum WebRedirectSource
{
	Invalid = -1,

	FreeCurrencyPremium = 0,

	// power ups
	IncentPowerUp = 1,

	// not enough currency
	IncentNotEnoughCurrency = 2,

	IncentOfflineIncome = 3,

	IncentRewardCrate = 4,
}

public enum WebRedirectDestination
{
	Invalid = -1,

	OfferWall = 0,
	VideoProvider = 1
}
