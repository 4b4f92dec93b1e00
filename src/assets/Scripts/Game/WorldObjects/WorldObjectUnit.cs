/*
 * Drives the on-board visual of one battle unit: it turns the unit's logic-side actions into
 * animator triggers, movement, visual effects and sounds, and it completes each action once its
 * visuals finish. Static events from unit actions, the battle, status effects and projectiles
 * reach it through the listeners registered in add_listeners. The queue and trigger listeners
 * pre-fire animator triggers through queue_animation, while on_unit_action_begin_listener hands
 * each action to a matching begin_ method. An action is completed at once when no animation
 * applies or the unit is frozen; otherwise completion waits for an animator state transition, a
 * projectile arrival, a coroutine or a timed callback, mostly through complete_current_action. The
 * action handlers share the pending target tiles, the projectiles in flight, the single pre-queued
 * animation and the per-status effect visuals, and they read the front of Unit.ActionQueue through
 * CurrentAction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



/// <summary>
/// Player facing card unit spawned by spell
/// </summary>
public class WorldObjectUnit : WorldObjectBase 
{
	/// <summary>
	/// Animator parameter names are hashed once so that per-frame animator calls avoid string
	/// lookups; these private ones are parameters set through set_animation_parameter.
	/// </summary>
	private static readonly int ANIM_PARAM_IS_ENRAGED			= Animator.StringToHash("is_enraged");
	private static readonly int ANIM_PARAM_IS_MOVING			= Animator.StringToHash("is_moving");
	private static readonly int ANIM_PARAM_NORMALIZED_SPEED_FACTOR	= Animator.StringToHash("normalized_speed_factor");
	private static readonly int ANIM_PARAM_NUM_TARGETS			= Animator.StringToHash("num_targets");

	/// <summary>
	/// Trigger hashes are public so other classes can reference them; setup_animations later
	/// re-checks several of them against the states the unit's state machine actually has.
	/// </summary>
	public static readonly int ANIM_TRIGGER_ON_ATTACK			= Animator.StringToHash("on_attack");
	public static readonly int ANIM_TRIGGER_ON_BATTLECRY		= Animator.StringToHash("on_battlecry");
	public static readonly int ANIM_TRIGGER_ON_BLINK			= Animator.StringToHash("on_blink");
	public static readonly int ANIM_TRIGGER_ON_CELEBRATE		= Animator.StringToHash("on_celebrate");
	public static readonly int ANIM_TRIGGER_ON_DEATHRATTLE		= Animator.StringToHash("on_deathrattle");
	public static readonly int ANIM_TRIGGER_ON_FLINCH 			= Animator.StringToHash("on_flinch");
	public static readonly int ANIM_TRIGGER_ON_SUMMON			= Animator.StringToHash("on_summon");
	public static readonly int ANIM_TRIGGER_ON_TAUNT 			= Animator.StringToHash("on_taunt");

	#region Serialized Variables

	/// <summary>
	/// Per-state sounds that on_anim_state_transition_listener plays or stops on state enter or
	/// exit; that listener iterates this list without a null check, so it must at least be an empty
	/// list.
	/// </summary>
	[SerializeField] private List<AnimimationSoundData> m_animation_sounds	= null;
	/// <summary>
	/// Maximum lean in degrees while moving; zero or less turns banking off in move_coroutine.
	/// </summary>
	[SerializeField] private float m_bank_angle_max							= 0f;
	/// <summary>
	/// blink_coroutine waits a random time between the min and max delay before each blink; a max
	/// of zero or less disables blinking.
	/// </summary>
	[SerializeField] private float m_blink_delay_max						= 0f;
	[SerializeField] private float m_blink_delay_min						= 0f;

	/// <summary>
	/// Index into m_visual_effects for the death effect; -2 uses the owner-based effect from
	/// VisualEffectsManager, and any other invalid index spawns nothing, so the die action
	/// completes at once.
	/// </summary>
	[SerializeField]
	[VisualEffectIndexAttribute(true)]
	private int m_effect_index_death										= -2; // -2 is used as a value to force look up of improved death vfx

	/// <summary>
	/// Same rule as the death index: -2 uses the manager's owner-based summon effect, a valid index
	/// spawns that entry, anything else spawns nothing.
	/// </summary>
	[SerializeField]
	[VisualEffectIndexAttribute(true)]
	private int m_effect_index_summon										= -2; // -2 is used as a value to force look up of improved summon vfx

	/// <summary>
	/// Seconds that trigger_death_sequence waits after slowing the animator to zero before it
	/// completes the lethal damage action.
	/// </summary>
	[SerializeField] private float m_death_delay							= 0f;
	/// <summary>
	/// on_owner_changed swaps the material slot whose main texture matches m_material_local for the
	/// enemy or local material; no swap happens unless both are assigned.
	/// </summary>
	[SerializeField] private Material m_material_enemy						= null;
	[SerializeField] private Material m_material_local						= null;
	/// <summary>
	/// Degrees added to WorldObjectManager.UnitPitch when tilting m_transform_pitch.
	/// </summary>
	[SerializeField] private float m_pitch_modifier 						= 0f;
	/// <summary>
	/// Resolved per owner in launch_projectile; if it gives no valid resource, the hit is resolved
	/// immediately without a projectile.
	/// </summary>
	[SerializeField] private BattlePlayerResourceID m_projectile_resource_id= null;

	[SerializeField] private PlaySoundData m_sound_attack_contact			= null;

	/// <summary>
	/// Chooses which arena footstep effect move_coroutine spawns; None spawns no footsteps.
	/// </summary>
	[SerializeField] private UnitStepSize m_step_size						= UnitStepSize.Small;

	/// <summary>
	/// Per-tile offsets matched against the tile after BoardManager's inversion, so they are
	/// authored in the un-inverted board space.
	/// </summary>
	[SerializeField] private WorldObjectBoardPositionOffsetData[] m_spawn_position_offsets	= null;

	/// <summary>
	/// Layer used while a spawn action is current; on_anim_summon_complete puts the object back on
	/// LayerDefinitions.Units.
	/// </summary>
	[SerializeField]
	[Layer]
	private int m_spawn_layer 												= 9;

	/// <summary>
	/// Child transform that carries both the pitch tilt and the per-tile position offset; when it
	/// is null, offsets are ignored and OffsetPosition falls back to Position.
	/// </summary>
	[SerializeField] private Transform m_transform_pitch					= null;

	/// <summary>
	/// Delay passed to BoardManager.flash_tiles after each pending event is performed.
	/// </summary>
	[SerializeField] private float m_tile_flash_delay						= 0f;

	/// <summary>
	/// Invalid disables the tile flash in perform_pending_event.
	/// </summary>
	[SerializeField] private VisualEffectTileFlashType m_tile_flash_type	= VisualEffectTileFlashType.Invalid;
	[SerializeField] private TweenScale m_tween_deselect					= null;
	[SerializeField] private UITweener m_tween_freeze_flinch				= null;
	[SerializeField] private UITweener m_tween_pulse						= null;
	[SerializeField] private TweenScale m_tween_select						= null;

	/// <summary>
	/// Impact effects keyed by impact type; get_impact_effect_id picks one of them, and this list
	/// is searched without a null check.
	/// </summary>
	[SerializeField] private List<VisualEffecttImpactResourceID> m_visual_effects_impact = null;
	#endregion
	
	
	#region Public Properties
	/// <summary>
	/// Returns true if the unit is selected
	/// </summary>
	public bool IsSelected
	{
		get;
		private set;
	}

	/// <summary>
	/// Returns the unit associated with this world object
	/// </summary>
	public UnitBase Unit
	{
		get;
		private set;
	}

	/// <summary>
	/// Set when a die action is queued for this unit and cleared on spawn; while it is set,
	/// begin_enrage skips the enrage animation and effect.
	/// </summary>
	public bool WillDie
	{
		get;
		private set;
	}

	// Public
	public AnimStateMachineUnit AnimStateMachine 
	{ 
		get
		{
			return m_anim_state_machine_unit;
		}
	}

	public IntVector2 BoardPosition
	{
		get
		{
			// Returns null rather than throwing when no logic unit is attached yet.
			return Unit != null ? Unit.BoardPosition : null;
		}
	}

	public UnitActionBase CurrentAction
	{
		get
		{
			// Only the front of the queue can be current, and only once it is active; a front that
			// is queued but not yet begun yields null.
			if(Unit == null || Unit.ActionQueue.Count == 0)
			{
				return null;
			}

			return Unit.ActionQueue[0].IsActive ? Unit.ActionQueue[0] : null;
		}
	}

	public UnitActionBase NextAction
	{
		get
		{
			if(Unit == null || Unit.ActionQueue.Count == 0)
			{
				return null;
			}

			// If the front has not begun, the front itself is next; otherwise the second entry is.
			// For example, [Attack active, Damage] gives Damage and [Move inactive] gives Move.
			if(Unit.ActionQueue[0].IsActive == false)
			{
				return Unit.ActionQueue[0];
			}

			return Unit.ActionQueue.Count > 1 ? Unit.ActionQueue[1] : null;
		}
	}

	/// <summary>
	/// Returns the position of the unit.
	/// Used for cameras
	/// </summary>
	public Vector3 OffsetPosition
	{
		get
		{
			// The pitch transform carries the per-tile offset, so its world position is where the
			// unit visibly stands.
			return m_transform_pitch != null ? m_transform_pitch.position : Position;
		}
	}

	#endregion


	#region Public Functions
	public override void return_to_pool()
	{
		// Puts back the material arrays recorded in load_visual_prefab so a pooled object does not
		// keep enemy or preview materials; each renderer must have an entry there, because the
		// dictionary indexer throws for a missing key.
		base.return_to_pool();

		for (int index = 0; index < m_renderers.Length; ++index)
		{
			Renderer renderer = m_renderers[index];
			renderer.sharedMaterials = m_materials_original[renderer];
		}
	}

	public override void set_time_scale(float time_scale, float ramp_duration = 0.0f)
	{
		// The speed modifier is folded in so freeze (0) and haste persist through global time
		// scale changes; for example, a time scale of 2 with haste passes 2 × 1.35 = 2.7 to the
		// base.
		base.set_time_scale(time_scale * m_anim_speed_modifier, ramp_duration);
	}

	public override void spawn()
	{
		base.spawn();

		// While a spawn action is current, the object stays on the spawn layer until the summon
		// animation finishes.
		bool is_spawning = CurrentAction is UnitActionSpawn;
		if(is_spawning == true && m_spawn_layer != LayerDefinitions.Units)
		{
			set_layer(m_spawn_layer);
		}
		else
		{
			set_layer(LayerDefinitions.Units);
		}

		// Pooled objects are reused, so the death flags from a previous life must be cleared here.
		m_will_deathrattle = false;
		WillDie = false;
		update_position_offset(get_spawn_position_offset(Unit.BoardPosition));
		
		if(m_transform_pitch != null)
		{
			m_transform_pitch.localRotation = Quaternion.AngleAxis(WorldObjectManager.UnitPitch + m_pitch_modifier, Vector3.right);
		}

		if(m_animator != null)
		{
			m_animator.speed = WorldObjectManager.TimeScale;
			
			// This is the inverse of the global time scale; with a TimeScale of 2 the parameter is
			// 0.5.
			set_animation_parameter(ANIM_PARAM_NORMALIZED_SPEED_FACTOR, 1f / WorldObjectManager.TimeScale);
			set_animation_parameter(ANIM_PARAM_NUM_TARGETS, 0);

			int anim_state_hash = AnimStateMachineIdle.STATE_HASHES[IdleAnimType.Normal];
			// The idle state is forced only when not spawning, so the summon animation that the
			// spawn action triggers is not overridden.
			if(is_spawning == false && m_animator.HasState(0, anim_state_hash))
			{
				m_animator.Play(anim_state_hash);
			}
		}

		// Apply any status effects the unit already has
		for(int index = 0; index < Unit.StatusEffects.Count; ++index)
		{
			// Passing true applies freeze speed immediately and skips screen darkening for effects
			// the unit already had before this object spawned.
			apply_status_effect(Unit.StatusEffects[index], true);
		}
	}

	public override VisualEffectBase spawn_visual_effect(int index)
	{
		// Effects spawned during an attack are placed at the attacked tile's world position rather
		// than at this unit; other actions use the base placement.
		UnitActionAttack action_attack = CurrentAction as UnitActionAttack;
		if(action_attack == null)
		{
			return base.spawn_visual_effect(index);
		}

		if(m_visual_effects.is_index_valid(index) == false)
		{
			return null;
		}

		Vector3 position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(action_attack.TargetPosition);
		return m_visual_effects[index].spawn_effect(this, position);
	}

	public override void editor_validate()
	{
		for(int index = 0; index < m_visual_effects_impact.Count; ++index)
		{
		}
	}

	/// <summary>
	/// Starts a pulse animation on the unit
	/// </summary>
	public void begin_pulse()
	{
		UIHelper.play_tween(m_tween_pulse, true, true);
	}

	/// <summary>
	/// Ends the pulse animation on the unit and resets it to its starting position
	/// </summary>
	public void end_pulse()
	{
		UIHelper.stop_tween_and_reset(m_tween_pulse);
	}

	/// <summary>
	/// Looked up on the performer's world object, so OwnerType is the attacker's. Priority is
	/// battlecry, then deathrattle, then for attacks critical, enraged and normal, each falling
	/// through when no entry of that type exists; for example, a critical hit by an enraged unit
	/// with no AttackCritical entry gets AttackEnraged. Other action types return null.
	/// </summary>
	public ResourceID get_impact_effect_id(UnitActionBase action)
	{
		if(action == null)
		{
			return null;
		}

		VisualEffecttImpactResourceID impact_id = null;
		if(action is UnitActionBattlecry)
		{
			impact_id = m_visual_effects_impact.Find(x => x.ImpactType == VisualEffectImpactType.Battlecry);
			if(impact_id != null)
			{
				return impact_id.get_resource_id(OwnerType);
			}
		}

		if(action is UnitActionDeathrattle)
		{
			impact_id = m_visual_effects_impact.Find(x => x.ImpactType == VisualEffectImpactType.Deathrattle);
			if (impact_id != null)
			{
				return impact_id.get_resource_id(OwnerType);
			}
		}

		UnitActionAttack action_attack = action as UnitActionAttack;
		if(action_attack == null)
		{
			return null;
		}

		if(action_attack.IsCritical == true)
		{
			impact_id = m_visual_effects_impact.Find(x => x.ImpactType == VisualEffectImpactType.AttackCritical);
			if(impact_id != null)
			{
				return impact_id.get_resource_id(OwnerType);
			}
		}

		if(Unit.IsEnraged == true)
		{
			impact_id = m_visual_effects_impact.Find(x => x.ImpactType == VisualEffectImpactType.AttackEnraged);
			if(impact_id != null)
			{
				return impact_id.get_resource_id(OwnerType);
			}
		}

		impact_id = m_visual_effects_impact.Find(x => x.ImpactType == VisualEffectImpactType.AttackNormal);
		return impact_id != null ? impact_id.get_resource_id(OwnerType) : null;
	}

	/// <summary>
	/// Spawns a projectile from the current action target position
	/// </summary>
	public void launch_projectile()
	{
		// Each call fires at most one shot; tower abilities handle their own visuals and skip
		// target popping entirely.
		UnitActionBase action = CurrentAction;
		if(action == null)
		{
			return;
		}
			
		if(action is UnitActionTowerAbility)
		{
			(action as UnitActionTowerAbility).spawn_visuals();
			return;
		}

		if(m_targets == null || m_targets.Count == 0)
		{
			return;
		}

		// Consumes one target tile and tells the animator how many remain, so the animation can
		// loop for further shots.
		IntVector2 target = m_targets.pop();
		set_animation_parameter(ANIM_PARAM_NUM_TARGETS, m_targets.Count);

		ResourceID proj_resource_id = m_projectile_resource_id.get_resource_id(OwnerType);
		if(proj_resource_id == null || proj_resource_id.IsValid == false)
		{
			// Without a projectile, the effect on the target is resolved immediately instead of on
			// arrival.
			perform_pending_event(target);
			return;
		}

		WorldObjectProjectileUnit world_object_projectile = MonoBehaviourSingleton<WorldObjectManager>.Instance.spawn_projectile<WorldObjectProjectileUnit>(proj_resource_id);
		if(world_object_projectile == null)
		{
			perform_pending_event(target);
			return;
		}

		// Tracked so complete_current_action waits until on_projectile_target_reached_listener has
		// seen every projectile land.
		m_launched_projectiles.Add(world_object_projectile);
		WorldObjectUnit world_object_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(target);

		// A projectile homes on a world object when the tile holds one and otherwise flies to the
		// tile itself.
		if(world_object_unit != null)
		{
			world_object_projectile.launch(this, world_object_unit);
		}
		else
		{
			world_object_projectile.launch(this, target);
		}
	}

	/// <summary>
	/// Performs pending event on the target position
	/// </summary>
	public void perform_pending_event(IntVector2 target_position = null)
	{
		// With no explicit tile, the next remaining target from m_targets is used; when both are
		// absent there is nothing to resolve.
		if(target_position == null && m_targets.Count == 0)
		{
			return;
		}

		UnitActionBase action = CurrentAction;
		if(action == null)
		{
			return;
		}

		if(target_position == null)
		{
			target_position = m_targets.pop();
			set_animation_parameter(ANIM_PARAM_NUM_TARGETS, m_targets.Count);
		}

		// Fires the action's sub-events at the target tile; when a pending event also sits on this
		// unit's own tile, its sub-events are fired there with the flag set to false.
		action.trigger_sub_events(target_position, true);

		int unit_tile_index = action.PendingEvents.FindIndex(x => x.Position == BoardPosition);
		if(action.PendingEvents.is_index_valid(unit_tile_index) == true)
		{
			action.trigger_sub_events(BoardPosition, false);
		}
		
		if(m_tile_flash_type != VisualEffectTileFlashType.Invalid)
		{
			// The flash uses the unit's splash ability when it has one, which may be null.
			CardAbilityReferenceSplash action_splash = Unit.Abilities.FirstOrDefault(x => x is CardAbilityReferenceSplash) as CardAbilityReferenceSplash;
			MonoBehaviourSingleton<BoardManager>.Instance.flash_tiles(m_tile_flash_type, target_position, action_splash, m_tile_flash_delay);
		}
	}

	/// <summary>
	/// Selects/deselects the world object unit
	/// </summary>
	public void select(bool selected)
	{
		// Repeated calls with the same state do nothing, so tweens are not restarted.
		if(selected == IsSelected)
		{
			return;
		}

		IsSelected = selected;

		// The outline is driven by one shared property block, written to every renderer.
		m_mat_property_block.SetFloat(s_outline_width_id, selected ? OUTLINE_WIDTH : 0f);
		for(int index = 0; index < m_renderers.Length; ++index)
		{
			m_renderers[index].SetPropertyBlock(m_mat_property_block);
		}

		if(selected == true)
		{
			// While actions are queued, the select tween is skipped; complete_current_action
			// scales the unit to the select size once the queue empties.
			if(Unit.ActionQueue.Count == 0)
			{
				UIHelper.play_tween(m_tween_select, true, true);
			}
		}
		else
		{
			UIHelper.play_tween(m_tween_deselect, true, true);
		}
	}

	/// <summary>
	/// Hit-stop: the animator is held at zero speed for the duration and then restored to the
	/// global time scale, with the speed modifier reapplied by set_time_scale. During an attack the
	/// attacked unit's world object is paused for the same duration.
	/// </summary>
	public void pause_animation(float pause_duration)
	{
		set_time_scale(0f, 0f);
		GameHelper.wait_to_call(this, () =>
		{
			set_time_scale(WorldObjectManager.TimeScale, 0f);
		}, pause_duration);

		UnitActionAttack action_attack = CurrentAction as UnitActionAttack;
		if (action_attack == null || action_attack.TargetUnit == null)
		{
			return;
		}

		WorldObjectUnit world_object = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(action_attack.TargetUnit);
		if (world_object == null)
		{
			return;
		}

		world_object.pause_animation(pause_duration);
	}

	/// <summary>
	/// Used for placement previews: it sets up the object at the given tile without a logic unit's
	/// action, muted, with preview materials on every slot and the select tween sampled at its end,
	/// and it does not reapply status effects.
	/// </summary>
	public void preview_spawn(IntVector2 board_position)
	{
		base.spawn();

		m_will_deathrattle = false;
		IsMute = true;
		WillDie = false;

		update_position_offset(get_spawn_position_offset(board_position));

		if(m_transform_pitch != null)
		{
			m_transform_pitch.localRotation = Quaternion.AngleAxis(WorldObjectManager.UnitPitch + m_pitch_modifier, Vector3.right);
		}

		if(m_animator != null)
		{
			m_animator.speed = WorldObjectManager.TimeScale;

			int anim_state_hash = AnimStateMachineIdle.STATE_HASHES[IdleAnimType.Normal];
			if(m_animator.HasState(0, anim_state_hash))
			{
				m_animator.Play(anim_state_hash);
			}
		}

		replace_materials(OwnerType == BattlePlayerType.Enemy ? WorldObjectManager.MaterialPreviewEnemy : WorldObjectManager.MaterialPreviewLocal);
		// Sampling at 1 shows the fully selected scale immediately, without animating.
		m_tween_select.Sample(1f, true);
	}

	/// <summary>
	/// Resets the unit to its initial position
	/// </summary>
	public void reset_unit()
	{
		Position		= MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(Unit.BoardPosition);
		m_queued_animation = null;

		m_targets.Clear();
		m_launched_projectiles.Clear();

		while (Unit.ActionQueue.Count > 0)
		{
			Unit.ActionQueue.first().cancel();
		}
	}

	/// <summary>
	/// Sets the unit owned by this world object
	/// </summary>
	/// <param name="unit">Unit.</param>
	public void set_unit(UnitBase unit)
	{
		// Outside the sandbox a unit needs an owner to decide its side; in the sandbox the
		// object's existing OwnerType is kept.
		if(unit == null || (Bootstrapper.IsSandbox == false && unit.Owner == null))
		{
			return;
		}

		set_unit(unit, Bootstrapper.IsSandbox ? OwnerType : unit.Owner.BattlePlayerType);
	}
	/// <summary>
	/// Function to call when attack contact occurs
	/// </summary>
	public void trigger_attack_contact()
	{
		UnitActionAttack action_attack = CurrentAction as UnitActionAttack;
		if(action_attack != null)
		{
			try_play_sound(m_sound_attack_contact);

			// Critical hits add the shared critical sound on top of the unit's own contact sound.
			if(action_attack.IsCritical == true)
			{
				try_play_sound(WorldObjectManager.SoundCriticalHit);
			}
		}
	}

	/// <summary>
	/// Function to spawn VFX on critical strike
	/// </summary>
	public void trigger_critical_strike(float pause_duration)
	{
		UnitActionAttack action_attack = CurrentAction as UnitActionAttack;
		if(action_attack == null || action_attack.IsCritical == false)
		{
			return;
		}

		// Hit-stop first, then the flyoffs of the critical hit.
		pause_animation(pause_duration);
		action_attack.trigger_flyoffs();
	}

	/// <summary>
	/// Function to trigger death sequence
	/// </summary>
	public void trigger_death_sequence(float ramp_duration)
	{
		if (m_will_deathrattle)
		{
			return;
		}

		UnitActionBase action = CurrentAction;
		if(action == null || action.AnimationType != UnitAnimStateType.Flinch)
		{
			return;
		}

		BattleEventDamage action_damage = action as BattleEventDamage;
		if(action_damage == null || action_damage.HPNew > 0)
		{
			return;
		}

		set_time_scale(0f, ramp_duration);
		GameHelper.wait_to_call(this, () =>
		{
			// try_complete_action skips the action if something else already completed it during
			// the delay.
			try_complete_action(action);
		}, m_death_delay);
	}

	public void move_ghost(UnitActionMove action)
	{
		if(action.Path == null || m_move_speed <= 0f)
		{
			Position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(Unit.BoardPosition);
			return;
		}

		// Duration is tiles over tiles-per-second; for example, a 4-tile path at speed 2 and time
		// scale 1 takes 4 / (2 × 1) = 2 seconds.
		float move_duration = action.Path.Count / (m_move_speed * WorldObjectManager.TimeScale);
		// Unlike begin_move, this never completes the action: the ghost repeats the path without
		// footprints.
		StartCoroutine(move_ghost_coroutine(action, move_duration));
	}
	#endregion
	
	
	#region Private Static Functions
	#endregion
	
	
	#region Private Functions

	protected override Vector3 get_spawn_position_offset(IntVector2 board_position)
	{
		// The board-wide offset is looked up with the real tile, and the unit's own table with the
		// inverted tile.
		Vector3 global_offset = MonoBehaviourSingleton<BoardManager>.Instance.get_unit_global_spawn_position_offset(board_position);

		// if the tile needs to be inverted then invert it here for the position offset.
		board_position = MonoBehaviourSingleton<BoardManager>.Instance.convert_board_index_for_inversion(board_position);

		WorldObjectBoardPositionOffsetData unit_position_data = m_spawn_position_offsets.FirstOrDefault(x => x.BoardPosition == board_position);
		// A tile with no entry contributes zero, so only the global offset applies. For example, a
		// global offset of (0,0,0.1) plus an entry of (0.2,0,0) gives (0.2,0,0.1).
		return (unit_position_data != null ? unit_position_data.PositionOffset : MathHelper.VECTOR3_ZERO) + global_offset;
	}

	/// <summary>
	/// Updates the position offset of the unit
	/// </summary>
	protected override void update_position_offset(Vector3 position)
	{
		// The offset lives on the pitch transform's local position; without that transform,
		// offsets have no effect.
		if(m_transform_pitch != null)
		{
			m_transform_pitch.localPosition = position;
		}
	}

	/// <summary>
	/// Adds listeners
	/// </summary>
	protected override void add_listeners()
	{
		base.add_listeners();

		// These are static events, so every subscription here must be mirrored in
		// remove_listeners, or the object stays referenced and keeps reacting after removal.
		AnimStateMachineUnit.on_anim_state_transition_event += on_anim_state_transition_listener;
		Battle.on_battle_over_event += on_battle_over_listener;
		Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
		UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
		UnitActionBase.on_unit_action_queue_event += on_unit_action_queue_listener;
		UnitActionBase.on_unit_action_trigger_event += on_unit_action_trigger_listener;
		UnitBase.on_unit_status_effect_removed_event += on_unit_status_effect_removed_listener;
		UnitBase.on_unit_force_sychronize_event += on_unit_force_sychronize_listener;
		WorldObjectProjectile.on_projectile_target_reached_event += on_projectile_target_reached_listener;
		on_unit_enter_tile_event += on_unit_enter_tile_listener;
	}

	/// <summary>
	/// Removes listeners
	/// </summary>
	protected override void remove_listeners()
	{
		base.remove_listeners();

		AnimStateMachineUnit.on_anim_state_transition_event -= on_anim_state_transition_listener;
		Battle.on_battle_over_event -= on_battle_over_listener;
		Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
		UnitActionBase.on_unit_action_begin_event -= on_unit_action_begin_listener;
		UnitActionBase.on_unit_action_queue_event -= on_unit_action_queue_listener;
		UnitActionBase.on_unit_action_trigger_event -= on_unit_action_trigger_listener;
		UnitBase.on_unit_status_effect_removed_event -= on_unit_status_effect_removed_listener;
		UnitBase.on_unit_force_sychronize_event -= on_unit_force_sychronize_listener;
		WorldObjectProjectile.on_projectile_target_reached_event -= on_projectile_target_reached_listener;
		on_unit_enter_tile_event -= on_unit_enter_tile_listener;
	}

	/// <summary>
	/// Loads the unit's 3D asset
	/// </summary>
	protected override void load_visual_prefab()
	{
		base.load_visual_prefab();

		// Records each renderer's original materials before any swap; replace_materials and
		// return_to_pool both work from this record.
		for(int index = 0; index < m_renderers.Length; ++index)
		{
			Renderer renderer = m_renderers[index];
			m_materials_original[renderer] = renderer.sharedMaterials;
		}

		if (m_current_visual != null)
		{
			// Attaches the animation-event receiver to the loaded visual and points it back to
			// this object.
			AnimEventAttack anim_attack = m_current_visual.AddComponent<AnimEventAttack>();
			anim_attack.WorldObject = this;
		}
	}

	/// <summary>
	/// Called when the 3D asset has been loaded and initialized
	/// </summary>
	protected override void on_animator_ready()
	{
		base.on_animator_ready();

		if(m_animator == null)
		{
			return;
		}

		// Each state machine behaviour is given this object so it can call back into it.
		m_anim_state_machine_attack = m_animator.GetBehaviour<AnimStateMachineAttack>();
		if(m_anim_state_machine_attack != null)
		{
			m_anim_state_machine_attack.WorldObject = this;
		}

		m_anim_state_machine_flinch = m_animator.GetBehaviour<AnimStateMachineFlinch>();
		if(m_anim_state_machine_flinch != null)
		{
			m_anim_state_machine_flinch.WorldObject = this;
		}

		m_anim_state_machine_idle = m_animator.GetBehaviour<AnimStateMachineIdle>();
		if(m_anim_state_machine_idle != null)
		{
			m_anim_state_machine_idle.WorldObject = this;
		}

		m_anim_state_machine_unit = m_anim_state_machine as AnimStateMachineUnit;

		// setup_animations needs m_anim_state_machine_unit assigned first, and blink_coroutine
		// exits immediately if it is null.
		setup_animations();
		StartCoroutine(blink_coroutine());
	}

	/// <summary>
	/// Called when owner of this unit changed
	/// </summary>
	protected override void on_owner_changed()
	{
		base.on_owner_changed();

		// Enemy units are mirrored along x through ENEMY_SCALE.
		Scale = m_owner_type == BattlePlayerType.Enemy ? ENEMY_SCALE : Vector3.one;

		if(m_material_local != null && m_material_enemy != null)
		{
			Material material_new = OwnerType == BattlePlayerType.Enemy ? m_material_enemy : m_material_local;
			// Passing m_material_local as the old material swaps only the matching slot, always
			// starting from the recorded originals.
			replace_materials(material_new, m_material_local);
		}
	}

	/// <summary>
	/// Spawns sandbox content
	/// Only called in UnityEditor mode
	/// </summary>
	protected override void sandbox_spawn()
	{
		if(ArtSandbox.IsInitialized == false)
		{
			return;
		}

		if(Unit == null)
		{
			// The sandbox creates a logic unit at the tile under the object's current position.
			UnitBase unit = MonoBehaviourSingleton<ArtSandbox>.Instance.UnitManager.sandbox_create_unit(MonoBehaviourSingleton<BoardManager>.Instance.world_to_board(Position));
			set_unit(unit, OwnerType);
		}
	}

	/// <summary>
	/// Despawns sandbox content
	/// Only called in UnityEditor mode
	/// </summary>
	protected override void sandbox_despawn()
	{
		if(ArtSandbox.IsInitialized == true)
		{
			MonoBehaviourSingleton<ArtSandbox>.Instance.UnitManager.sandbox_despawn_unit(Unit);
		}

		Unit = null;
	}

	/// <summary>
	/// Adds the status effect visual effect
	/// </summary>
	private void add_status_effect(StatusEffectType status_effect_type, bool is_spawning)
	{
		// Reuses a live effect of the same type, so adding twice does not spawn a duplicate.
		if(m_status_effect_visuals.ContainsKey(status_effect_type) == false || m_status_effect_visuals[status_effect_type] == null)
		{
			m_status_effect_visuals[status_effect_type] = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(status_effect_type, this);
		}

		if(m_animator != null)
		{
			if (status_effect_type == StatusEffectType.Freeze)
			{
				// A freeze applied during spawn sets the speed here, because begin_freeze only
				// runs for a live freeze action.
				if(is_spawning == true)
				{
					m_anim_speed_modifier = 0.0f;
					set_time_scale(WorldObjectManager.TimeScale, WorldObjectManager.FreezeRampDuration);
				}
			}
			else if (status_effect_type == StatusEffectType.Haste)
			{
				// Haste raises the modifier to 1.35 and ramps the animator to the new speed.
				m_anim_speed_modifier = HASTE_ANIM_SPEED;
				set_time_scale(WorldObjectManager.TimeScale, WorldObjectManager.HasteRampDuration);
			}
		}

		// Effects restored on spawn do not darken the screen.
		if (is_spawning == true)
		{
			return;
		}

		VisualEffectBase visual_effect = m_status_effect_visuals[status_effect_type];
		if(visual_effect != null && visual_effect.DarkenScreen == true)
		{
			MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(visual_effect.LifeSpan, this);
		}
	}

	/// <summary>
	/// Removes the status effect visual effect
	/// </summary>
	/// <param name="status_effect_type">Status effect type.</param>
	private void remove_status_effect(StatusEffectType status_effect_type)
	{
		float visual_effect_duration = 0f;
		if(m_status_effect_visuals.ContainsKey(status_effect_type) == true && m_status_effect_visuals[status_effect_type] != null)
		{
			// The outro time is read before stop() so the removal effect can wait for the loop to
			// finish.
			visual_effect_duration = m_status_effect_visuals[status_effect_type].LoopOutroTime;
			m_status_effect_visuals[status_effect_type].stop();
			m_status_effect_visuals[status_effect_type] = null;
		}

		if(m_animator != null)
		{
			float ramp_duration = 0f;
			if(status_effect_type == StatusEffectType.Freeze)
			{
				// Thawing restores haste speed if haste is still present and normal speed
				// otherwise; losing haste keeps speed at 0 while frozen.
				m_anim_speed_modifier = Unit.StatusEffects.Contains(StatusEffectType.Haste) ? HASTE_ANIM_SPEED : 1f;
				ramp_duration = WorldObjectManager.UnfreezeRampDuration;
			}
			else if(status_effect_type == StatusEffectType.Haste)
			{
				m_anim_speed_modifier = Unit.IsFrozen ? 0f : 1f;
				ramp_duration = WorldObjectManager.HasteRampDuration;
			}

			set_time_scale(WorldObjectManager.TimeScale, ramp_duration);
		}

		if (visual_effect_duration > 0f)
		{
			// For example, with a 0.5 second outro the removal effect spawns 0.5 seconds after the
			// loop is stopped.
			GameHelper.wait_to_call(this, () =>
			{
				spawn_remove_status_visual_effect(status_effect_type);
			}, visual_effect_duration);
		}
		else
		{
			spawn_remove_status_visual_effect(status_effect_type);
		}
	}

	/// <summary>
	/// Spawns visual effect when status effect is removed
	/// </summary>
	/// <param name="status_effect_type">Status effect type.</param>
	private void spawn_remove_status_visual_effect(StatusEffectType status_effect_type)
	{
		VisualEffectBase visual_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(status_effect_type, this, true);
		if(visual_effect != null && visual_effect.DarkenScreen == true)
		{
			MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(visual_effect.LifeSpan, this);
		}
	}

	/// <summary>
	/// Begins the action.
	/// </summary>
	/// <param name="anim_trigger">Animation trigger.</param>
	private void begin_action<T>(int anim_trigger) where T : UnitActionBase
	{
		if(check_current_action<T>() == false)
		{
			return;
		}

		// With no such trigger on the animator, or while frozen, no animation will ever finish the
		// action, so it completes at once; otherwise the state transition listener finishes it.
		if(has_animation_parameter(anim_trigger) == false || Unit.IsFrozen == true)
		{
			complete_current_action();
		}
	}

	/// <summary>
	/// Begins the attack
	/// </summary>
	private void begin_attack()
	{
		if(check_current_action<UnitActionAttack>() == false)
		{
			return;
		}
		UnitActionAttack action_attack = CurrentAction as UnitActionAttack;

		// An attack without a target tile has nothing to animate and completes at once.
		if(action_attack.TargetPosition == null)
		{
			complete_current_action();
			return;
		}

		if(has_animation_parameter(ANIM_TRIGGER_ON_ATTACK) == false || Unit.IsFrozen == true)
		{
			complete_current_action();
		}
	}

	private void begin_die()
	{
		if(check_current_action<UnitActionDie>() == false)
		{
			return;
		}

		if(m_effect_index_death == -2)
		{
			// -2 picks the owner-based death effect from the manager, placed at the offset
			// position.
			VisualEffectType visual_effect_type = OwnerType == BattlePlayerType.Enemy ? VisualEffectType.UnitDeathEnemy : VisualEffectType.UnitDeathLocal;
			m_visual_effect_death = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(visual_effect_type, OffsetPosition);
		}
		else if(m_visual_effects.is_index_valid(m_effect_index_death) == true)
		{
			m_visual_effect_death = m_visual_effects[m_effect_index_death].spawn_effect(this);
		}

		// Without a death effect, the die action completes immediately.
		if(m_visual_effect_death == null)
		{
			complete_current_action();
			return;
		}

		if(m_visual_effect_death.DarkenScreen == true)
		{
			MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(m_visual_effect_death.LifeSpan, this);
		}

		if(m_current_visual != null)
		{
			// Hiding the model is deferred through wait_to_call with zero delay rather than done
			// inline.
			GameHelper.wait_to_call(this, () =>
			{
				m_current_visual.SetActive(false);
			}, 0f);
		}

		// The die action completes when the death effect's lifespan ends.
		GameHelper.wait_to_call(this, complete_current_action, m_visual_effect_death.LifeSpan);
	}

	/// <summary>
	/// Begins taking damage
	/// </summary>
	private void begin_damage()
	{
		if(check_current_action<BattleEventDamage>() == false)
		{
			return;
		}

		BattleEventDamage action_damage = CurrentAction as BattleEventDamage;

		// The impact effect comes from the attacker's world object, and damage is applied before
		// deciding how the action ends.
		spawn_impact_effect(action_damage);
		Unit.apply_damage(action_damage);

		if(Unit.IsFrozen == true)
		{
			UIHelper.play_tween(m_tween_freeze_flinch, true, true);
			// These call complete() directly, which skips complete_current_action's projectile and
			// animation-hold checks; for a flinch-animated hit, on_anim_flinch_complete finishes
			// it instead.
			action_damage.complete();
		}
		else if(action_damage.AnimationType != UnitAnimStateType.Flinch || has_animation_parameter(ANIM_TRIGGER_ON_FLINCH) == false)
		{
			action_damage.complete();
		}
	}

	/// <summary>
	/// Begins unit enrage
	/// </summary>
	private void begin_enrage()
	{
		if(check_current_action<UnitActionEnrage>() == false)
		{
			return;
		}

		if(WillDie == false)
		{
			// Only play the animation once
			int action_count = Unit.ActionQueue.Count(x => x is UnitActionEnrage);
			if(action_count == 1)
			{
				set_animation_parameter(ANIM_PARAM_IS_ENRAGED, true);
				spawn_triggered_ability_effect();
			}
		}

		complete_current_action();
	}

	// Freezes
	private void begin_freeze()
	{
		if(check_current_action<UnitActionFreeze>() == false)
		{
			return;
		}

		m_anim_speed_modifier = 0f;
		// Ramps the animator to a stop and completes the freeze action only after the ramp has
		// finished.
		set_time_scale(WorldObjectManager.TimeScale, WorldObjectManager.FreezeRampDuration);
		GameHelper.wait_to_call(this, complete_current_action, WorldObjectManager.FreezeRampDuration); 
	}

	/// <summary>
	/// Begins heal action
	/// </summary>
	private void begin_heal()
	{
		if(check_current_action<BattleEventHeal>() == false)
		{
			return;
		}

		BattleEventHeal action_heal = CurrentAction as BattleEventHeal;
		Unit.apply_heal(action_heal);

		// Idle-animated or frozen heals complete now; others wait for their animation to end.
		if(action_heal.AnimationType == UnitAnimStateType.Idle || Unit.IsFrozen == true)
		{
			complete_current_action();
		}
	}

	/// <summary>
	/// Begins movement
	/// </summary>
	private void begin_move()
	{
		if(check_current_action<UnitActionMove>() == false)
		{
			return;
		}

		UnitActionMove action_move = CurrentAction as UnitActionMove;

		if(action_move.Path == null || m_move_speed <= 0f)
		{
			// Without a path or speed, the unit snaps to its tile, and on_anim_complete also
			// clears the queued move animation.
			Position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(Unit.BoardPosition);
			on_anim_complete<UnitActionMove>();
			return;
		}

		float move_duration = action_move.Path.Count / (m_move_speed * WorldObjectManager.TimeScale);
		StartCoroutine(move_coroutine(action_move, move_duration));
	}

	/// <summary>
	/// Begins the property modification
	/// </summary>
	private void begin_property_modification()
	{
		if(check_current_action<BattleEventModifyProperty>() == false)
		{
			return;
		}

		BattleEventModifyProperty action_property_modification = CurrentAction as BattleEventModifyProperty;
		Unit.apply_property_modification(action_property_modification);

		// Flinch-animated modifications are finished by on_anim_flinch_complete; the status
		// visuals are updated in either case.
		if(action_property_modification.AnimationType != UnitAnimStateType.Flinch)
		{
			action_property_modification.complete();
		}

		apply_status_effect(action_property_modification.StatusEffectType, false);
	}

	/// <summary>
	/// Applies the status effect
	/// </summary>
	/// <param name="status_effect_type">Status effect type.</param>
	private void apply_status_effect(StatusEffectType status_effect_type, bool is_spawning)
	{
		switch (status_effect_type)
		{
			case StatusEffectType.AttackBuff:
			case StatusEffectType.Disarm:
			{
				// Buff and disarm are shown from the net bonus rather than from which effect was
				// applied; for example, +2 followed by −3 nets −1, so disarm shows and buff is
				// removed. Nothing changes while frozen.
				if (Unit.IsFrozen == false)
				{
					if (Unit.AttackDamageBonus > 0)
					{
						add_status_effect(StatusEffectType.AttackBuff, is_spawning);
						remove_status_effect(StatusEffectType.Disarm);
					}
					else if (Unit.AttackDamageBonus < 0)
					{
						remove_status_effect(StatusEffectType.AttackBuff);
						add_status_effect(StatusEffectType.Disarm, is_spawning);
					}
					else
					{
						remove_status_effect(StatusEffectType.AttackBuff);
						remove_status_effect(StatusEffectType.Disarm);
					}
				}
			}
			break;

			case StatusEffectType.Freeze:
			{
				add_status_effect(status_effect_type, is_spawning);

				// Freeze hides every other visible effect except shield;
				// on_unit_status_effect_removed_listener reapplies them after the thaw. The types
				// are collected first so the dictionary is not modified while it is being
				// enumerated.
				List<StatusEffectType> status_effect_types = new List<StatusEffectType>(2);
				foreach(KeyValuePair<StatusEffectType, VisualEffectBase> kvp in m_status_effect_visuals)
				{
					if(kvp.Value != null && kvp.Key != StatusEffectType.Shield && kvp.Key != StatusEffectType.Freeze)
					{
						status_effect_types.Add(kvp.Key);
					}
				}

				for(int index = 0; index < status_effect_types.Count; ++index)
				{
					remove_status_effect(status_effect_types[index]);
				}
			}
			break;

			// Shield is shown even while frozen.
			case StatusEffectType.Shield:
			{
				add_status_effect(status_effect_type, is_spawning);
			}
			break;

			default:
			{
				// All other effects are suppressed while frozen.
				if(Unit.IsFrozen == false)
				{
					add_status_effect(status_effect_type, is_spawning);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Begins summoning the unit
	/// </summary>
	private void begin_spawn()
	{
		// Only spawns the summon effect; the spawn action is completed by on_anim_summon_complete.
		if(m_effect_index_summon == -2)
		{
			VisualEffectType visual_effect_type = OwnerType == BattlePlayerType.Enemy ? VisualEffectType.UnitSummonEnemy : VisualEffectType.UnitSummonLocal;
			VisualEffectBase visual_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(visual_effect_type, OffsetPosition);
			if(visual_effect != null && visual_effect.DarkenScreen == true)
			{
				MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(visual_effect.LifeSpan, this);
			}
		}
		else if(m_visual_effects.is_index_valid(m_effect_index_summon) == true)
		{
			m_visual_effects[m_effect_index_summon].spawn_effect(this);
		}
	}

	/// <summary>
	/// Checks if the current action is of type T
	/// </summary>
	private bool check_current_action<T>() where T : UnitActionBase
	{
		if((CurrentAction is T) == false)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Completes the current action
	/// </summary>
	private void complete_current_action()
	{
		// Projectiles still in flight block completion; on_projectile_target_reached_listener
		// calls back here after the last one lands.
		if(m_launched_projectiles.Count > 0)
		{
			return;
		}

		UnitActionBase action = CurrentAction;
		if(action == null)
		{
			// With no active action, only the target state is reset.
			m_targets.Clear();
			set_animation_parameter(ANIM_PARAM_NUM_TARGETS, 0);
			return;
		}

		// Attempt to keep the animation state playing until it's no longer active
		if(m_anim_state_machine_unit != null && action.AnimationType != UnitAnimStateType.Idle && m_anim_state_machine_unit.CurrentState == action.AnimationType && m_animator.speed > 0f)
		{
			return;
		}

		m_targets.Clear();
		set_animation_parameter(ANIM_PARAM_NUM_TARGETS, 0);
		if(action != null)
		{
			action.complete();
		}

		// Restores the selected scale that select skipped while actions were queued.
		if(IsSelected == true && Unit.ActionQueue.Count == 0)
		{
			scale(m_tween_select.to, m_tween_select.duration);
		}
	}

	/// <summary>
	/// Queues the animation.
	/// </summary>
	/// <param name="action">Action.</param>
	private void queue_animation(UnitActionBase action)
	{
		if (m_animator == null || m_animator.runtimeAnimatorController == null)
		{
			return;
		}

		if (action == null || m_queued_animation != null)
		{
			return;
		}

		// Attacks that still have dependencies are not triggered early.
		if (action.Dependencies.Count > 0 && action is UnitActionAttack)
		{
			return;
		}

		UnitActionBase current_action = CurrentAction;
		UnitActionBase next_action = NextAction;
		if(current_action == null && next_action == null)
		{
			return;
		}

		if(action != current_action)
		{
			// An action that is not current must be the next one, behind an active current action.
			if(current_action == null || action != next_action)
			{
				return;
			}

			// Don't allow two move actions to be queued at the same time
			if(current_action is UnitActionMove && action is UnitActionMove)
			{
				return;
			}
		}

		if(Unit.IsFrozen == true)
		{
			return;
		}

		bool set_trigger = false;
		if (action is UnitActionAttack)
		{
			set_trigger = queue_attack(action as UnitActionAttack);
		}
		else if(action is UnitActionBattlecry)
		{
			set_trigger = set_animation_trigger(ANIM_TRIGGER_ON_BATTLECRY);
		}
		else if(action is UnitActionDeathrattle)
		{
			set_trigger = set_animation_trigger(ANIM_TRIGGER_ON_DEATHRATTLE);
		}
		else if(m_will_deathrattle == true && action is UnitActionDie)
		{
			action = Unit.ActionQueue.Find(x => x is UnitActionDeathrattle);
			set_trigger = set_animation_trigger(ANIM_TRIGGER_ON_DEATHRATTLE);
		}
		else if(action is UnitActionMove)
		{
			set_trigger = set_animation_parameter(ANIM_PARAM_IS_MOVING, true);
		}
		else if(action is UnitActionTaunt)
		{
			set_trigger = set_animation_trigger(ANIM_TRIGGER_ON_TAUNT);
		}
		else if (action is BattleEventTargeted)
		{
			BattleEventTargeted action_damage = action as BattleEventTargeted;
			// Only flinch-animated targeted events queue anything; others leave set_trigger false.
			if (action_damage.AnimationType == UnitAnimStateType.Flinch)
			{
				set_trigger = queue_flinch();
			}
		}
			
		// Only a successfully set trigger or parameter blocks further queuing.
		if(set_trigger == true)
		{
			m_queued_animation = action;
		}
	}

	/// <summary>
	/// Attack unit
	/// </summary>
	private bool queue_attack(UnitActionAttack action)
	{
		if(m_anim_state_machine_attack != null)
		{
			// Attacker rotation
			Vector3 pos_attacker = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(action.Position);
			Vector3 pos_target = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(action.TargetPosition);
			Vector3 vec_direction = pos_target - pos_attacker;

			Quaternion rotation_target = Quaternion.FromToRotation(BoardManager.get_vector(m_direction_default), vec_direction);
			if(OwnerType == BattlePlayerType.Enemy)
			{
				rotation_target = Quaternion.Inverse(rotation_target);
			}

			m_anim_state_machine_attack.add_rotation_target(rotation_target);
		}

		return set_animation_trigger(ANIM_TRIGGER_ON_ATTACK);
	}

	/// <summary>
	/// Plays the flinch animation
	/// </summary>
	private bool queue_flinch()
	{
		// While already flinching, the flinch state restarts from time 0 instead of being
		// triggered again, and this still counts as queued.
		if(m_anim_state_machine_unit != null && m_anim_state_machine_unit.CurrentState == UnitAnimStateType.Flinch)
		{
			m_animator.Play(m_anim_state_machine_unit.CurrentStateHash, 0, 0f);
			return true;
		}

		return set_animation_trigger(ANIM_TRIGGER_ON_FLINCH);
	}

	/// <summary>
	/// Replaces the mat old.
	/// </summary>
	/// <param name="mat_new">Mat new.</param>
	/// <param name="mat_old">Mat old.</param>
	private void replace_materials(Material mat_new, Material mat_old = null)
	{
		for(int index = 0; index < m_renderers.Length; ++index)
		{
			replace_materials(m_renderers[index], mat_new, mat_old);
		}
	}

	/// <summary>
	/// Replaces the mat old.
	/// </summary>
	/// <param name="mat_new">Mat new.</param>
	/// <param name="mat_old">Mat old.</param>
	private void replace_materials(Renderer renderer, Material mat_new, Material mat_old)
	{
		// Renderers without recorded originals are left untouched.
		Material[] mats_original = null;

		if(m_materials_original.TryGetValue(renderer, out mats_original) == false)
		{
			return;
		}

		Material[] mats = null;

		// With no old material, every slot becomes the new one; for example, a renderer with 3
		// slots gets [new, new, new].
		if(mat_old == null)
		{
			mats = new Material[mats_original.Length];
			for(int index = 0; index < mats.Length; ++index)
			{
				mats[index] = mat_new;
			}
		}
		else
		{
			// Otherwise the originals are copied and only the first slot whose main texture
			// matches the old material is replaced; with no match the originals are reapplied
			// unchanged.
			mats = mats_original.Clone() as Material[];
			int index_mat = System.Array.FindIndex(mats_original, x => x != null && x.mainTexture == mat_old.mainTexture);
			if(mats.is_index_valid(index_mat) == true)
			{
				mats[index_mat] = mat_new;
			}
		}

		renderer.sharedMaterials = mats;
	}

	/// <summary>
	/// Sets the unit owned and owner type by this world object
	/// </summary>
	/// <param name="unit">Unit.</param>
	/// <param name="owner_type">Owner type.</param>
	private void set_unit(UnitBase unit, BattlePlayerType owner_type)
	{
		Unit = unit;
		OwnerType = owner_type;

		Position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(Unit.BoardPosition);
	}

	/// <summary>
	/// Sets up the animations.
	/// </summary>
	private void setup_animations()
	{
		if(m_anim_state_machine_unit == null)
		{
			return;
		}

		if(has_animation_parameter(ANIM_TRIGGER_ON_BATTLECRY) == true)
		{
			// For each trigger the animator declares, the m_has_anim_param entry is overwritten
			// with whether the state machine reports the matching state, so begin_action completes
			// at once for states the unit lacks.
			m_has_anim_param[ANIM_TRIGGER_ON_BATTLECRY] = m_anim_state_machine_unit.HasBattlecry;
		}

		if(has_animation_parameter(ANIM_TRIGGER_ON_CELEBRATE) == true)
		{
			m_has_anim_param[ANIM_TRIGGER_ON_CELEBRATE] = m_anim_state_machine_unit.HasCelebrate;
		}

		if(has_animation_parameter(ANIM_TRIGGER_ON_DEATHRATTLE) == true)
		{
			m_has_anim_param[ANIM_TRIGGER_ON_DEATHRATTLE] = m_anim_state_machine_unit.HasDeathrattle;
		}

		if(has_animation_parameter(ANIM_TRIGGER_ON_TAUNT) == true)
		{
			m_has_anim_param[ANIM_TRIGGER_ON_TAUNT] = m_anim_state_machine_unit.HasTaunt;
		}
	}

	/// <summary>
	/// Spawns an impact effect centered on the player/unit
	/// </summary>
	private void spawn_impact_effect(BattleEventTargeted targeted_event)
	{
		if(targeted_event == null || targeted_event.PerformerUnit == null)
		{
			return;
		}

		// Needs the performer's world object and the action it came from; the effect type is
		// chosen by the performer, but the effect spawns at this unit's impact attach point.
		WorldObjectUnit performer_world_object = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(targeted_event.PerformerUnit);
		if(performer_world_object == null)
		{
			return;
		}

		UnitActionBase performer_action = targeted_event.find_source_unit_action();
		if(performer_action == null)
		{
			return;
		}

		AttachPoint attach_point = get_attach_point(AttachPointType.Impact);
		ResourceID effect_id = performer_world_object.get_impact_effect_id(performer_action);
		if(effect_id == null)
		{
			return;
		}

		VisualEffectBase effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(effect_id, attach_point.Position);
		if(effect != null && effect.DarkenScreen == true)
		{
			// Darkening is requested both around this unit and at the impact point.
			MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(effect.LifeSpan, this);
			MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen_at_world_position(effect.LifeSpan, attach_point.Position);
		}
	}
	
	/// <summary>
	/// Spawns the triggered ability effect
	/// </summary>
	private void spawn_triggered_ability_effect()
	{
		VisualEffectBase visual_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(VisualEffectType.UnitTriggeredAbility, OffsetPosition);
		if(visual_effect != null && visual_effect.DarkenScreen == true)
		{
			MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(visual_effect.LifeSpan, this);
		}
	}

	/// <summary>
	/// Attempts to complete the given action (if active)
	/// </summary>
	private void try_complete_action(UnitActionBase action)
	{
		// The active check keeps this from completing an action already finished by another path.
		if(action != null && action.IsActive == true)
		{
			action.complete();
		}
	}
	#endregion
	
	
	#region Coroutines
	private IEnumerator blink_coroutine()
	{
		if(m_anim_state_machine_unit == null || m_blink_delay_max <= 0f || has_animation_parameter(ANIM_TRIGGER_ON_BLINK) == false)
		{
			yield break;
		}

		// Runs for as long as the object lives; blinks fire only while the state machine is idle.
		while(true)
		{
			float delay = Random.Range(m_blink_delay_min, m_blink_delay_max);
			yield return new WaitForSeconds(delay);

			if(m_anim_state_machine_unit.CurrentState == UnitAnimStateType.Idle)
			{
				set_animation_trigger(ANIM_TRIGGER_ON_BLINK);
			}
		}
	}

	/// <summary>
	/// Repeats the path with no footprints; is_moving is set again each lap because move_coroutine
	/// clears it at the end.
	/// </summary>
	private IEnumerator move_ghost_coroutine(UnitActionMove action, float move_duration)
	{
		while(true)
		{
			set_animation_parameter(ANIM_PARAM_IS_MOVING, true);
			yield return move_coroutine(action, move_duration, false);
		}
	}

	private IEnumerator move_coroutine(UnitActionMove action, float move_duration, bool leave_footprints=true)
	{
		// Invalid input completes the move immediately instead of animating.
		if(move_duration <= 0f || action == null || action.Path == null || action.Path.Count == 0)
		{
			on_anim_complete<UnitActionMove>();
			yield break;
		}

		// World positions and per-tile offsets are computed once per move rather than every frame.
		Vector3[] path = new Vector3[action.Path.Count];
		Vector3[] position_offsets = new Vector3[action.Path.Count];
		for(int index = 0; index < action.Path.Count; ++index)
		{
			path[index] = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(action.Path[index]);
			position_offsets[index] = get_spawn_position_offset(action.Path[index]);
		}

		Vector3 direction = path[1] - path[0];
		Quaternion rotation_target = get_rotation(direction);
		Vector3 offset_start = position_offsets.first();
		Vector3 offset_end = position_offsets.last();

		yield return face_direction(rotation_target, get_rotation_duration(rotation_target));
		// Waits for the animator to enter Move, which is_moving set in queue_animation brings
		// about, before any position changes.
		yield return new WaitUntil(() => m_anim_state_machine_unit.CurrentState == UnitAnimStateType.Move);

		Vector3 position = Position;
		// Progress advances by deltaTime × dt × animator speed, so time scale, haste and freeze
		// all affect movement. For example, 2 seconds at speed 1 adds 0.5 per second; at speed 0
		// the unit stays put.
		float dt = 1f / (move_duration > 0f ? move_duration : 1f);
		action.Progress = 0f;

		WorldObjectArena arena = Bootstrapper.IsSandbox ? (WorldObjectArena)FindObjectOfType(typeof(WorldObjectArena)) : MonoBehaviourSingleton<ArenaManager>.Instance.CurrentArena;
		UnitStepSize step_size = leave_footprints ? m_step_size : UnitStepSize.None;

		VisualEffectBase fx_step = null;

		if(arena != null)
		{
			// Footstep effects come from the current arena, which in the sandbox is found in the
			// scene.
			ResourceID resource_id = step_size == UnitStepSize.Small ? arena.UnitStepSmall : (step_size == UnitStepSize.Large ? arena.UnitStepLarge : null);

			if(resource_id != null)
			{
				fx_step = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(resource_id, get_attach_point(AttachPointType.Feet));
			}
		}

		int segment = 0;

		do
		{
			if(fx_step != null)
			{
				fx_step.set_speed(m_animator.speed);
			}

			int prev_segment = segment;
			// Returns the path segment index, used for banking and for tile-enter events.
			segment = MathHelperTacticz.bezier_evaluate(path, action.Progress, out position, out direction);
			// The offset blends linearly from the first tile's offset to the last tile's offset as
			// progress goes from 0 to 1.
			update_position_offset(Vector3.Lerp(offset_start, offset_end, action.Progress));
			Position = position;
			LocalRotation = get_rotation(direction);

			// Leaning
			if(m_bank_angle_max > 0f)
			{
				float rotation = Vector3.Angle(BoardManager.get_vector(Direction.East), direction);

				// sin(2θ) of the angle from east gives 0 lean at 0°, 90° and 180°, and full lean
				// at 45° and 135°; for example, with a 10° maximum, 45° gives 10° and 90° gives
				// 0°.
				float banking_progress = Mathf.Abs(Mathf.Sin(2f * rotation * Mathf.Deg2Rad));
				float banking_amount = m_bank_angle_max * banking_progress;

				// At an interior waypoint, the sign of the 2D cross product of the incoming and
				// outgoing segments picks the lean side for the turn; on the first and last
				// segments the lean stays positive.
				if(segment > 0 && segment < (path.Length - 1))
				{
					Vector3 diff_prev = path[segment] - path[segment - 1];
					Vector3 diff_next = path[segment + 1] - path[segment];
					float cross = (diff_prev.z * diff_next.x) - (diff_prev.x * diff_next.z);

					banking_amount *= Mathf.Sign(-cross);
				}

				TransformRotation.Rotate(direction, banking_amount, Space.World);
			}

			action.Progress = Mathf.Clamp01(action.Progress + Time.deltaTime * dt * m_animator.speed);

			// Invoke any logic that should be happening during movement
			if(prev_segment != segment && on_unit_enter_tile_event != null)
			{
				on_unit_enter_tile_event(this, action.Path[prev_segment], action.Path[segment]);
			}

			yield return null;
		}
		while(action.Progress < 1f);

		if(fx_step != null)
		{
			fx_step.stop();
		}

		// Snaps to the exact end point, since the last frame's progress may stop short of it.
		MathHelperTacticz.bezier_evaluate(path, 1f, out position, out direction);
		update_position_offset(offset_end);
		Position		= position;
		LocalRotation	= get_rotation(direction);

		rotation_target = get_rotation(Direction);
		if(LocalRotation != rotation_target)
		{
			face_direction(Direction, get_rotation_duration(rotation_target));
		}

		// Clearing is_moving lets the animator leave Move; the transition listener then completes
		// the action through on_anim_complete<UnitActionMove>.
		set_animation_parameter(ANIM_PARAM_IS_MOVING, false);
	}
	#endregion
	
	
	#region Event Handlers
	/// <summary>
	/// Called when State machine flinch completes
	/// </summary>
	private void on_anim_flinch_complete()
	{
		if((CurrentAction is BattleEventTargeted) == false)
		{
			return;
		}

		BattleEventTargeted action_targeted = CurrentAction as BattleEventTargeted;
		// Completes the targeted event directly; only flinch-animated events were waiting on this.
		if(action_targeted.AnimationType == UnitAnimStateType.Flinch)
		{
			action_targeted.complete();
		}
	}

	/// <summary>
	/// Called when summoning has completed
	/// </summary>
	private void on_anim_summon_complete()
	{
		if(m_spawn_layer != LayerDefinitions.Units)
		{
			set_layer(LayerDefinitions.Units);
		}

		// Restores the normal layer first, then completes the spawn action.
		if(CurrentAction is UnitActionSpawn)
		{
			complete_current_action();
		}
	}

	/// <summary>
	/// Called when taunt animation completes
	/// </summary>
	private void on_anim_taunt_complete()
	{
		if(CurrentAction is UnitActionTaunt)
		{
			complete_current_action();
		}
	}

	/// <summary>
	/// Function called when an animation is completed
	/// </summary>
	private void on_anim_complete<T> () where T : UnitActionBase
	{
		if(check_current_action<T>() == false)
		{
			return;
		}

		UnitActionBase action_queue_front = CurrentAction;
		// Clears the queued slot only if it belonged to the finishing action, so a trigger already
		// fired for the next action stays recorded.
		if(m_queued_animation == CurrentAction)
		{
			m_queued_animation = null;
		}

		complete_current_action();

		UnitActionBase current_action = CurrentAction;
		// When an attack ends and the new front is a damage event this unit performed on itself,
		// it is completed too. on_unit_action_begin_listener already applied that damage while the
		// attack was running.
		if (action_queue_front is UnitActionAttack && current_action is BattleEventDamage)
		{
			BattleEventDamage battle_event_damage = current_action as BattleEventDamage;
			if (battle_event_damage.PerformerUnit == Unit)
			{
				battle_event_damage.complete();
			}
		}
	}

	/// <summary>
	/// Function called when Action Machine has transitioned to a new state
	/// </summary>
	private void on_anim_state_transition_listener(AnimStateMachineUnit state_machine, UnitAnimStateType prev_state, UnitAnimStateType new_state)
	{
		// init_animator runs for every transition, including other units', before the filter
		// below.
		init_animator();

		if(state_machine != m_anim_state_machine_unit)
		{
			return;
		}

		// Completion is keyed to the state being left, not the one being entered.
		switch (prev_state)
		{
			case UnitAnimStateType.Attack:
				on_anim_complete<UnitActionAttack>();
				break;
			case UnitAnimStateType.Battlecry:
				on_anim_complete<UnitActionBattlecry>();
				break;
			case UnitAnimStateType.Deathrattle:
				on_anim_complete<UnitActionDeathrattle>();
				break;

			case UnitAnimStateType.Flinch:
				on_anim_flinch_complete();
				break;

			case UnitAnimStateType.Move:
				on_anim_complete<UnitActionMove>();
				break;

			case UnitAnimStateType.Summon:
				on_anim_summon_complete();
				break;

			case UnitAnimStateType.Taunt:
				on_anim_taunt_complete();
				break;
		}

		if(m_queued_animation != null && m_queued_animation.AnimationType == new_state)
		{
			m_queued_animation = null;
		}

		UnitActionBase next_action = NextAction;
		// The next action is pre-queued unless an attack is starting or the next action is damage,
		// which begin_damage handles itself.
		if (new_state != UnitAnimStateType.Attack && next_action != null && (next_action is BattleEventDamage) == false)
		{
			queue_animation(next_action);
		}

		for(int index = 0; index < m_animation_sounds.Count; ++index)
		{
			AnimimationSoundData animation_data = m_animation_sounds[index];
			if(prev_state != UnitAnimStateType.Idle && animation_data.m_state == prev_state)
			{
				// Leaving a state stops its looping enter-sounds and plays its exit sounds;
				// entering a state plays its enter sounds. Idle never triggers sounds.
				if(animation_data.m_trigger_state == UnitAnimTriggerType.OnStateEnter && animation_data.m_sound.IsLooping == true)
				{
					MonoBehaviourSingleton<SoundManager>.Instance.stop_sound(animation_data.m_sound);
				}
				else if(animation_data.m_trigger_state == UnitAnimTriggerType.OnStateExit)
				{
					try_play_sound(animation_data.m_sound);
				}
			}

			if(new_state != UnitAnimStateType.Idle && animation_data.m_state == new_state && animation_data.m_trigger_state == UnitAnimTriggerType.OnStateEnter)
			{
				try_play_sound(animation_data.m_sound);
			}
		}

		if(new_state == UnitAnimStateType.Summon)
		{
			try_play_sound(WorldObjectManager.SoundSummonBase);
		}
	}

	/// <summary>
	/// Function called at battle end - plays a cheer or an explosion
	/// </summary>
	private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
	{
		// Towers and draws (no winner) are skipped.
		if(winner == null || Unit.UnitType == UnitType.Tower)
		{
			return;
		}

		bool did_win = winner.BattlePlayerType == OwnerType;

		if(did_win == true)
		{
			set_animation_trigger(ANIM_TRIGGER_ON_CELEBRATE);
		}
		else
		{
			// Losing units take damage equal to their current HP; the deathrattle flag is cleared
			// so trigger_death_sequence is not blocked.
			m_will_deathrattle = false;
			battle.ActionManager.enqueue_event(new BattleEventDamage(Unit, Unit.CurrentHP, DamageType.Basic), true);
		}
	}

	private void on_battle_turn_begin_listener(Battle battle, BattleEventTurnBegin turn_begin_event)
	{
		// This fixes some issues that can occur when a unit gets stuck between board tiles
		// Furthermore if floating point precision error somehow still occurs we'll have a failsafe
		IntVector2 board_pos = MonoBehaviourSingleton<BoardManager>.Instance.world_to_board(Position);
		if(Unit.BoardPosition != board_pos)
		{
			reset_unit();
		}
	}

	/// <summary>
	/// Function called when projectile reaches target
	/// </summary>
	private void on_projectile_target_reached_listener(WorldObjectProjectile projectile)
	{
		WorldObjectProjectileUnit projectile_unit = projectile as WorldObjectProjectileUnit;
		if(projectile_unit == null)
		{
			return;
		}

		// Ignores projectiles this unit did not launch or has already counted.
		if(m_launched_projectiles.Remove(projectile_unit) == false)
		{
			return;
		}

		// Resolves the hit on the tile the projectile flew to, then completes the action once the
		// last projectile has landed.
		perform_pending_event(projectile.Target);
		if(m_launched_projectiles.Count == 0)
		{
			complete_current_action();
		}
	}

	/// <summary>
	/// Function called when unit action has begun
	/// </summary>
	private void on_unit_action_begin_listener(UnitActionBase action)
	{
		if(action == null)
		{
			return;
		}

		// Actions on other units are ignored.
		if(Unit == null || Unit != action.Unit)
		{
			return;
		}

		// Special case for when another unit's action begins on us
		UnitActionBase action_current = CurrentAction;
		// While this unit's attack is current, a damage event it performed on itself is applied
		// immediately; the attack's completion finishes it in on_anim_complete.
		if(action_current is UnitActionAttack && action is BattleEventDamage)
		{
			BattleEventDamage battle_event_damage = action as BattleEventDamage;
			if(battle_event_damage.PerformerUnit == Unit)
			{
				Unit.apply_damage(battle_event_damage);
				return;
			}
		}

		// Only the action at the front of the queue is processed here.
		if(action_current != action)
		{
			return;
		}

		// Fills m_targets with the action's target tiles, which launch_projectile and
		// perform_pending_event consume one at a time.
		action.get_target_tiles(ref m_targets);
		set_animation_parameter(ANIM_PARAM_NUM_TARGETS, m_targets.Count);

		queue_animation(action);
		// The deselect tween plays when this is the only queued action, reversing the select scale
		// while the unit acts.
		if(IsSelected == true && Unit.ActionQueue.Count == 1)
		{
			UIHelper.play_tween(m_tween_deselect, true, true);
		}

		if(action is UnitActionAttack)
		{
			begin_attack();
		}
		else if(action is UnitActionBattlecry)
		{
			begin_action<UnitActionBattlecry>(ANIM_TRIGGER_ON_BATTLECRY);
		}
		else if(action is UnitActionDeathrattle)
		{
			begin_action<UnitActionDeathrattle>(ANIM_TRIGGER_ON_DEATHRATTLE);
		}
		else if(action is UnitActionDie)
		{
			begin_die();
		}
		else if(action is UnitActionEnrage)
		{
			begin_enrage();
		}
		else if(action is UnitActionMove)
		{
			begin_move();
		}
		else if(action is UnitActionTaunt)
		{
			// Taunt has no begin step; complete_current_action holds while the Taunt state plays,
			// and on_anim_taunt_complete finishes it.
			complete_current_action();
		}
		else if(action is UnitActionSpawn)
		{
			// The object is placed at the spawn tile with its offset before the summon effect
			// appears.
			Position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(action.Position);
			update_position_offset(get_spawn_position_offset(action.Position));
			begin_spawn();
		}
		else if(action is BattleEventDamage)
		{
			begin_damage();
		}
		else if (action is UnitActionFreeze)
		{
			begin_freeze();
		}
		else if(action is BattleEventHeal)
		{
			begin_heal();
		}
		else if(action is BattleEventModifyProperty)
		{
			begin_property_modification();
		}
	}

	/// <summary>
	/// Called when a unit action has been queued
	/// </summary>
	private void on_unit_action_queue_listener(UnitActionBase action)
	{
		if (action == null || action.Unit != Unit)
		{
			return;
		}

		// Queuing sets the deathrattle or death flag; damage is not pre-queued on queuing and
		// waits for begin_damage.
		if (action is UnitActionDeathrattle)
		{
			m_will_deathrattle = true;
		}
		else if (action is UnitActionDie)
		{
			WillDie = true;
		}
		else if (action is BattleEventDamage)
		{
			return;
		}

		queue_animation(action);
	}

	/// <summary>
	/// Called when a unit action has been triggered
	/// </summary>
	private void on_unit_action_trigger_listener(UnitActionBase action)
	{
		if (action == null || action.Unit != Unit)
		{
			return;
		}

		queue_animation(action);
	}

	/// <summary>
	/// Function called when status effect has been removed
	/// </summary>
	private void on_unit_status_effect_removed_listener(UnitBase unit, StatusEffectType status_effect_type)
	{
		if(Unit == unit)
		{
			remove_status_effect(status_effect_type);

			if(status_effect_type == StatusEffectType.Freeze)
			{
				// After a thaw, the effects that freeze suppressed are reapplied, except freeze
				// and shield.
				for(int index = 0; index < Unit.StatusEffects.Count; ++index)
				{
					StatusEffectType status_effect = Unit.StatusEffects[index];
					if(status_effect != StatusEffectType.Freeze && status_effect != StatusEffectType.Shield)
					{
						apply_status_effect(status_effect, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Static, raised by move_coroutine for any moving unit; every other unit fades to
	/// FadeAmountPassThrough when the mover enters its tile and back to 1 when the mover leaves it.
	/// </summary>
	public static event System.Action<WorldObjectUnit, IntVector2, IntVector2> on_unit_enter_tile_event = null;
	private void on_unit_enter_tile_listener(WorldObjectUnit world_object_unit, IntVector2 prev_tile, IntVector2 new_tile)
	{
		if(this == world_object_unit)
		{
			return;
		}

		IntVector2 pos = MonoBehaviourSingleton<BoardManager>.Instance.world_to_board(Position);
		if(pos == prev_tile)
		{
			fade(1f, WorldObjectManager.FadeDuration);
		}
		else if(pos == new_tile)
		{
			fade(WorldObjectManager.FadeAmountPassThrough, WorldObjectManager.FadeDuration);
		}
	}

	/// <summary>
	/// Function called when unit is forced to sychronize
	/// </summary>
	private void on_unit_force_sychronize_listener(UnitBase unit)
	{
		if(Unit == null || Unit != unit)
		{
			return;
		}

		reset_unit();
	}
	#endregion
	
	
	#region MonoBehaviour Functions
	protected override void Awake()
	{
		base.Awake();

		// The shader property ID is shared by all instances and cached once, with 0 meaning not
		// yet looked up.
		if(s_outline_width_id == 0)
		{
			s_outline_width_id = Shader.PropertyToID("_Outline");
		}
	}
	#endregion

	#region Enum
	/// <summary>
	/// Selects whether an AnimimationSoundData entry fires when its state is entered or exited.
	/// </summary>
	private enum UnitAnimTriggerType
	{
		OnStateEnter = 0,
		OnStateExit
	}

	/// <summary>
	/// Chooses between no footprints and the arena's small or large footstep effect.
	/// </summary>
	private enum UnitStepSize
	{
		None,
		Small,
		Large,
	}
	#endregion

	#region Nested Classes
	/// <summary>
	/// One serialized sound rule: the state, whether it fires on enter or exit, and the sound to
	/// play.
	/// </summary>
	[System.Serializable]
	private class AnimimationSoundData
	{
		public UnitAnimStateType			m_state			= UnitAnimStateType.Idle;
		public UnitAnimTriggerType			m_trigger_state	= UnitAnimTriggerType.OnStateEnter;
		public PlaySoundData				m_sound			= null;
	}
	#endregion
	

	#region Delegates
	#endregion

	/// <summary>
	/// A negative x scale mirrors enemy units.
	/// </summary>
	private static readonly Vector3 ENEMY_SCALE = new Vector3(-1f, 1f, 1f);
	/// <summary>
	/// 1 is normal speed, 0 while frozen and HASTE_ANIM_SPEED while hasted; set_time_scale
	/// multiplies it in.
	/// </summary>
	private float m_anim_speed_modifier									= 1f;
	private const float HASTE_ANIM_SPEED = 1.35f;
	private AnimStateMachineAttack m_anim_state_machine_attack			= null;
	private AnimStateMachineFlinch m_anim_state_machine_flinch			= null;
	private AnimStateMachineIdle m_anim_state_machine_idle				= null;
	private AnimStateMachineUnit m_anim_state_machine_unit				= null;
	private const float OUTLINE_WIDTH = 2f;
	/// <summary>
	/// The one action whose animator trigger has already been fired; while it is set,
	/// queue_animation fires nothing else.
	/// </summary>
	private UnitActionBase m_queued_animation							= null;
	/// <summary>
	/// Projectiles in flight; complete_current_action waits until this is empty.
	/// </summary>
	private List<WorldObjectProjectileUnit> m_launched_projectiles		= new List<WorldObjectProjectileUnit>();
	private Dictionary<Renderer, Material[]> m_materials_original		= new Dictionary<Renderer, Material[]>();
	private static int s_outline_width_id								= 0;
	/// <summary>
	/// A null value marks a status type whose effect was removed, so add_status_effect spawns a
	/// fresh one.
	/// </summary>
	private Dictionary<StatusEffectType, VisualEffectBase> m_status_effect_visuals = new Dictionary<StatusEffectType, VisualEffectBase>(default(EnumEqualityComparer<StatusEffectType>));
	/// <summary>
	/// Remaining target tiles of the current action; cleared whenever an action completes.
	/// </summary>
	private List<IntVector2> m_targets									= new List<IntVector2>(4);
	private VisualEffectBase m_visual_effect_death						= null;
	/// <summary>
	/// Set when a deathrattle is queued; it makes queue_animation play the deathrattle for the die
	/// action and makes trigger_death_sequence do nothing.
	/// </summary>
	private bool m_will_deathrattle										= false;
}
