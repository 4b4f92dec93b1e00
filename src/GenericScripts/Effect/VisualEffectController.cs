using System;
using UnityEngine;

/// <summary>
/// One visual effect of a world object (an entry of its visual effect list, which animation events and actions spawn
/// by index): the effect's resource, the attach point it plays on, and whether it ends when the animation state that
/// spawned it is left. Keeps the effect it spawned last, to stop it.
/// </summary>
[Serializable]
public class VisualEffectController
{
	#region Serialized Fields
	[SerializeField] private ResourceID m_resource_id;
	[SerializeField] private AttachPointType m_attach_point_type = AttachPointType.Invalid;
	[SerializeField] private bool m_stop_on_animation_state_exit;
	#endregion

	#region Fields
	private VisualEffectBase m_visual_effect;
	private bool m_is_listening;
	#endregion

	#region Public Methods
	/// <summary>
	/// Spawns the effect on the world object's attach point (on the object itself if it has no such point).
	/// </summary>
	public VisualEffectBase spawn_effect(WorldObjectBase world_object)
	{
		AttachPoint attach_point = get_attach_point(world_object);
		if (attach_point == null)
		{
			return null;
		}

		return track(MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(m_resource_id, attach_point));
	}

	/// <summary>
	/// Spawns the effect on the world object's attach point, reaching to a target position (the attacked tile).
	/// </summary>
	public VisualEffectBase spawn_effect(WorldObjectBase world_object, Vector3 target)
	{
		AttachPoint attach_point = get_attach_point(world_object);
		if (attach_point == null)
		{
			return null;
		}

		return track(MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(m_resource_id, attach_point, target));
	}

	/// <summary>
	/// Stops the effect spawned last, if it still plays.
	/// </summary>
	public void stop_effect()
	{
		VisualEffectBase visual_effect = m_visual_effect;
		if (visual_effect == null)
		{
			return;
		}

		visual_effect.stop();

		// An effect that was no longer playing does not complete: let it go all the same.
		if (m_visual_effect == visual_effect)
		{
			release();
		}
	}

	/// <summary>
	/// The animation state that spawned the effect was left: an effect bound to it stops.
	/// </summary>
	public void on_animation_state_exit()
	{
		if (m_stop_on_animation_state_exit)
		{
			stop_effect();
		}
	}
	#endregion

	#region Private Methods
	private AttachPoint get_attach_point(WorldObjectBase world_object)
	{
		if (world_object == null || m_resource_id == null || !m_resource_id.IsValid)
		{
			return null;
		}

		return world_object.get_attach_point(m_attach_point_type);
	}

	private VisualEffectBase track(VisualEffectBase visual_effect)
	{
		if (visual_effect != null)
		{
			m_visual_effect = visual_effect;
			if (!m_is_listening)
			{
				VisualEffectBase.on_visual_effect_complete_event += on_visual_effect_complete_listener;
				m_is_listening = true;
			}
		}
		return visual_effect;
	}

	private void release()
	{
		m_visual_effect = null;
		if (m_is_listening)
		{
			VisualEffectBase.on_visual_effect_complete_event -= on_visual_effect_complete_listener;
			m_is_listening = false;
		}
	}

	private void on_visual_effect_complete_listener(VisualEffectBase visual_effect)
	{
		if (visual_effect == m_visual_effect)
		{
			release();
		}
	}
	#endregion
}
