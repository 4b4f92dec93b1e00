/*
 * Pairs a parsed CardAbilityBase with a card level, so subclasses can pick level-specific values
 * and turn them into display and upgrade data. The static create walks a card's ability list and
 * looks up a factory by each ability's AbilityType. It sets CardAbilityBase on each object after
 * the factory returns, so subclass constructors never see it. The two virtual methods return empty
 * collections here; the shown overrides call them first and add their own entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardAbilityReferenceBase
{
	//
	// Properties
	//
	public CardAbilityBase CardAbilityBase { get; private set; }
	/// <summary>
	/// Subclasses index their per-level arrays with Level - 1, so level 1 reads the first entry.
	/// </summary>
	public int Level { get; private set; }
	/// <summary>
	/// Reads through CardAbilityBase, so it works only after create has assigned that property.
	/// </summary>
	public PhaseType Phase
	{
		get { return CardAbilityBase.Phase; }
	}

	public CardAbilityReferenceBase(int level)
	{
		this.Level = level;
	}

	//
	// Methods
	//
	public virtual Dictionary<string, string> get_display_values_table()
	{
		// A new table is made on each call, so overrides can add keys to the result without
		// affecting any other caller.
		Dictionary<string, string> display_values_table =
			new Dictionary<string, string>();

		return display_values_table;
	}

	/// <summary>
	/// The base result is an empty list. The shown overrides append one CardUpgradeData for each
	/// stat whose value differs between the two wrappers.
	/// </summary>
	public virtual List<CardUpgradeData> get_upgrade_data(CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded)
	{
		return new List<CardUpgradeData>();
	}

	//
	// Statics
	//
	private static readonly Dictionary<CardAbilityType, Func<int, CardAbilityBase, CardAbilityReferenceBase>> CREATE_ABILITIES =
		new Dictionary<CardAbilityType, Func<int, CardAbilityBase, CardAbilityReferenceBase>>(default(EnumEqualityComparer<CardAbilityType>))
		{
			{ CardAbilityType.Battlecry,		(int level, CardAbilityBase ability) => { return new CardAbilityReferenceBattleCry(level, ability); } },
			{ CardAbilityType.CriticalStrike,	(int level, CardAbilityBase ability) => { return new CardAbilityReferenceCriticalStrike(level, ability); } },
			{ CardAbilityType.Damage,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceDamage(level, ability); } },
			{ CardAbilityType.Deathrattle,		(int level, CardAbilityBase ability) => { return new CardAbilityReferenceDeathRattle(level, ability); } },
			{ CardAbilityType.Emerge,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceEmerge(level, ability); } },
			{ CardAbilityType.Enrage,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceEnrage(level, ability); } },
			{ CardAbilityType.Flying,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceFlying(level, ability); } },
			{ CardAbilityType.Freeze,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceFreeze(level, ability); } },
			{ CardAbilityType.Hoard,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceHoard(level, ability); } },
			{ CardAbilityType.Inspire,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceInspire(level, ability); } },
			{ CardAbilityType.ManaGain,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceManaGain(level, ability); } },
			{ CardAbilityType.ModifyProperty,	(int level, CardAbilityBase ability) => { return new CardAbilityReferenceModifyProperty(level, ability); } },
			{ CardAbilityType.Splash,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceSplash(level, ability); } },
			{ CardAbilityType.Taunt,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceTaunt(level, ability); } },
			{ CardAbilityType.SerialEffect,		(int level, CardAbilityBase ability) => { return new CardAbilityReferenceSerialEffect(level, ability); } },
			{ CardAbilityType.Siege,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceSiege(level, ability); } },
			{ CardAbilityType.Spawn,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceSpawn(level, ability); } },
			{ CardAbilityType.Haste,			(int level, CardAbilityBase ability) => { return new CardAbilityReferenceHaste(level, ability); } },
		};

	/// <summary>
	/// Builds one reference per ability, all at the same level. Abilities whose type has no
	/// factory, or whose factory returns null, are dropped, so the result can be shorter than the
	/// input. The result keeps the input order.
	/// </summary>
	public static List<CardAbilityReferenceBase> create(int level, List<CardAbilityBase> abilities)
	{
		List<CardAbilityReferenceBase> ability_list = new List<CardAbilityReferenceBase>();

		foreach (CardAbilityBase ability in abilities) 
		{
			Func<int, CardAbilityBase, CardAbilityReferenceBase> create_func;
			if (CREATE_ABILITIES.TryGetValue(ability.AbilityType, out create_func) == false) 
			{
				continue;
			}

			CardAbilityReferenceBase ability_ref = create_func(level, ability);
			if (ability_ref == null) 
			{
				continue;
			}

			// The typed accessors in subclasses cast this value, so it must be set before any of
			// them runs.
			ability_ref.CardAbilityBase = ability;
			ability_list.Add(ability_ref);
		}

		return ability_list;
	}
}
