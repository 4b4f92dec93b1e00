/*
 * Represents a unit taunting an attacker. It is built directly by the caller, optionally under a
 * parent event, or from event data that names the attacker. The action is valid only while an
 * attacker is known. It affects two tiles: the taunter's and the attacker's.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionTaunt : UnitActionBase
{
	//---------------------------------------------------------
	// NAME
	public new const string NAME = "unitTaunt";

	//---------------------------------------------------------
	// Constants
	private const string KEY_ATTACKER_UNIT_ID		= "attacker_unit_id";
	private const string KEY_ATTACKER_UNIT_POSITION	= "attacker_unit_position";

	//---------------------------------------------------------
	public UnitBase	Attacker				{ get; private set; }
	public IntVector2	AttackerPosition		{ get; private set; }
	public bool		IsTriggeredByAttack		{ get; private set; }

	//---------------------------------------------------------
	public UnitActionTaunt (UnitBase unit, UnitBase attacker, IntVector2 attacker_position = null, BattleEventBase parent = null)
		: base(NAME, unit)
	{
		Attacker			= attacker;
		// When no position is passed, the attacker's current board position is used, so attacker
		// must not be null here.
		AttackerPosition	= attacker_position ?? attacker.BoardPosition;

		// Parent and ParentID are both set from the same event, so the link and its id stay
		// consistent.
		if (parent != null) {
			Parent						= parent;
			ParentID					= parent.ID;
		}
	}
	
	//---------------------------------------------------------
	public UnitActionTaunt (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
		: base(battle, units, event_dict)
	{
		if (Unit == null) {
			return;
		}

		IDictionary	data	= get_data_dictionary(event_dict);
		
		if (data == null) {
			return;
		}

		// Only the attacker id is required. Its position is optional.
		if (!DictHelper.contains_all_keys(data, new string[]{ KEY_ATTACKER_UNIT_ID })) {
			return;
		}
		
		int	attacker_unit_id	= -1;

		if (!DictHelper.try_get_int(data, KEY_ATTACKER_UNIT_ID, out attacker_unit_id)) {
			return;
		}
		
		Attacker	= battle.UnitManager.get_unit(attacker_unit_id);

		// The event's position wins. Otherwise the attacker's board position is used, or null when
		// the attacker cannot be found.
		AttackerPosition	= IntVector2.create(data[KEY_ATTACKER_UNIT_POSITION]) ?? (Attacker != null ? Attacker.BoardPosition : null);

		// Only the event-data constructor sets this. Taunts built directly leave it false.
		IsTriggeredByAttack	= true;
	}

	//---------------------------------------------------------
	public override UnitAnimStateType	AnimationType						{ get { return UnitAnimStateType.Taunt; } }
	/// <summary>
	/// Fails when the attacker lookup returned nothing.
	/// </summary>
	public override bool				IsValid								{ get { return base.IsValid && Attacker != null; } }
	protected override string			KeyPosition							{ get { return null; }}

	//---------------------------------------------------------
	public override IEnumerable<IntVector2> get_effected_tiles ()
	{
		yield return Unit.BoardPosition;
		// Always yields exactly two tiles, taunter first. The second may be null on the event-data
		// path.
		yield return AttackerPosition;
	}
}
