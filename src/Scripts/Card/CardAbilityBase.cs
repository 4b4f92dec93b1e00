/*
 * Builds card ability objects from parsed data dictionaries. The static create method reads the
 * "type" string, maps it to a CardAbilityType through ABILITY_TYPES, and picks the matching
 * constructor from CREATE_ABILITIES. It then stamps the type onto the new object. Each subclass
 * constructor first runs the base constructor, which reads the "phase" string through
 * CardManager.get_phase_type. When the type string cannot be mapped, or no factory is found,
 * create returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CardAbilityBase
{
	private const string KEY_PHASE = "phase";
	private const string KEY_TYPE = "type";


	//
	// Ability type
	//
	private static readonly Dictionary<string, CardAbilityType> ABILITY_TYPES =
		new Dictionary<string, CardAbilityType>()
		{
			{ "battlecry", CardAbilityType.Battlecry },
			{ "criticalStrike", CardAbilityType.CriticalStrike },
			{ "damage", CardAbilityType.Damage },
			{ "deathrattle", CardAbilityType.Deathrattle },
			{ "emerge", CardAbilityType.Emerge },
			{ "enrage", CardAbilityType.Enrage },
			{ "flying", CardAbilityType.Flying },
			{ "freeze", CardAbilityType.Freeze },
			{ "hoard", CardAbilityType.Hoard },
			{ "inspire", CardAbilityType.Inspire },
			{ "manaGain", CardAbilityType.ManaGain },
			{ "modifyProperty", CardAbilityType.ModifyProperty },
			{ "splash", CardAbilityType.Splash },
			{ "taunt", CardAbilityType.Taunt },
			{ "serialEffect", CardAbilityType.SerialEffect },
			{ "siege", CardAbilityType.Siege },
			{ "spawn", CardAbilityType.Spawn },
			{ "haste", CardAbilityType.Haste },
		};

	/// <summary>
	/// No constructor sets this. create assigns it after the factory returns, so inside any
	/// subclass constructor it still holds the enum's default value.
	/// </summary>
	public CardAbilityType AbilityType { get; private set; }
	public PhaseType Phase { get; private set; }

	/// <summary>
	/// Every subclass passes its data here first, so Phase is filled before the subclass reads its
	/// own keys.
	/// </summary>
	public CardAbilityBase(IDictionary data)
	{
		this.Phase = CardManager.get_phase_type(data[KEY_PHASE] as string);
	}

	//
	// Create
	//
	private static readonly Dictionary<CardAbilityType, Func<IDictionary, CardAbilityBase>> CREATE_ABILITIES =
		new Dictionary<CardAbilityType, Func<IDictionary, CardAbilityBase>>(default(EnumEqualityComparer<CardAbilityType>))
		{
			{ CardAbilityType.Battlecry,		(IDictionary data) => { return new CardAbilityBattleCry(data); } },
			{ CardAbilityType.CriticalStrike,	(IDictionary data) => { return new CardAbilityCriticalStrike(data); } },
			{ CardAbilityType.Damage,			(IDictionary data) => { return new CardAbilityDamage(data); } },
			{ CardAbilityType.Deathrattle,		(IDictionary data) => { return new CardAbilityDeathRattle(data); } },
			{ CardAbilityType.Emerge,			(IDictionary data) => { return new CardAbilityEmerge(data); } },
			{ CardAbilityType.Enrage,			(IDictionary data) => { return new CardAbilityEnrage(data); } },
			{ CardAbilityType.Flying,			(IDictionary data) => { return new CardAbilityFlying(data); } },
			{ CardAbilityType.Freeze,			(IDictionary data) => { return new CardAbilityFreeze(data); } },
			{ CardAbilityType.Hoard,			(IDictionary data) => { return new CardAbilityHoard(data); } },
			{ CardAbilityType.Inspire,			(IDictionary data) => { return new CardAbilityInspire(data); } },
			{ CardAbilityType.ManaGain,			(IDictionary data) => { return new CardAbilityManaGain(data); } },
			{ CardAbilityType.ModifyProperty,	(IDictionary data) => { return new CardAbilityModifyProperty(data); } },
			{ CardAbilityType.Splash,			(IDictionary data) => { return new CardAbilitySplash(data); } },
			{ CardAbilityType.Taunt,			(IDictionary data) => { return new CardAbilityTaunt(data); } },
			{ CardAbilityType.SerialEffect,		(IDictionary data) => { return new CardAbilitySerialEffect(data); } },
			{ CardAbilityType.Siege,			(IDictionary data) => { return new CardAbilitySiege(data); } },
			{ CardAbilityType.Spawn,			(IDictionary data) => { return new CardAbilitySpawn(data); } },
			{ CardAbilityType.Haste,			(IDictionary data) => { return new CardAbilityHaste(data); } },
		};

	//
	// Statics
	//
	public static CardAbilityBase create(IDictionary data)
	{
		CardAbilityType ability_type;
		// Looks up the "type" key in data and maps its string through ABILITY_TYPES. A string that
		// is not in the table makes this fail, and the caller gets null.
		if (DictHelper.try_get_enum<CardAbilityType>(data, KEY_TYPE, ABILITY_TYPES, out ability_type, false) == false) 
		{
			return null;
		}

		Func<IDictionary, CardAbilityBase> create_func;
		// Every type in ABILITY_TYPES also has an entry here, so this branch is taken only if the
		// two tables stop matching.
		if (CREATE_ABILITIES.TryGetValue(ability_type, out create_func) == false) 
		{
			return null;
		}

		// The factory receives the whole data dictionary, so each subclass reads its keys from the
		// same top level as "phase" and "type".
		CardAbilityBase result = create_func(data);
		result.AbilityType = ability_type;
		return result;
	}
}
