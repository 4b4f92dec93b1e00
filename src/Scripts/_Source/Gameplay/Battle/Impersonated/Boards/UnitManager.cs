using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the units of both sides of a battle by their instance ID: creates and updates them from the unit payloads of the
/// server's board tiles, keeps them in step with the server's board on a forced synchronization, answers the board
/// queries of the battle, the screens and the tutorials (units by ID or tile, towers, each side's units) and checks
/// attacks. Preview units are separate copies, made from the game data of a preview reply, so that previewed events do
/// not touch the real units.
/// </summary>
public class UnitManager
{
	#region Fields
	private Dictionary<int, UnitBase> m_spawned_units = new Dictionary<int, UnitBase>(32);
	private Dictionary<int, UnitBase> m_preview_units = new Dictionary<int, UnitBase>(32);
	private int m_next_sandbox_instance_id = 1;
	#endregion

	#region Properties
	/// <summary>The units on the board, by instance ID (dead units stay until the next synchronization drops them).</summary>
	public Dictionary<int, UnitBase> SpawnedUnits
	{
		get { return m_spawned_units; }
	}

	/// <summary>The preview copies of the units, by instance ID, while a preview is shown.</summary>
	public Dictionary<int, UnitBase> PreviewUnits
	{
		get { return m_preview_units; }
	}

	/// <summary>The living units (towers included) of the local player.</summary>
	public IEnumerable<UnitBase> LocalUnits
	{
		get { return get_units(BattlePlayerType.Local); }
	}

	/// <summary>The living units (towers included) of the enemy.</summary>
	public IEnumerable<UnitBase> EnemyUnits
	{
		get { return get_units(BattlePlayerType.Enemy); }
	}
	#endregion

	#region Setup
	public void setup()
	{
		m_spawned_units.Clear();
		m_preview_units.Clear();
	}

	public void shutdown()
	{
		foreach (UnitBase unit in m_spawned_units.Values.ToList())
		{
			cancel_actions(unit);
		}

		m_spawned_units.Clear();
		m_preview_units.Clear();
	}
	#endregion

	#region Unit Data
	/// <summary>
	/// Creates or updates the unit of a server unit payload (a board tile's "unit"). On a forced synchronization the unit
	/// drops its pending actions and snaps to the payload's state. Returns the unit, or null for an unusable payload.
	/// </summary>
	public UnitBase apply_unit_data(IDictionary data, Battle battle, bool force_synchronize)
	{
		int instance_id;
		if (data == null || !DictHelper.try_get_int(data, UnitBase.KEY_INSTANCE_ID, out instance_id, true))
		{
			return null;
		}

		UnitBase unit;
		if (m_spawned_units.TryGetValue(instance_id, out unit))
		{
			if (!unit.apply_data(data, battle))
			{
				// The server still has the unit on its board: it stays, with the state it had.
				unit.HasAppliedData = true;
			}
		}
		else
		{
			unit = new UnitBase();
			if (!unit.apply_data(data, battle))
			{
				return null;
			}
			m_spawned_units[instance_id] = unit;
		}

		if (force_synchronize)
		{
			unit.force_synchronize();
		}
		return unit;
	}

	/// <summary>
	/// Makes (or updates) the preview copy of a server unit payload, for the events of a preview reply.
	/// </summary>
	public UnitBase apply_preview_unit_data(IDictionary data, Battle battle)
	{
		int instance_id;
		if (data == null || !DictHelper.try_get_int(data, UnitBase.KEY_INSTANCE_ID, out instance_id, true))
		{
			return null;
		}

		UnitBase unit;
		if (!m_preview_units.TryGetValue(instance_id, out unit))
		{
			unit = new UnitBase();
		}

		if (!unit.apply_data(data, battle))
		{
			return null;
		}

		m_preview_units[instance_id] = unit;
		return unit;
	}

	public void clear_preview()
	{
		m_preview_units.Clear();
	}

	/// <summary>
	/// Begins a synchronization with the server's board: every unit counts as gone until its payload is applied.
	/// </summary>
	public void setup_for_synchronize()
	{
		foreach (UnitBase unit in m_spawned_units.Values)
		{
			unit.HasAppliedData = false;
		}
	}

	/// <summary>
	/// Ends a synchronization: the units that the server's board no longer holds drop their actions and are removed.
	/// </summary>
	public void handle_unsynchronized_units()
	{
		List<int> removed_ids = new List<int>();
		foreach (KeyValuePair<int, UnitBase> pair in m_spawned_units)
		{
			if (!pair.Value.HasAppliedData)
			{
				removed_ids.Add(pair.Key);
			}
		}

		for (int i = 0; i < removed_ids.Count; i++)
		{
			UnitBase unit = m_spawned_units[removed_ids[i]];
			m_spawned_units.Remove(removed_ids[i]);
			cancel_actions(unit);
		}
	}
	#endregion

	#region Queries
	public UnitBase get_unit(int instance_id)
	{
		UnitBase unit;
		return m_spawned_units.TryGetValue(instance_id, out unit) ? unit : null;
	}

	/// <summary>The living unit on a tile, or null.</summary>
	public UnitBase get_unit(IntVector2 board_position)
	{
		if (board_position == null)
		{
			return null;
		}

		foreach (UnitBase unit in m_spawned_units.Values)
		{
			if (!unit.IsDead && unit.BoardPosition == board_position)
			{
				return unit;
			}
		}
		return null;
	}

	/// <summary>The tower of a side, or null.</summary>
	public UnitBase get_tower(BattlePlayerType player_type)
	{
		foreach (UnitBase unit in m_spawned_units.Values)
		{
			if (unit.UnitType == UnitType.Tower && get_owner_type(unit) == player_type)
			{
				return unit;
			}
		}
		return null;
	}

	/// <summary>The living unit on a tile, or null (the automation's board query).</summary>
	public UnitBase get_unit_on_position(IntVector2 board_position)
	{
		return get_unit(board_position);
	}

	/// <summary>The living units of a side, towers left out.</summary>
	public List<UnitBase> get_units_on_team(BattlePlayerType player_type)
	{
		return get_units(player_type).Where(x => x.UnitType != UnitType.Tower).ToList();
	}

	/// <summary>How many living units (towers left out) a side has.</summary>
	public int get_num_units_on_team(BattlePlayerType player_type)
	{
		return get_units(player_type).Count(x => x.UnitType != UnitType.Tower);
	}

	/// <summary>
	/// How many living units (towers left out) of a side a spell hits when played on a tile: the units on the tile and,
	/// for a splash spell, those within its splash range (on the tile's row only, for a row splash). The spell is given as
	/// the unit its card stands for (CardReferenceBase.UnitGameManager), whose card ID and level name the spell.
	/// </summary>
	public int get_num_units_attacked_by_spell(UnitBase spell_unit, IntVector2 board_position, BattlePlayerType player_type)
	{
		if (spell_unit == null || board_position == null || Main.CardManager == null)
		{
			return 0;
		}

		CardReferenceSpell spell = Main.CardManager.get_card_reference(spell_unit.CardID, spell_unit.Level) as CardReferenceSpell;
		if (spell == null)
		{
			return 0;
		}

		CardEffectReferenceSplash splash = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceSplash) as CardEffectReferenceSplash;
		int range = splash != null ? Mathf.Max(0, splash.Range) : 0;
		bool row_only = splash != null && splash.TargetRowOnly;

		return get_units(player_type).Count(unit =>
			unit.UnitType != UnitType.Tower &&
			unit.BoardPosition != null &&
			(row_only ?
				unit.BoardPosition.Row == board_position.Row && Mathf.Abs(unit.BoardPosition.Col - board_position.Col) <= range :
				IntVector2.distance(unit.BoardPosition, board_position) <= range));
	}

	/// <summary>
	/// Whether an attacker can attack a target now: None if the target is among the tiles the attacker can attack,
	/// directly or after a move; AttackFoiledByTaunt if a taunting unit shields the target; Frozen if the attacker is
	/// frozen; NoActionsRemaining if the attacker has no attack that reaches the target.
	/// </summary>
	public PlayerActionError check_attack(UnitBase attacker, UnitBase target)
	{
		if (attacker == null || target == null || attacker == target)
		{
			return PlayerActionError.Invalid;
		}

		if (attacker.IsFrozen)
		{
			return PlayerActionError.Frozen;
		}

		IntVector2 target_position = target.BoardPosition;
		bool is_direct_attack = attacker.can_attack() && attacker.ValidAttackPositions.Any(x => x == target_position);
		if (is_direct_attack || attacker.is_valid_move_attack(target_position))
		{
			return PlayerActionError.None;
		}

		if (attacker.is_valid_attack(target))
		{
			return PlayerActionError.AttackFoiledByTaunt;
		}

		return PlayerActionError.NoActionsRemaining;
	}
	#endregion

	#region Sandbox
	/// <summary>
	/// (Art sandbox) Makes a unit on a tile for a world object placed in the sandbox scene.
	/// </summary>
	public UnitBase sandbox_create_unit(IntVector2 board_position)
	{
		UnitBase unit = new UnitBase();
		int instance_id = m_next_sandbox_instance_id++;
		unit.sandbox_init(instance_id, board_position);
		m_spawned_units[instance_id] = unit;
		return unit;
	}

	/// <summary>
	/// (Art sandbox) Removes a unit made by sandbox_create_unit.
	/// </summary>
	public void sandbox_despawn_unit(UnitBase unit)
	{
		if (unit == null)
		{
			return;
		}

		int instance_id = -1;
		foreach (KeyValuePair<int, UnitBase> pair in m_spawned_units)
		{
			if (pair.Value == unit)
			{
				instance_id = pair.Key;
				break;
			}
		}

		if (instance_id >= 0)
		{
			m_spawned_units.Remove(instance_id);
			cancel_actions(unit);
		}
	}
	#endregion

	#region Helpers
	private IEnumerable<UnitBase> get_units(BattlePlayerType player_type)
	{
		return m_spawned_units.Values.Where(x => !x.IsDead && get_owner_type(x) == player_type);
	}

	private static BattlePlayerType get_owner_type(UnitBase unit)
	{
		return unit.Owner != null ? unit.Owner.BattlePlayerType : BattlePlayerType.Invalid;
	}

	private static void cancel_actions(UnitBase unit)
	{
		for (int i = unit.ActionQueue.Count - 1; i >= 0; i--)
		{
			if (i < unit.ActionQueue.Count)
			{
				unit.ActionQueue[i].cancel();
			}
		}
	}
	#endregion
}
