/*
 * Builds a pair of grid positions, one to attack and one to move to, from a dictionary that must
 * hold both keys. A list of such dictionaries is converted all or nothing: one bad entry makes the
 * whole result null.
 */
using System.Collections;
using System.Collections.Generic;

public class MoveAttackPosition
{
	private const string KEY_ATTACK_POSITION		= "attack_position";
	private const string KEY_MOVE_POSITION			= "move_position";

	public IntVector2	AttackPosition				{ get; private set; }
	public IntVector2		MovePosition			{ get; private set; }

	public static MoveAttackPosition create (IDictionary data)
	{
		if (data == null) {
			return null;
		}

		// Both keys must be present before either is parsed. If either value fails
		// IntVector2.create, the pair is rejected.
		if (!DictHelper.contains_all_keys(data, new string[]{ KEY_ATTACK_POSITION, KEY_MOVE_POSITION })) {
			return null;
		}

		IntVector2	attack_position = IntVector2.create(data[KEY_ATTACK_POSITION]);
		IntVector2	move_position	= IntVector2.create(data[KEY_MOVE_POSITION]);

		if (attack_position == null || move_position == null) {
			return null;
		}
		
		return new MoveAttackPosition() { AttackPosition = attack_position, MovePosition = move_position };
	}

	public static List<MoveAttackPosition> create_list (IList data)
	{
		if (data == null) {
			return null;
		}
		
		List<MoveAttackPosition>	list	= new List<MoveAttackPosition>(data.Count);
		
		for (int i = 0; i < data.Count; ++i) {
			// An entry that is not an IDictionary becomes null through the cast, and create turns
			// that into a failure. An empty input list yields an empty list, not null.
			MoveAttackPosition	move_attack_position	= create(data[i] as IDictionary);
			
			if (move_attack_position == null) {
				return null;		// invalid data
			}
			
			list.Add(move_attack_position);
		}
		
		return list;
	}
}
