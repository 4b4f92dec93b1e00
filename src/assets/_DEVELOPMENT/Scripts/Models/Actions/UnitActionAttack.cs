/*
 * An attack by one unit on a board position, built directly (by target position, optionally as a
 * siege, or by target unit) or from a battle event dictionary naming the target unit. Damage stats
 * are computed when the action is queued, and the affected tiles cover the attacker, the target
 * and pending event positions.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionAttack : UnitActionBase
{
	public const string NAME = "unitAttack";

	private const string KEY_TARGET_POSITION = "target_position";
	private const string KEY_TARGET_UNIT_ID = "target_unit_id";
	private const string KEY_UNIT_POSITION = "unit_position";

	public UnitActionAttack (UnitBase unit, IntVector2 target, bool is_siege = false) : base(NAME, unit)
	{
		TargetPosition = target;
		IsSiege = is_siege;
	}

	public UnitActionAttack (UnitBase unit, UnitBase target) : base(NAME, unit)
	{
		TargetUnit = target;
		TargetPosition = target.BoardPosition;
	}

	/// <summary>
	/// Stops early, leaving the target fields unset, when the base found no unit, the data block is
	/// missing, or the target ID is absent or not present in units.
	/// </summary>
	public UnitActionAttack (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict) : base(battle, units, event_dict)
	{
		if (Unit == null) { return; }

		IDictionary data_dict = get_data_dictionary(event_dict);
		if (data_dict == null) { return; }

		int target_unit_id = 0;
		if (!DictHelper.try_get_int(data_dict, KEY_TARGET_UNIT_ID, out target_unit_id, true)) { return; }

		UnitBase target_unit = null;
		if (!units.TryGetValue(target_unit_id, out target_unit)) { return; }

		// Siege is inferred only for event data: a tower target hit by a unit with the Siege
		// ability. The target-unit constructor leaves IsSiege false.
		if (target_unit.UnitType == UnitType.Tower && Unit.has_ability(CardAbilityType.Siege))
		{
			IsSiege = true;
		}

		TargetUnit = target_unit;
		TargetPosition = IntVector2.create(data_dict[KEY_TARGET_POSITION]);
	}

	public DamageStats DamageStats { get; private set; }

	public bool IsCritical { get; set; }

	public bool IsSiege { get; private set; }

	public IntVector2 TargetPosition { get; private set; }

	public UnitBase TargetUnit { get; private set; }

	public override UnitAnimStateType AnimationType
	{
		get { return UnitAnimStateType.Attack; }
	}

	/// <summary>
	/// The acting unit's position is read from unit_position instead of the base class's position
	/// key.
	/// </summary>
	protected override string KeyPosition
	{
		get { return KEY_UNIT_POSITION; }
	}

	public override IEnumerable<IntVector2> get_effected_tiles ()
	{
		yield return Position;
		yield return TargetPosition;

		for (int i = 0; i < PendingEvents.Count; ++i)
		{
			// Skips event positions that are null or equal to the action's starting position or
			// the unit's current board position.
			if ((PendingEvents[i].Position != null) && (PendingEvents[i].Position != Position) && (PendingEvents[i].Position != Unit.BoardPosition))
			{
				yield return PendingEvents[i].Position;
			}
		}
	}

	public override void get_target_tiles (ref List<IntVector2> targets)
	{
		if (targets == null) { targets = new List<IntVector2>(); } else { targets.Clear(); }

		targets.Add(TargetPosition);
	}

	public override void on_queued (int sequence_id)
	{ 
		base.on_queued(sequence_id);

		// A new DamageStats is created each time the action is queued, after the base class has
		// queued the action on the unit.
		DamageStats = new DamageStats(); 

		calculate_damage_stats(DamageStats, Unit);
	}
}
