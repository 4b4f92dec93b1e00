/*
 * Maps kinds of effect to resources and spawns instances through ResourceManager under a shared
 * container. The kinds are animation events, status effects, miscellaneous types and tile flashes.
 * Each typed spawn_visual_effect overload looks up its list by type and passes on to one of the
 * two overloads that take a ResourceID and a position. Those create the effect, activate it, place
 * it and call on_spawned. Only effects whose on_spawned succeeds are tracked. setup must be called
 * to subscribe to events: a finished effect returns to the pool, and quitting a battle or the
 * application pools every tracked effect.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Pairs an impact type with separate resources for the enemy side and the local side.
/// </summary>
[System.Serializable]
public class VisualEffecttImpactResourceID
{
    [SerializeField]
    private VisualEffectImpactType m_attack_type;
    [SerializeField]
    private ResourceID m_resource_id_enemy;
    [SerializeField]
    private ResourceID m_resource_id_local;
    public VisualEffectImpactType ImpactType  { get { return m_attack_type; } }
    public ResourceID ResourceIDEnemy  { get { return m_resource_id_enemy; } }
    public ResourceID get_resource_id( BattlePlayerType player_type )
    {
        // Any player type other than Enemy gets the local resource.
        return (player_type == BattlePlayerType.Enemy) ? m_resource_id_enemy : m_resource_id_local;
    }
    /// <summary>
    /// Because of the Conditional attribute, calls to this empty method are removed outside editor
    /// builds.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void editor_validate(UnityEngine.Object context_object = null)
    {
    }

}

/// <summary>
/// Links a tile flash type to its resource. The type stays Invalid until it is set in the
/// inspector.
/// </summary>
[System.Serializable]
public class VisualEffectTileFlashResourceID
{
    [UnityEngine.SerializeField]
    private ResourceID m_resource_id;
    [UnityEngine.SerializeField]
    private VisualEffectTileFlashType m_tile_flash_type = VisualEffectTileFlashType.Invalid;
    public VisualEffectTileFlashType TileFlashType { get { return m_tile_flash_type; } }
    public ResourceID ResourceID { get { return m_resource_id; } }
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void editor_validate(UnityEngine.Object context_object = null)
    {
    }
}

public class VisualEffectsManager : MonoBehaviourSingleton<VisualEffectsManager>
{
	public const string EFFECT_PATH = "VisualEffects/";

	/// <summary>
	/// Effects that spawned successfully and have not yet been pooled, with an initial capacity of
	/// 100.
	/// </summary>
	private List<VisualEffectBase>
		m_spawned_visual_effects = new List<VisualEffectBase>(100);

	/// <summary>
	/// Default parent for new effects, which return_to_pool also parents them back under.
	/// </summary>
	[SerializeField]
   	private Transform 
		
   	m_temp_object_container;

	[SerializeField]
	private List<VisualEffecttAnimEventResourceID>
		m_resource_ids_anim_event;

	[SerializeField]
	private List<VisualEffectResourceID>
		m_resource_ids_miscellaneous;

	[SerializeField]
	private List<VisualEffectStatusEffectResourceID>
		m_resource_ids_status_effect;

	[SerializeField]
	private List<VisualEffectStatusEffectResourceID>
		m_resource_ids_status_effect_removed;

	[SerializeField]
	private List<VisualEffectTileFlashResourceID>
		m_resource_ids_tile_flash;

	public void setup ()
	{
		// Calling setup more than once subscribes each handler again, so events would fire the
		// handlers several times.
		add_listeners();
	}

	public VisualEffectBase spawn_visual_effect (VisualEffectAnimEventType anim_event_type, Vector3 position)
	{
		// Find returns the first match, so later entries with the same type are ignored. It
		// returns null when nothing matches.
		VisualEffecttAnimEventResourceID resource = m_resource_ids_anim_event.Find(x => x.VisualEffectAnimEventType == anim_event_type);

		if (resource == null)
		{
			return null;
		}

		return spawn_visual_effect(resource.ResourceID, position, 0f);
	}

	public VisualEffectBase spawn_visual_effect (StatusEffectType status_effect_type, WorldObjectBase world_object, bool removed = false)
	{
		if (status_effect_type == StatusEffectType.Invalid || world_object == null)
		{
			return null;
		}

		// The removed flag picks a separate list, so removing a status effect can show its own
		// effect.
		List<VisualEffectStatusEffectResourceID> resource_ids = removed ? m_resource_ids_status_effect_removed : m_resource_ids_status_effect;
		VisualEffectStatusEffectResourceID resource = resource_ids.Find(x => x.StatusEffectType == status_effect_type);

		if (resource == null)
		{
			return null;
		}

		// The effect is spawned at the attach point's position and then attached to it.
		AttachPoint attach_point = world_object.get_attach_point(resource.AttachPointType);

		if (attach_point == null)
		{
			return null;
		}

		VisualEffectBase visual_effect = spawn_visual_effect(resource.ResourceID, attach_point.Position, 0f);

		if (visual_effect == null)
		{
			return null;
		}

		attach_point.attach(visual_effect);

		return visual_effect;
	}

	public VisualEffectBase spawn_visual_effect (VisualEffectType visual_effect_type, Transform t, float duration_override = 0f)
	{
		// t must not be null, because t.position is read before any check.
		VisualEffectBase visual_effect = spawn_visual_effect(visual_effect_type, t.position, duration_override);

		if (visual_effect != null)
		{
			// Copies t's layer onto the effect, parents it under t and zeroes its local rotation,
			// so it follows and turns with t.
			NGUITools.SetLayer(visual_effect.gameObject, t.gameObject.layer);
			visual_effect.Parent = t;
			visual_effect.transform.localRotation = Quaternion.identity;
		}

		return visual_effect;
	}

	public VisualEffectBase spawn_visual_effect (VisualEffectType visual_effect_type, Vector3 position, float duration_override = 0f)
	{
		VisualEffectResourceID resource = m_resource_ids_miscellaneous.Find(x => x.VisualEffectType == visual_effect_type);

		if (resource == null)
		{
			return null;
		}

		return spawn_visual_effect(resource.ResourceID, position, duration_override);
	}

	public VisualEffectBase spawn_visual_effect (VisualEffectTileFlashType tile_flash_type, Vector3 position, float duration_override = 0f)
	{
		VisualEffectTileFlashResourceID resource = m_resource_ids_tile_flash.Find(x => x.TileFlashType == tile_flash_type);

		if (resource == null)
		{
			return null;
		}

		return spawn_visual_effect(resource.ResourceID, position, duration_override);
	}

	public VisualEffectBase spawn_visual_effect (ResourceID resource_id, AttachPoint attach_point, float duration_override = 0f)
	{
		// Unlike the position-only overload, this one rejects a null or invalid id before creating
		// anything.
		if (resource_id == null || !resource_id.IsValid || attach_point == null)
		{
			return null;
		}

		VisualEffectBase visual_effect = spawn_visual_effect(resource_id, attach_point.Position, duration_override);

		if (visual_effect != null)
		{
			attach_point.attach(visual_effect.transform);
		}

		return visual_effect;
	}

	public VisualEffectBase spawn_visual_effect (ResourceID resource_id, Vector3 position, float duration_override = 0f)
	{
		// Creates the instance under m_temp_object_container. The result is null when the prefab
		// has no VisualEffectBase.
		VisualEffectBase visual_effect = ResourceManager.create<VisualEffectBase>(resource_id, m_temp_object_container, true);

		if (visual_effect == null)
		{
			Debug.LogWarning(string.Format("Failure to create Visual Effect for {0}. No VisualEffectBase script found", ResourceRecords.Instance.get_path(resource_id)));
			return null;
		}

		visual_effect.gameObject.SetActive(true);
		visual_effect.Position = position;

		// When on_spawned fails, null is returned and the instance is not added to
		// m_spawned_visual_effects.
		if (!visual_effect.on_spawned(duration_override))
		{
			return null;
		}

		m_spawned_visual_effects.Add(visual_effect);

		return visual_effect;
	}

	public VisualEffectBase spawn_visual_effect (ResourceID resource_id, AttachPoint attach_point, Vector3 target, float duration_override = 0f)
	{
		if (resource_id == null || !resource_id.IsValid || attach_point == null)
		{
			return null;
		}

		VisualEffectBase visual_effect = spawn_visual_effect(resource_id, attach_point.Position, target, duration_override);

		if (visual_effect != null)
		{
			attach_point.attach(visual_effect.transform);
		}

		return visual_effect;
	}

	/// <summary>
	/// Same steps as the position overload, but it calls the on_spawned that takes a target, which
	/// path effects such as VisualEffectSpline use.
	/// </summary>
	public VisualEffectBase spawn_visual_effect (ResourceID resource_id, Vector3 position, Vector3 target, float duration_override = 0f)
	{
		VisualEffectBase visual_effect = ResourceManager.create<VisualEffectBase>(resource_id, m_temp_object_container, true);

		if (visual_effect == null)
		{
			Debug.LogWarning(string.Format("Failure to create Visual Effect for {0}. No VisualEffectBase script found", ResourceRecords.Instance.get_path(resource_id)));
			return null;
		}

		visual_effect.gameObject.SetActive(true);
		visual_effect.Position = position;

		if (!visual_effect.on_spawned(target, duration_override))
		{
			return null;
		}

		m_spawned_visual_effects.Add(visual_effect);

		return visual_effect;
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void editor_validate ()
	{
	}

	private void pool_all_visual_effects ()
	{
		// Destroyed entries are dropped first. Each remaining entry is in the list, so
		// return_to_pool removes element 0 on every pass and the loop ends when the list is empty.
		m_spawned_visual_effects.RemoveAll(x => x == null);

		while (m_spawned_visual_effects.Count > 0)
		{
			return_to_pool(m_spawned_visual_effects[0]);
		}
	}

	private void return_to_pool (VisualEffectBase visual_effect)
	{
		if (visual_effect == null)
		{
			return;
		}

		visual_effect.gameObject.SetActive(false);

		// Setting the parent back to the container is deferred through GameHelper.wait_to_call
		// with zero delay, not done here.
		if (visual_effect.Parent != m_temp_object_container)
		{
			GameHelper.wait_to_call(this, () => reset_parent(visual_effect), 0f, false);
		}

		// An effect that is neither tracked nor known to the pool is destroyed instead of pooled.
		if (!m_spawned_visual_effects.Contains(visual_effect) && !ResourceManager.resource_exists_in_pool<VisualEffectBase>(visual_effect))
		{
			GameHelper.destroy_object(visual_effect);
			return;
		}

		m_spawned_visual_effects.Remove(visual_effect);
		ResourceManager.return_to_pool(visual_effect);
	}

	private void reset_parent (VisualEffectBase visual_effect)
	{
		if (visual_effect != null)
		{
			visual_effect.Parent = m_temp_object_container;
		}
	}

	private void add_listeners ()
	{
		Battle.on_battle_quit_event += on_battle_quit_listener;
		VisualEffectBase.on_visual_effect_complete_event += on_visual_effect_complete_listener;
		// Quitting the application or a battle pools every tracked effect, while a single finished
		// effect is pooled alone.
		SessionManager.OnApplicationQuitEvent += on_application_quit_listener_final;
	}

	private void on_application_quit_listener_final ()
	{
		pool_all_visual_effects();
	}

	private void on_battle_quit_listener (Battle battle, BattleQuitSource source)
	{
		pool_all_visual_effects();
	}

	private void on_visual_effect_complete_listener (VisualEffectBase visual_effect)
	{
		return_to_pool(visual_effect);
	}

	private void Awake ()
	{
		// Sets the singleton Instance that other code uses to reach this manager.
		Instance = this;
	}
}
