/*
 * Describes a unit walking along a path of grid tiles. The path is passed in directly or rebuilt
 * from event data, starting at the unit's old position. The last tile is the target, and every
 * path tile counts as affected.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionMove : UnitActionBase
{
	//---------------------------------------------------------
	// NAME
	public new const string NAME = "unitMove";

	//---------------------------------------------------------
	// Constants
	private const string KEY_MOVE_COUNT_NEW	= "new_move_count";
	private const string KEY_PATH			= "path";
	private const string KEY_POSITION_OLD	= "old_position";
	private const string KEY_UNIT_ID		= "unit_id";

	//---------------------------------------------------------
	public UnitActionMove (UnitBase unit, List<IntVector2> path)
		: base(NAME, unit)
	{
		Path				= path;
	}
	
	//---------------------------------------------------------
	public UnitActionMove (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
		: base(battle, units, event_dict)
	{
		// Path and MoveCountNew are set only once every check below passes.
		if (Unit == null) {
			return;
		}

		IDictionary	data	= get_data_dictionary(event_dict);
		
		if (data == null) {
			return;
		}
		
		// All four keys must exist, although unit_id is not read here.
		if (!DictHelper.contains_all_keys(data, new string[]{ KEY_POSITION_OLD, KEY_MOVE_COUNT_NEW, KEY_PATH, KEY_UNIT_ID })) {
			return;
		}
		
		IntVector2	path_start	= IntVector2.create(data[KEY_POSITION_OLD]);
		
		if (path_start == null) {
			return;
		}
		
		IList	path_list	= data[KEY_PATH] as IList;
		
		if ((path_list == null) || (path_list.Count == 0)) {
			return;
		}
		
		int	move_count_new	= -1;
		
		// The return value is ignored, so a missing or non-int count does not stop parsing.
		DictHelper.try_get_int(data, KEY_MOVE_COUNT_NEW, out move_count_new);

		MoveCountNew	= move_count_new;

		Path			= new List<IntVector2>(path_list.Count);
		// The old position is placed first, and the event's path entries are applied after it. For
		// example, old (2,3) with path [(2,4),(2,5)] starts the list at (2,3).
		Path.Add(path_start);
		GameHelperTacticz.update_position_list(Path, path_list);
	}

	//---------------------------------------------------------
	public	int							MoveCountNew	{ get; private set; }
	public	List<IntVector2>			Path			{ get; private set; }
	/// <summary>
	/// Progress is freely settable and is not touched by this class.
	/// </summary>
	public	float						Progress		{ get; set; }

	public override UnitAnimStateType	AnimationType	{ get { return UnitAnimStateType.Move; } }
	protected override string			KeyPosition		{ get { return KEY_POSITION_OLD; } }
	/// <summary>
	/// The final tile of Path, which is also the last tile get_effected_tiles yields.
	/// </summary>
	public IntVector2					TargetPosition	{ get { return Path.last(); }}
	
	//---------------------------------------------------------
	public override IEnumerable<IntVector2>		get_effected_tiles ()
	{
		for (int i = 0; i < Path.Count; ++i) {
			yield return Path[i];
		}
	}
}
