/*
 * Keeps the scene objects for battle units, move previews and projectiles in step with battle
 * events, and owns the global TimeScale those objects run at. setup must be called first: it
 * subscribes the static event handlers that drive everything else. Objects are created under
 * m_temp_object_container, with a fallback tower or unit resource when creation fails. Every
 * object goes into m_spawned_objects, which receives time-scale changes and is pooled on quit.
 * Live units are also keyed by InstanceID in m_units, and previews in m_preview_units. Damage hits
 * can start a coroutine that swaps the time scale for a while and then restores the AB speed
 * coefficient.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class WorldObjectManager : MonoBehaviourSingleton<WorldObjectManager>
{
    [SerializeField] private float m_fade_amount_pass_through = 0.5f;

	/// <summary>
	/// Default fade length for fade_units when it is called with a negative duration.
	/// </summary>
	[SerializeField] private float m_fade_duration;
	[SerializeField] private float m_freeze_ramp_duration;
	[SerializeField] private float m_unfreeze_ramp_duration;
	[SerializeField] private float m_haste_ramp_duration;
	[SerializeField] private Material m_material_preview_enemy;
	[SerializeField] private Material m_material_preview_local;
	[SerializeField] private float m_heavy_hit_intensity_threshold = 0.15f;
	[SerializeField] private Transform m_temp_object_container;
	[SerializeField] private float m_unit_pitch;
	/// <summary>
	/// Applied when a battle ends with a destroyed tower, slowing every spawned object.
	/// </summary>
	[SerializeField] private float m_tower_destroyed_time_scale = 0.33f;
	/// <summary>
	/// Used only when creating a unit's own resource returns null; the choice between this and the
	/// unit fallback depends on the unit type.
	/// </summary>
	[SerializeField] private ResourceID m_fallback_tower_resource_id;
	[SerializeField] private ResourceID m_fallback_unit_resource_id;
	[SerializeField] private PlaySoundData m_sound_critical_hit;
	[SerializeField] private PlaySoundData m_sound_heavy_hit;
	[SerializeField] private PlaySoundData m_sound_summon_base;

	/// <summary>
	/// Searched in list order and the first entry whose threshold is below the hit intensity wins,
	/// so the order of this list decides which slow-down is chosen.
	/// </summary>
	[SerializeField] private List<TimeScaleDefinition> m_time_scale_definitions;

	/// <summary>
	/// Definition whose time scale is currently applied, or null. A new hit uses it to decide
	/// whether it may replace the running effect.
	/// </summary>
	private TimeScaleDefinition m_active_time_scale;
	/// <summary>
	/// Preview objects keyed by the previewed unit's InstanceID. Each is also held in
	/// m_spawned_objects.
	/// </summary>
	private Dictionary<int, WorldObjectUnit> m_preview_units = new Dictionary<int, WorldObjectUnit>(4);
	/// <summary>
	/// Every object registered by this manager. Time-scale changes and quit-time pooling work
	/// through this list.
	/// </summary>
	private List<WorldObjectBase> m_spawned_objects = new List<WorldObjectBase>(100);
	/// <summary>
	/// Handle of the running time-scale coroutine, kept so it can be stopped. It is cleared by the
	/// coroutine itself when it finishes.
	/// </summary>
	private Coroutine m_coroutine_time_scale;
	/// <summary>
	/// Live unit objects keyed by UnitBase.InstanceID. Entries are removed as soon as a dead unit's
	/// last action completes, before that object is pooled.
	/// </summary>
	private Dictionary<int, WorldObjectUnit> m_units = new Dictionary<int, WorldObjectUnit>(35);


	//============================================================================
	public static float TimeScale { get; private set; }

	//============================================================================
	public static float	 FadeAmountPassThrough			{ get { return Instance.m_fade_amount_pass_through; } }
	/// <summary>
	/// These static accessors read through Instance, so they work only after Awake has assigned it.
	/// </summary>
	public static float  FadeDuration					{ get { return Instance.m_fade_duration; } }
	public static float  FreezeRampDuration				{ get { return Instance.m_freeze_ramp_duration; } }
	public static float  HasteRampDuration				{ get { return Instance.m_haste_ramp_duration; } }
	public static Material MaterialPreviewEnemy			{ get { return Instance.m_material_preview_enemy; } }
	public static Material MaterialPreviewLocal			{ get { return Instance.m_material_preview_local; } }
	public static PlaySoundData SoundCriticalHit		{ get { return Instance.m_sound_critical_hit; } }
	public static PlaySoundData SoundHeavyHit			{ get { return Instance.m_sound_heavy_hit; } }
	public static PlaySoundData SoundSummonBase			{ get { return Instance.m_sound_summon_base; } }
	public static float  HeavyHitIntensityThreshold		{ get { return Instance.m_heavy_hit_intensity_threshold; } }
	public static float  UnfreezeRampDuration			{ get { return Instance.m_unfreeze_ramp_duration; } }
	public static float  UnitPitch
	{
		get { return Instance.m_unit_pitch; }
	}

	public static ResourceID FallbackTowerResourceID		{ get { return Instance.m_fallback_tower_resource_id; } }
	public static ResourceID FallbackUnitResourceID			{ get { return Instance.m_fallback_unit_resource_id; } }


	//============================================================================
	public void clear_preview()
	{
		// Don't clear preview if we're in a tutorial "show ghost" state.
		if (should_show_tutorial_move_ghost()) { return; }

		// The tutorial listeners call this internal version directly, because they must remove the
		// ghost even while the guard above would return.
		clear_preview_internal();
	}

	//----------------------------------------------------------------------------
	private void clear_preview_internal()
	{
		// pool_world_object ignores objects no longer in m_spawned_objects, but the dictionary is
		// emptied regardless.
		foreach (KeyValuePair<int, WorldObjectUnit> kvp in m_preview_units)
		{
			pool_world_object(kvp.Value);
		}
		m_preview_units.Clear();
	}


	//----------------------------------------------------------------------------
	public void fade_units(float duration = -1.0f)
	{
		// The default of -1 selects the inspector value. For example, with m_fade_duration 0.5,
		// fade_units() fades every unit to 0 over 0.5 s.
		if (duration < 0) { duration = m_fade_duration; }

		foreach (KeyValuePair<int, WorldObjectUnit> kvp in m_units)
		{
			kvp.Value.fade(0.0f, duration);
		}

		// Pooling is scheduled with the same duration, so units are returned only after they have
		// faded out.
		GameHelper.wait_to_call(this, pool_all_units, duration);
	}

	//----------------------------------------------------------------------------
	public WorldObjectUnit get_world_object(IntVector2 board_position)
	{
		// The unit model comes from the art sandbox or from the current battle. With no battle,
		// the lookup ends with null.
		UnitManager unit_manager;
		if (Bootstrapper.IsSandbox)
		{
			unit_manager = ArtSandbox.Instance.UnitManager;
		}
		else
		{
			unit_manager = Main.BattleManager.Battle?.UnitManager;
		}

		if (unit_manager == null)
		{
			return null;
		}

		// Resolves the cell to a model unit first, then maps it to its scene object by InstanceID.
		UnitBase unit = unit_manager.get_unit(board_position);
		return get_world_object(unit);
	}

	//----------------------------------------------------------------------------
	public WorldObjectUnit get_world_object(UnitBase unit)
	{
		// Returns null for a null unit, and for a unit without an entry in m_units, such as a dead
		// unit already removed.
		WorldObjectUnit world_object_unit = null;
		if (unit != null)
		{
			if (m_units.TryGetValue(unit.InstanceID, out world_object_unit))
			{
				return world_object_unit;
			}
		}
		return null;
	}

	//----------------------------------------------------------------------------
	public WorldObjectUnit get_tower(BattlePlayerType owner_type)
	{
		// Linear scan of live units, returning the first tower owned by owner_type. Previews are
		// not in m_units, so they are never returned.
		foreach (KeyValuePair<int, WorldObjectUnit> kvp in m_units)
		{
			if (kvp.Value.Unit.UnitType == UnitType.Tower && kvp.Value.OwnerType == owner_type)
			{
				return kvp.Value;
			}
		}
		return null;
	}

	//----------------------------------------------------------------------------
	public void setup()
	{
		// Events are only handled after this subscription, and the starting time scale comes from
		// the AB speed coefficient.
		add_listeners();

		set_time_scale(((ABVariable<float>)ABVariables.BATTLES_UNIT_SPEED_COEFFICIENT).Value);
	}

	//----------------------------------------------------------------------------
	public WorldObjectProjectile spawn_projectile(ResourceID resource_id)
	{
		return spawn_projectile<WorldObjectProjectile>(resource_id);
	}

	//----------------------------------------------------------------------------
	public T spawn_projectile<T>(ResourceID resource_id) where T : WorldObjectProjectile
	{
		// A failed creation is returned as null without being registered.
		T projectile = ResourceManager.create<T>(resource_id, m_temp_object_container);
		if (projectile == null) { return null; }
		// Activates the object, runs its spawn, and registers it for time scaling and pooling.
		spawn(projectile);
		return projectile;
	}


	//----------------------------------------------------------------------------
	public static bool should_show_tutorial_move_ghost()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null) { return false; }
		return should_show_tutorial_move_ghost(battle.ForcedMove);
	}

	//----------------------------------------------------------------------------
	public static bool should_show_tutorial_move_ghost(ForcedMove forced_move)
	{
		// True only for a forced unit move during the TutorialBattle01 tutorial. Every other case,
		// including a null move, gives false.
		if (forced_move == null || forced_move.MoveType != ForcedMoveType.UnitMove) { return false; }

		// only in a tutorial
		return (TutorialManager.Instance.CurrentTutorial is TutorialBattle01);
	}


	//============================================================================
	private void add_listeners()
	{
		// These handlers subscribe to static events.
		Battle.on_battle_debug_clearing_all_units_event += on_battle_debug_clearing_all_units_listener;
		Battle.on_battle_debug_setting_deck_event += on_battle_debug_setting_deck_listener;
		Battle.on_battle_debug_unit_toggling_owner_event += on_battle_debug_unit_toggling_owner_listener;
		Battle.on_battle_init_start_event += on_battle_init_start_listener;
		Battle.on_battle_over_event += on_battle_over_listener;
		Battle.on_battle_quit_event += on_battle_quit_listener;

		BattleEventBase.on_battle_event_preview_event += on_battle_event_preview_listener;
		BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;
		BattleTutorial.on_battle_tutorial_force_move_complete_event += on_battle_tutorial_force_move_complete_listener;
		BattleTutorial.on_battle_tutorial_pause_event += on_battle_tutorial_pause_listener;
		UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
		UnitActionBase.on_unit_action_complete_event += on_unit_action_complete_listener;
		UnitBase.on_unit_force_sychronize_event += on_unit_force_sychronize_listener;
		UnitBase.on_unit_spawn_event += on_unit_spawn_listener;
		WorldObjectProjectile.on_projectile_faded_event += on_projectile_faded_listener;

		// In the sandbox, spawn_unit does nothing, so objects created there register themselves
		// through this event instead.
		if (Bootstrapper.IsSandbox)
		{
			WorldObjectBase.on_world_object_spawn_event += on_world_object_spawn_listener;
		}
	}

	//----------------------------------------------------------------------------
	private void on_battle_debug_clearing_all_units_listener(Battle battle)
	{
		// The loop runs backwards so RemoveAt does not shift entries that have not been visited
		// yet. Towers are skipped, and every other unit object is dropped from all three
		// collections.
		for (int i = m_spawned_objects.Count - 1; i >= 0 ; --i)
		{
			WorldObjectUnit world_object = m_spawned_objects[i] as WorldObjectUnit;
			if (world_object == null || world_object.Unit == null || world_object.Unit.UnitType == UnitType.Tower) { continue; }

			world_object.return_to_pool();
			m_spawned_objects.RemoveAt(i);
			m_units.Remove(world_object.Unit.InstanceID);
			m_preview_units.Remove(world_object.Unit.InstanceID);
		}
	}

	//----------------------------------------------------------------------------
	private void on_battle_debug_setting_deck_listener(Battle battle)
	{
		// Same removal as the handler above, but only tower objects are removed.
		for (int i = m_spawned_objects.Count - 1; i >= 0 ; --i)
		{
			WorldObjectUnit world_object = m_spawned_objects[i] as WorldObjectUnit;
			if (world_object == null || world_object.Unit == null || world_object.Unit.UnitType != UnitType.Tower) { continue; }

			world_object.return_to_pool();
			m_spawned_objects.RemoveAt(i);
			m_units.Remove(world_object.Unit.InstanceID);
			m_preview_units.Remove(world_object.Unit.InstanceID);
		}
	}

	//----------------------------------------------------------------------------
	private void on_battle_debug_unit_toggling_owner_listener(int unit_id)
	{
		// Removes the objects of the unit whose owner is being toggled, so a later spawn event can
		// recreate them.
		for (int i = m_spawned_objects.Count - 1; i >= 0 ; --i)
		{
			WorldObjectUnit world_object = m_spawned_objects[i] as WorldObjectUnit;
			if (world_object == null || world_object.Unit == null || world_object.Unit.InstanceID != unit_id) { continue; }

			world_object.return_to_pool();
			m_spawned_objects.RemoveAt(i);
			m_units.Remove(world_object.Unit.InstanceID);
			m_preview_units.Remove(world_object.Unit.InstanceID);
		}
	}


	//----------------------------------------------------------------------------
	private void pool_all_world_objects()
	{
		// Null entries are skipped, then all three collections are emptied together.
		for (int i = 0; i < m_spawned_objects.Count; ++i)
		{
			if (m_spawned_objects[i] != null)
			{
				m_spawned_objects[i].return_to_pool();
			}
		}

		m_spawned_objects.Clear();
		m_units.Clear();
		m_preview_units.Clear();
	}

	//----------------------------------------------------------------------------
	private void pool_all_units()
	{
		// Units are pooled and removed from m_spawned_objects. Preview objects are not pooled
		// here; only their dictionary is emptied.
		foreach (KeyValuePair<int, WorldObjectUnit> kvp in m_units)
		{
			kvp.Value.return_to_pool();
			m_spawned_objects.Remove(kvp.Value);
		}

		m_units.Clear();
		m_preview_units.Clear();
	}

	//----------------------------------------------------------------------------
	private void pool_world_object(WorldObjectBase world_object)
	{
		// Only objects still registered are pooled, so a second call for the same object does
		// nothing.
		if (m_spawned_objects.Remove(world_object) == false)
		{
			return;
		}

		if (Bootstrapper.IsSandbox)
		{
			// The sandbox only deactivates objects instead of returning them to the pool.
			world_object.gameObject.SetActive(false);
		}
		else
		{
			world_object.return_to_pool();
		}
	}

	//----------------------------------------------------------------------------
	private void set_time_scale(float time_scale)
	{
		// Negative scales are ignored, while zero is accepted and acts as a pause.
		if (time_scale < 0) { return; }
		TimeScale = time_scale;

		for (int i = 0; i < m_spawned_objects.Count; ++i)
		{
			// Every registered object, previews and projectiles included, gets the new scale with
			// a second argument of 0.
			m_spawned_objects[i].set_time_scale(time_scale, 0);
		}
	}

	//----------------------------------------------------------------------------
	private void spawn(WorldObjectBase world_object)
	{
		// The object is activated before its spawn runs.
		world_object.gameObject.SetActive(true);
		world_object.spawn();

		m_spawned_objects.Add(world_object);
	}

	//----------------------------------------------------------------------------
	private WorldObjectUnit spawn_preview(UnitActionBase unit_action)
	{
		return spawn_preview(unit_action.Unit, unit_action.Position);
	}

	//----------------------------------------------------------------------------
	private WorldObjectUnit spawn_preview(UnitBase unit, IntVector2 board_position)
	{
		ResourceID resource_id = unit.WorldObjectResourceID;

		WorldObjectUnit preview = ResourceManager.create<WorldObjectUnit>(resource_id, m_temp_object_container);
		if (preview == null)
		{
			// Falls back to the tower or unit default resource when the unit's own resource cannot
			// be created.
			resource_id = (unit.UnitType == UnitType.Tower) ? m_fallback_tower_resource_id : m_fallback_unit_resource_id;
			preview = ResourceManager.create<WorldObjectUnit>(resource_id, m_temp_object_container);
		}

		preview.gameObject.SetActive(true);

		preview.set_unit(unit);
		preview.set_time_scale(TimeScale, 0);
		// Keyed by InstanceID, so a newer preview of the same unit replaces the dictionary entry.
		m_preview_units[unit.InstanceID] = preview;

		preview.preview_spawn(board_position);

		// Registered like any spawned object, so it follows time-scale changes and is pooled on
		// quit.
		m_spawned_objects.Add(preview);
		return preview;
	}

	//----------------------------------------------------------------------------
	private void spawn_unit(UnitBase unit)
	{
		// In the sandbox, unit objects arrive through on_world_object_spawn_listener.
		if (Bootstrapper.IsSandbox)
		{
			return;
		}

		ResourceID resource_id = unit.WorldObjectResourceID;

		WorldObjectUnit world_object = ResourceManager.create<WorldObjectUnit>(resource_id, m_temp_object_container);
		if (world_object == null)
		{
			resource_id = (unit.UnitType == UnitType.Tower) ? m_fallback_tower_resource_id : m_fallback_unit_resource_id;
			world_object = ResourceManager.create<WorldObjectUnit>(resource_id, m_temp_object_container);
		}

		// The model unit is attached before spawn runs and before the InstanceID lookup below.
		world_object.set_unit(unit);
		spawn(world_object);
		if (world_object != null)
		{
			m_units[world_object.Unit.InstanceID] = world_object;
		}
	}

	//----------------------------------------------------------------------------
	private IEnumerator time_scale_coroutine()
	{
		// With no active definition, the handle is cleared and nothing changes.
		if (m_active_time_scale == null) { m_coroutine_time_scale = null; yield break; }

		set_time_scale(m_active_time_scale.TimeScale);

		// WaitForSeconds follows Unity's Time.timeScale, not this manager's TimeScale.
		yield return new WaitForSeconds(m_active_time_scale.Duration);

		// After the duration, the AB speed coefficient is restored and both fields are cleared so
		// the next hit starts fresh.
		set_time_scale(((ABVariable<float>)ABVariables.BATTLES_UNIT_SPEED_COEFFICIENT).Value);
		m_active_time_scale = null;
		m_coroutine_time_scale = null;
	}


	//============================================================================
	private void on_battle_event_preview_listener(BattleEventBase battle_event)
	{
		// Only spawn and move events get a preview; every other event is ignored.
		if (!(battle_event is UnitActionSpawn) && !(battle_event is UnitActionMove)) { return; }
		UnitActionBase unit_action = battle_event as UnitActionBase;
		spawn_preview(unit_action);
	}

	//----------------------------------------------------------------------------
	private void on_battle_init_start_listener(Battle battle, bool is_reconnecting)
	{
		// Resets to the AB coefficient, so a pause or a tower-destroyed slow-down does not carry
		// into the next battle.
		set_time_scale(((ABVariable<float>)ABVariables.BATTLES_UNIT_SPEED_COEFFICIENT).Value);
	}

	//----------------------------------------------------------------------------
	private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
	{
		if (battle.WasTowerDestroyed)
		{
			set_time_scale(m_tower_destroyed_time_scale);
		}
	}

	//----------------------------------------------------------------------------
	private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
	{
		if (m_coroutine_time_scale != null)
		{
			// Stops a pending restore before everything is pooled.
			StopCoroutine(m_coroutine_time_scale);
		}

		pool_all_world_objects();
	}

	//----------------------------------------------------------------------------
	private void on_projectile_faded_listener(WorldObjectProjectile projectile)
	{
		// Projectiles announce the end of their fade, and that is when they are pooled.
		pool_world_object(projectile);
	}

	//----------------------------------------------------------------------------
	private void on_unit_action_begin_listener(UnitActionBase action)
	{
		BattleEventDamage damage_action = action as BattleEventDamage;
		if (damage_action == null) { return; }

		// Strict comparison: with the default threshold of 0.15, an intensity of 0.2 plays the
		// sound and 0.15 does not. The sound does not depend on the time-scale checks below.
		if (HeavyHitIntensityThreshold < damage_action.DamageIntensity)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_sound_heavy_hit);
		}

		// Example: with thresholds ordered [0.8, 0.5] and intensity 0.6, the 0.8 entry fails and
		// the 0.5 entry is chosen.
		TimeScaleDefinition time_scale_definition = m_time_scale_definitions.Find(x => { return x.DamageIntensityThreshold < damage_action.DamageIntensity; });
		if (time_scale_definition == null) { return; }

		// A running effect with a higher threshold is kept. For example, an active 0.8 ignores a
		// new 0.5, while an active 0.5 is replaced by 0.8, and equal thresholds replace each other
		// and restart the timer.
		if (m_active_time_scale != null && m_active_time_scale.DamageIntensityThreshold > time_scale_definition.DamageIntensityThreshold) { return; }

		m_active_time_scale = time_scale_definition;

		if (m_coroutine_time_scale != null)
		{
			// Stopping the old coroutine restarts the duration from this hit.
			StopCoroutine(m_coroutine_time_scale);
		}
		m_coroutine_time_scale = StartCoroutine(time_scale_coroutine());
	}

	//----------------------------------------------------------------------------
	private void on_unit_action_complete_listener(UnitActionBase action)
	{
		// Only acts once a dead unit has no queued actions left, so its remaining actions, such as
		// a death, can finish first.
		if (action.Unit == null || !action.Unit.IsDead || action.Unit.ActionQueue.Count > 0) { return; }

		WorldObjectUnit world_object_unit = null;
		if (m_units.TryGetValue(action.Unit.InstanceID, out world_object_unit) == false) { return; }

		// The entry is removed at once so lookups stop finding the unit, while pooling is deferred
		// through GameHelper.wait_to_call.
		m_units.Remove(action.Unit.InstanceID);
		GameHelper.wait_to_call(this, delegate() { pool_world_object(world_object_unit); });
	}

	//----------------------------------------------------------------------------
	private void on_unit_force_sychronize_listener(UnitBase unit)
	{
		// This is meant to handle the situation where a unit force sync occurs
		// that would hide a spawned unit that should be othewise visible
		// but before it's become visible through a spawn
		if (m_units.ContainsKey(unit.InstanceID) == false)
		{
			// A unit that already has an object is skipped, which avoids creating a duplicate.
			spawn_unit(unit);
		}
	}

	//----------------------------------------------------------------------------
	private void on_unit_spawn_listener(UnitBase unit)
	{
		spawn_unit(unit);
	}

	//----------------------------------------------------------------------------
	private void on_world_object_spawn_listener(WorldObjectBase world_object)
	{
		// add_unique keeps a self-announcing object from being listed twice.
		m_spawned_objects.add_unique(world_object);
		WorldObjectUnit world_object_unit = world_object as WorldObjectUnit;
		if (world_object_unit != null)
		{
			m_units[world_object_unit.Unit.InstanceID] = world_object_unit;
		}
	}

	//----------------------------------------------------------------------------
	private void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type)
	{
		if (should_show_tutorial_move_ghost(forced_move))
		{
			// Any existing preview is replaced by a single ghost.
			clear_preview_internal();

			UnitBase unit = forced_move.Unit;
			IntVector2 target = forced_move.Target;
			WorldObjectUnit unit_ghost = spawn_preview(unit, target);
			List<IntVector2> path = unit.get_path_with_end_point(target);
			// The path is prefixed with the unit's current cell, so the ghost's move starts where
			// the unit stands.
			path.Insert(0, unit.BoardPosition);
			unit_ghost.move_ghost(new UnitActionMove(unit, path));
		}
	}

	//----------------------------------------------------------------------------
	private void on_battle_tutorial_force_move_complete_listener(ForcedMove forced_move)
	{
		if (should_show_tutorial_move_ghost(forced_move))
		{
			// The internal clear is used because clear_preview would refuse while this same ghost
			// condition holds.
			clear_preview_internal();
		}
	}

	//----------------------------------------------------------------------------
	private void on_battle_tutorial_pause_listener(bool paused)
	{
		// Unpausing restores the AB coefficient rather than whatever scale was active before the
		// pause.
		set_time_scale(paused ? 0 : ((ABVariable<float>)ABVariables.BATTLES_UNIT_SPEED_COEFFICIENT).Value);
	}


	//============================================================================
	[Conditional("DEBUG")]
	public void debug_toggle_pause()
	{
		// With Conditional("DEBUG"), calls to this method are removed from builds where DEBUG is
		// not defined.
		set_time_scale((TimeScale > 0) ? 0 : ((ABVariable<float>)ABVariables.BATTLES_UNIT_SPEED_COEFFICIENT).Value);
	}

	//============================================================================
	private void Awake()
	{
		// The static accessors and the TimeScale users rely on this assignment.
		Instance = this;
	}
}
