/*
 * Base for flyoffs tied to a player resource. On register it tells FlyoffManager the concrete
 * type's resource type, unless that type is Invalid. When flagged, it also marks the type as
 * bonus, which switches its text to bonus wording with extra delay.
 */
using UnityEngine;

/// <summary>
/// Registers a flyoff with a player resource type
/// </summary>
public abstract class FlyoffPlayerResource : FlyoffBase {
	#region Data
	[SerializeField] protected PlayerResourceType m_player_resource_type = PlayerResourceType.Invalid;
	[SerializeField] protected bool m_is_bonus;
	#endregion

	#region Properties
	public PlayerResourceType PlayerResourceType { get { return m_player_resource_type; } }
	#endregion

	protected override void register() {
		base.register();

		if (m_player_resource_type != PlayerResourceType.Invalid) {
			MonoBehaviourSingleton<FlyoffManager>.Instance.register_resource(GetType(), m_player_resource_type);
		}

		if (m_is_bonus) {
			MonoBehaviourSingleton<FlyoffManager>.Instance.register_bonus(GetType());
		}
	}
}
