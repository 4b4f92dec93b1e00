/*
 * Parses an enrage event: the enraged unit's id and a bonus value from the nested "attack_damage"
 * dictionary. It then resolves the unit through the battle's unit manager.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionEnrage : UnitActionBase
{
	//---------------------------------------------------------
	// NAME
	public new const string NAME = "unitEnraged";

	//---------------------------------------------------------
	// Constants
	private const string KEY_ATTACK_DAMAGE	= "attack_damage";
	private const string KEY_BONUS			= "bonus";
	private const string KEY_UNIT_ID		= "unit_id";

	//---------------------------------------------------------
	public int				BonusDamage		{ get; private set; }

	//---------------------------------------------------------
	public UnitActionEnrage (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
		: base(battle, units, event_dict)
	{
		// BonusDamage stays 0 whenever parsing stops early or "bonus" is missing or not an int.
		BonusDamage = 0;
		
		IDictionary	data	= get_data_dictionary(event_dict);
		
		if (data == null) {
			return;
		}
		
		// Both keys are required, but "bonus" inside attack_damage is optional. For example, {
		// unit_id: 4, attack_damage: {} } still sets Unit and leaves BonusDamage at 0.
		if (!DictHelper.contains_all_keys(data, new string[]{ KEY_UNIT_ID, KEY_ATTACK_DAMAGE })) {
			return;
		}
		
		int		unit_id	= -1;
		
		if (!DictHelper.try_get_int(data, KEY_UNIT_ID, out unit_id)) {
			return;
		}
		
		IDictionary	dm_msg_dict	= data[KEY_ATTACK_DAMAGE] as IDictionary;
		
		if (dm_msg_dict == null) {
			return;
		}
		
		int	bonus	= 0;
		
		if (DictHelper.try_get_int(dm_msg_dict, KEY_BONUS, out bonus)) {
			BonusDamage	= bonus;
		}

		// Unit is replaced by the lookup on "unit_id", which overrides whatever the base
		// constructor resolved.
		Unit	= battle.UnitManager.get_unit(unit_id);
	}
}
