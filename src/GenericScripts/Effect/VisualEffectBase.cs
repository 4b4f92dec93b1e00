using System;
using UnityEngine;

/// <summary>
/// Base of the game's visual effects (particles, lightning bolts...), which VisualEffectsManager spawns from their
/// resource and takes back when they complete. A spawned effect plays its particle systems for its life span (its own,
/// the spawn's override, or the longest of its particle systems) on the game's time, scaled by set_speed, and then
/// completes; a looping effect plays until it is stopped, and completes after its loop outro.
/// </summary>
public class VisualEffectBase : MonoBehaviour
{
	#region Events
	/// <summary>An effect finished (its life span ran out, or it was stopped).</summary>
	public static event Action<VisualEffectBase> on_visual_effect_complete_event;
	#endregion

	#region Serialized Fields
	[SerializeField] protected bool m_darken_screen;
	[SerializeField] protected bool m_is_looping;
	[SerializeField] protected float m_life_span;
	[SerializeField] protected float m_loop_outro_time;
	[SerializeField] protected ParticleSystem[] m_particle_systems;
	[SerializeField] protected MonoBehaviour[] m_lightning_bolts;
	#endregion

	#region Fields
	private bool m_is_playing;
	private bool m_is_stopping;
	private float m_elapsed;
	private float m_end_time;
	private float m_speed = 1f;
	#endregion

	#region Properties
	/// <summary>Whether the screen darkens around the effect while it plays.</summary>
	public bool DarkenScreen
	{
		get { return m_darken_screen; }
	}

	/// <summary>Whether the effect plays until it is stopped.</summary>
	public bool IsLooping
	{
		get { return m_is_looping; }
	}

	/// <summary>How long the effect plays, in seconds.</summary>
	public float LifeSpan { get; protected set; }

	/// <summary>How long a looping effect keeps playing out once stopped.</summary>
	public float LoopOutroTime
	{
		get { return m_loop_outro_time; }
	}

	public Transform Parent
	{
		get { return transform.parent; }
		set { transform.parent = value; }
	}

	public Vector3 Position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Starts the effect where it was spawned. A positive duration overrides its life span. Returns false if it can not play.
	/// </summary>
	public virtual bool on_spawned(float duration_override = 0f)
	{
		LifeSpan = duration_override > 0f ? duration_override : get_default_life_span();
		m_elapsed = 0f;
		m_end_time = LifeSpan;
		set_speed(1f);
		m_is_playing = true;
		m_is_stopping = false;

		for (int i = 0; m_particle_systems != null && i < m_particle_systems.Length; ++i)
		{
			if (m_particle_systems[i] != null)
			{
				m_particle_systems[i].Play(true);
			}
		}

		return true;
	}

	/// <summary>
	/// Starts an effect that reaches from where it was spawned to a target (a bolt, a beam).
	/// </summary>
	public virtual bool on_spawned(Vector3 target, float duration_override = 0f)
	{
		return on_spawned(duration_override);
	}

	/// <summary>
	/// Plays the effect at a speed (1 is normal), as the animation it goes with does.
	/// </summary>
	public void set_speed(float speed)
	{
		m_speed = Mathf.Max(0f, speed);

		for (int i = 0; m_particle_systems != null && i < m_particle_systems.Length; ++i)
		{
			if (m_particle_systems[i] != null)
			{
				ParticleSystem.MainModule main = m_particle_systems[i].main;
				main.simulationSpeed = m_speed;
			}
		}
	}

	/// <summary>
	/// Stops the effect. A looping effect plays out its loop outro first, unless stopped immediately.
	/// </summary>
	public void stop(bool immediate = true)
	{
		if (!m_is_playing)
		{
			return;
		}

		for (int i = 0; m_particle_systems != null && i < m_particle_systems.Length; ++i)
		{
			if (m_particle_systems[i] != null)
			{
				m_particle_systems[i].Stop(true);
			}
		}

		if (immediate || m_loop_outro_time <= 0f)
		{
			on_complete();
			return;
		}

		m_is_stopping = true;
		m_end_time = m_elapsed + m_loop_outro_time;
	}
	#endregion

	#region Protected Methods
	/// <summary>
	/// Ends the effect and tells VisualEffectsManager, which takes it back.
	/// </summary>
	protected virtual void on_complete()
	{
		m_is_playing = false;

		if (on_visual_effect_complete_event != null)
		{
			on_visual_effect_complete_event(this);
		}
	}

	protected virtual void Awake()
	{
		if (m_particle_systems == null || m_particle_systems.Length == 0)
		{
			m_particle_systems = GetComponentsInChildren<ParticleSystem>(true);
		}
	}
	#endregion

	#region Private Methods
	private float get_default_life_span()
	{
		if (m_life_span > 0f)
		{
			return m_life_span;
		}

		float life_span = 0f;
		for (int i = 0; m_particle_systems != null && i < m_particle_systems.Length; ++i)
		{
			ParticleSystem particle_system = m_particle_systems[i];
			if (particle_system != null)
			{
				life_span = Mathf.Max(life_span, particle_system.main.duration + particle_system.main.startDelay.constant + particle_system.main.startLifetime.constant);
			}
		}
		return life_span;
	}

	private void Update()
	{
		if (!m_is_playing || Main.IsWorldPaused)
		{
			return;
		}

		m_elapsed += Time.deltaTime * m_speed;

		if ((!m_is_looping || m_is_stopping) && m_elapsed >= m_end_time)
		{
			on_complete();
		}
	}
	#endregion
}
