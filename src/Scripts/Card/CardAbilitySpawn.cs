using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A unit's spawn ability: the units it brings onto the board ("spawn_unit", one { base_id, card_level } by level).
/// </summary>
public class CardAbilitySpawn : CardAbilityBase
{
	private const string KEY_SPAWN_UNIT = "spawn_unit";

	public List<CardReferenceData> SpawnedUnits { get; private set; }

	public CardAbilitySpawn(IDictionary data) : base(data)
	{
		this.SpawnedUnits = new List<CardReferenceData>();
		if (DictHelper.contains_all_keys(data, KEY_SPAWN_UNIT) == false)
		{
			return;
		}

		IList units = data[KEY_SPAWN_UNIT] as IList;
		if (units == null)
		{
			return;
		}

		foreach (object unit in units)
		{
			IDictionary unit_data = unit as IDictionary;
			if (unit_data != null)
			{
				this.SpawnedUnits.Add(new CardReferenceData(unit_data));
			}
		}
	}
}
