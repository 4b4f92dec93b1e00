/*
 * Moves a projectile in a straight line toward a world point in FixedUpdate, at m_move_speed times
 * its TimeScale. On arrival it spawns the target effect, raises the target-reached event and plays
 * the arrival sound. It then fades: it hides the listed objects, stops its particles, waits
 * m_fade_duration of unscaled time and raises the faded event, which the manager uses to pool it.
 * return_to_pool restores the hidden objects and clears launch state for reuse. Subclasses replace
 * the motion and the time scale.
 */
using UnityEngine;
using System;
using System.Collections;

public class WorldObjectProjectile : WorldObjectBase
{
	[SerializeField] protected bool m_darken_screen;
	[SerializeField] protected float m_fade_duration;
	[SerializeField] protected float m_launch_angle;
	[SerializeField] protected GameObject[] m_deactivate_on_fade;

	[SerializeField, VisualEffectIndex]
	protected int m_target_reached_effect = -1;
	[SerializeField] protected PlaySoundData[] m_play_sound_data_launch;
	[SerializeField] protected PlaySoundData[] m_play_sound_data_target_reached;

	/// <summary>
	/// Set by launch and cleared on arrival. FixedUpdate moves the projectile only while it is set.
	/// </summary>
	protected bool m_is_travelling;
	protected ParticleSystem[] m_particle_systems;
	/// <summary>
	/// World-space destination that FixedUpdate moves toward.
	/// </summary>
	protected Vector3 m_target_world_pos = Vector3.zero;


	//============================================================================
	public BattleEventBase BattleEvent { get; protected set; }
	public IntVector2 Target { get; protected set; }

	public bool DarkenScreen                    { get { return m_darken_screen; } }
	public bool IsTravelling                    { get { return m_is_travelling; } }
	/// <summary>
	/// Virtual, so subclasses can run at their own speed instead of the manager's.
	/// </summary>
	public virtual float TimeScale              { get { return WorldObjectManager.TimeScale; } }


	//============================================================================
	public static event Action<WorldObjectProjectile>   on_projectile_target_reached_event;	// invoked when reaching its target
	public static event Action<WorldObjectProjectile>   on_projectile_faded_event;			// invoked when faded out and no longer visible

	//============================================================================
	public override void return_to_pool()
	{
		base.return_to_pool();
		// Re-shows the objects the fade hid, so a reused projectile appears complete.
		NGUITools.SetActive(m_deactivate_on_fade, true);

		BattleEvent = null;
		// Clearing Target lets the next launch derive it again when no board cell is given.
		Target = null;
		m_is_travelling = false;
	}

	//----------------------------------------------------------------------------
	private IEnumerator fade_coroutine()
	{
		NGUITools.SetActive(m_deactivate_on_fade, false);
		UIHelper.stop_particles(m_particle_systems, false);

		// Uses unscaled time, so the fade length ignores Unity's time scale. The do-while waits at
		// least one frame even with a zero duration.
		float wait_end = Time.unscaledTime + m_fade_duration;
		do
		{
			yield return null;
		}
		while (Time.unscaledTime < wait_end);

		if (on_projectile_faded_event != null)
		{
			on_projectile_faded_event(this);
		}
	}

	//----------------------------------------------------------------------------
	public void launch(BattlePlayerType owner_type, Vector3 launch_position, IntVector2 target, float target_height = 0, BattleEventBase battle_event = null)
	{
		// A null cell is ignored. Target is set before the inner launch, so that launch keeps it
		// instead of converting the world point back to a cell.
		if (target == null) { return; }
		Target = target;

		launch(owner_type, launch_position, MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(target, target_height), battle_event);
	}

	//----------------------------------------------------------------------------
	protected void launch(BattlePlayerType owner_type, Vector3 launch_position, Vector3 target, BattleEventBase battle_event = null)
	{
		m_owner_type = owner_type;
		Position = launch_position;
		m_target_world_pos = target;

		BattleEvent = battle_event;

		if (Target == null)
		{
			// Only reached when the caller gave no cell; the cell is then derived from the world
			// target.
			Target = MonoBehaviourSingleton<BoardManager>.Instance.world_to_board(target);
		}

		m_is_travelling = true;
		// This is the flight time, not the fade time. For example, 6 units at speed 3 and
		// TimeScale 1 give 2 s, which becomes the screen-darkening duration.
		float fade_duration = (Position - m_target_world_pos).magnitude / (m_move_speed * TimeScale);

		if (DarkenScreen)
		{
			MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen_at_world_position(fade_duration, Position, target);
		}

		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_data_launch, TimeScale);
	}

	//----------------------------------------------------------------------------
	protected void handle_target_reached()
	{
		m_is_travelling = false;

		if (m_visual_effects.is_index_valid(m_target_reached_effect))
		{
			m_visual_effects[m_target_reached_effect].spawn_effect(this);
		}

		if (on_projectile_target_reached_event != null)
		{
			on_projectile_target_reached_event(this);
		}

		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_data_target_reached, TimeScale);

		StartCoroutine(fade_coroutine());
	}

	//----------------------------------------------------------------------------
	protected virtual void FixedUpdate()
	{
		if (m_is_travelling == false) { return; }

		// MoveTowards never overshoots, so the projectile lands exactly on the target and the
		// check below can demand an almost-zero distance.
		Position = Vector3.MoveTowards(Position, m_target_world_pos, m_move_speed * Time.deltaTime * TimeScale);

		float distance_squared = (m_target_world_pos - Position).sqrMagnitude;
		if (distance_squared <= float.Epsilon)
		{
			handle_target_reached();
		}
	}

	//----------------------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		// Particle systems are cached once so each fade can stop them.
		m_particle_systems = GetComponentsInChildren<ParticleSystem>();
	}
}
