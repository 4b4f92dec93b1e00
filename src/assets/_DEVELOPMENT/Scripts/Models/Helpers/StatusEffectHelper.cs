/*
 * Classifies status effects into StatusEffectType values used to pick icons from SPRITE_NAMES. The
 * two entry points read differently shaped data. get_status_effect_event looks in a data block for
 * a property_modifies map whose entries carry a modify_amount. get_status_effect_unit reads plain
 * values from a properties map. Both map the confuse and shield type strings directly, and
 * otherwise handle only modifyProperty effects by checking attack damage, then move count, then
 * the movement flags.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// StatusEffectHelper
/// </summary>
public static class StatusEffectHelper
{
	private const string EFFECT_BUFF = "buff";
	private const string EFFECT_CONFUSE = "confuse";
	private const string EFFECT_MODIFY_PROPERTY = "modifyProperty";
	private const string EFFECT_SHIELD = "shield";

	private const string KEY_ATTACK_DAMAGE = "attack_damage";
	private const string KEY_IS_ATTACK_ENABLED = "is_attack_enabled";
	private const string KEY_IS_MOVE_ENABLED = "is_move_enabled";
	private const string KEY_DATA = "data";
	private const string KEY_MODIFY_AMOUNT = "modify_amount";
	private const string KEY_MOVE_COUNT = "move_count";
	private const string KEY_PROPERTY_MODIFIES = "property_modifies";
	private const string KEY_PROPERTIES = "properties";
	private const string KEY_TYPE = "type";

	public static readonly Dictionary<StatusEffectType, string> SPRITE_NAMES = new Dictionary<StatusEffectType, string>(new EnumEqualityComparer<StatusEffectType>())
	{
		{ StatusEffectType.Invalid, string.Empty },
		{ StatusEffectType.AttackBuff, "IconStatusEffectAttackIncrease" },
		{ StatusEffectType.Confuse, "IconStatusEffectConfuse" },
		{ StatusEffectType.Disarm, "IconStatusEffectAttackDecrease" },
		{ StatusEffectType.Freeze, "IconStatusEffectFreeze" },
		{ StatusEffectType.Haste, "IconStatusEffectHaste" },
		{ StatusEffectType.Shield, "IconStatusEffectTaunt" }
	};

	public static StatusEffectType get_status_effect_event (IDictionary effect_data)
	{
		IDictionary data = null;

		// The event form needs a data sub-dictionary; without one, the effect is Invalid.
		if (!DictHelper.try_get_object(effect_data, KEY_DATA, out data, true))
		{
			return StatusEffectType.Invalid;
		}

		string type_string = get_type_string(data);

		if (string.IsNullOrEmpty(type_string))
		{
			return StatusEffectType.Invalid;
		}

		StatusEffectType status_effect_type = get_status_effect(type_string);

		if (status_effect_type != StatusEffectType.Invalid)
		{
			return status_effect_type;
		}

		if ((type_string != EFFECT_MODIFY_PROPERTY) || !data.Contains(KEY_PROPERTY_MODIFIES))
		{
			return StatusEffectType.Invalid;
		}

		IDictionary property_modifies = data[KEY_PROPERTY_MODIFIES] as IDictionary;

		if ((property_modifies == null) || (property_modifies.Count == 0))
		{
			return StatusEffectType.Invalid;
		}

		// Only the first key present among attack damage, move count and move enabled decides the
		// result. For example, an attack_damage amount of 2 gives AttackBuff, while 0 or a
		// negative amount gives Disarm, even if move_count is also present.
		if (property_modifies.Contains(KEY_ATTACK_DAMAGE))
		{
			int val = get_modify_value_int(property_modifies[KEY_ATTACK_DAMAGE] as IDictionary);
			return (val > 0) ? StatusEffectType.AttackBuff : StatusEffectType.Disarm;
		}
		else if (property_modifies.Contains(KEY_MOVE_COUNT))
		{
			// A move_count amount of 0 or less falls through to Invalid without checking
			// is_move_enabled.
			int val = get_modify_value_int(property_modifies[KEY_MOVE_COUNT] as IDictionary);
			if (val > 0) { return StatusEffectType.Haste; }
		}
		else if (property_modifies.Contains(KEY_IS_MOVE_ENABLED))
		{
			// A null amount dictionary yields false and therefore Freeze.
			bool val = get_modify_value_bool(property_modifies[KEY_IS_MOVE_ENABLED] as IDictionary);
			if (!val) { return StatusEffectType.Freeze; }
		}

		return StatusEffectType.Invalid;
	}

	public static StatusEffectType get_status_effect_unit (IDictionary effect_data)
	{
		string type_string = get_type_string(effect_data);
		if (string.IsNullOrEmpty(type_string)) { return StatusEffectType.Invalid; }

		StatusEffectType status_effect_type = get_status_effect(type_string);
		if (status_effect_type != StatusEffectType.Invalid) { return status_effect_type; }

		if ((type_string != EFFECT_MODIFY_PROPERTY) || !effect_data.Contains(KEY_PROPERTIES))
		{
			return StatusEffectType.Invalid;
		}

		IDictionary properties = effect_data[KEY_PROPERTIES] as IDictionary;

		if ((properties == null) || (properties.Count == 0)) { return StatusEffectType.Invalid; }

		int val = 0;
		
		// Unlike the event form, a missing attack_damage falls through to the move count check,
		// and a non-positive move count falls through to the flag check.
		if (DictHelper.try_get_int(properties, KEY_ATTACK_DAMAGE, out val, false))
		{
			return (val > 0) ? StatusEffectType.AttackBuff : StatusEffectType.Disarm;
		}
		else if (DictHelper.try_get_int(properties, KEY_MOVE_COUNT, out val, false) && (val > 0))
		{
			return StatusEffectType.Haste;
		}

		bool val_att;
		bool val_move;
		// Freeze requires both attack and movement to be explicitly disabled; a missing flag does
		// not count.
		if (DictHelper.try_get_bool(properties, KEY_IS_ATTACK_ENABLED, out val_att, false) && !val_att &&
			DictHelper.try_get_bool(properties, KEY_IS_MOVE_ENABLED, out val_move, false) && !val_move)
		{
			return StatusEffectType.Freeze;
		}

		return StatusEffectType.Invalid;
	}

	private static int get_modify_value_int (IDictionary data)
	{
		int val = 0;

		// A null dictionary returns 0.
		if (data != null)
		{
			if (!DictHelper.try_get_int(data, KEY_MODIFY_AMOUNT, out val, false)) { }
		}

		return val;
	}

	private static bool get_modify_value_bool (IDictionary data)
	{
		bool val = false;

		if (data != null)
		{
			if (!DictHelper.try_get_bool(data, KEY_MODIFY_AMOUNT, out val, false)) { }
		}

		return val;
	}

	private static StatusEffectType get_status_effect (string effect_type_string)
	{
		if (effect_type_string == EFFECT_CONFUSE) { return StatusEffectType.Confuse; }
		if (effect_type_string == EFFECT_SHIELD) { return StatusEffectType.Shield; }

		return StatusEffectType.Invalid;
	}

	private static string get_type_string (IDictionary effect_data)
	{
		if (effect_data == null || !effect_data.Contains(KEY_TYPE)) { return null; }
		// A type value that is not a string yields null, which both callers treat as Invalid.
		return effect_data[KEY_TYPE] as string;
	}
}
