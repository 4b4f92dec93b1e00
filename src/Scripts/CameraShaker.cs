/*
 * Shakes a world and a UI transform together with random offsets around their starting positions.
 * Requests during a shake merge into it by keeping the larger duration and intensities. One
 * coroutine applies the offsets until the duration runs out. Tower deaths and damage events pick a
 * definition from an inspector list.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class CameraShaker : MonoBehaviourSingleton<CameraShaker>
{
	public const float MAX_SHAKE_INTENSITY_WORLD = 0.15f;
	public const float MAX_SHAKE_INTENSITY_UI = 50f;

	[SerializeField] private List<CameraShakeDefinitionDamage> m_damage_definitions = null;
	[SerializeField] private float m_shake_delay = 0f;
	[SerializeField] private Transform m_transform_ui = null;
	[SerializeField] private Transform m_transform_world = null;

	private Coroutine m_coroutine_shake = null;

	private Vector3 m_initial_position_world = Vector3.zero;
	private Vector3 m_initial_position_ui = Vector3.zero;

	private float m_duration;
	private float m_intensity_ui;
	private float m_intensity_world;

	public void shake(CameraShakeDefinition shake_definition)
	{
		if (shake_definition == null)
		{
			return;
		}

		shake(shake_definition.IntensityWorld, shake_definition.IntensityUI, shake_definition.Duration);

		if (shake_definition.Vibrate && Main.VibrationOn && !(Main.BattleManager.Battle is BattleTutorial))
		{
			Handheld.Vibrate();
		}
	}

	public void shake(float intensity_world, float intensity_ui, float duration)
	{
		// A step delay of zero or less would never use up the duration, so shaking is skipped.
		if (m_shake_delay <= 0f)
		{
			return;
		}

		// With 0.1 s left, a 0.5 s request raises the remaining time to 0.5 s; a shorter one
		// leaves it.
		m_duration = Mathf.Max(m_duration, duration);
		m_intensity_world = Mathf.Max(m_intensity_world, intensity_world);
		m_intensity_world = Mathf.Clamp(m_intensity_world, 0f, MAX_SHAKE_INTENSITY_WORLD);
		m_intensity_ui = Mathf.Max(m_intensity_ui, intensity_ui);
		m_intensity_ui = Mathf.Clamp(m_intensity_ui, 0f, MAX_SHAKE_INTENSITY_UI);

		if (m_coroutine_shake != null)
		{
			return;
		}

		m_coroutine_shake = StartCoroutine(shake_coroutine());
	}

	private IEnumerator shake_coroutine()
	{
		while (m_duration > 0f)
		{
			Vector2 offset = new Vector2(Random.value - 0.5f, Random.value - 0.5f);
			m_transform_world.localPosition = m_initial_position_world + (Vector3)(offset * m_intensity_world);
			m_transform_ui.localPosition = m_initial_position_ui + (Vector3)(offset * m_intensity_ui);
			// A 0.4 s duration with a 0.2 s delay gives two offsets.
			m_duration -= m_shake_delay;

			yield return new WaitForSeconds(m_shake_delay);
		}

		m_transform_world.localPosition = m_initial_position_world;
		m_transform_ui.localPosition = m_initial_position_ui;
		// Zeroed intensities let the next shake take its maximum afresh.
		m_intensity_world = 0f;
		m_intensity_ui = 0f;
		m_coroutine_shake = null;
	}

	void on_unit_action_begin_listener(UnitActionBase action)
	{
		if (action is UnitActionDie && action.Unit.UnitType == UnitType.Tower)
		{
			// The first match in list order is used, so list order decides the shake; shake
			// ignores a null result.
			CameraShakeDefinitionDamage shake_definition = m_damage_definitions.Find(x => { return x.DamageIntensityThreshold < 1f; });

			shake(shake_definition);
		}
		else
		{
			BattleEventDamage damage_action = action as BattleEventDamage;

			if (damage_action != null)
			{
				CameraShakeDefinitionDamage shake_definition = m_damage_definitions.Find(x => { return x.DamageIntensityThreshold < damage_action.DamageIntensity; });

				shake(shake_definition);
			}
		}
	}

	void Awake()
	{
		Instance = this;

		// These are the rest points the offsets start from and return to.
		m_initial_position_world = m_transform_world.localPosition;
		m_initial_position_ui = m_transform_ui.localPosition;

		UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
	}
}
