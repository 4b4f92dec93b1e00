using System;
using UnityEngine;

/// <summary>
/// An entry of VisualEffectsManager's status effect effects: the effect resource spawned on a unit when a status effect
/// is added (or removed), and the attach point of the unit it plays on.
/// </summary>
[Serializable]
public class VisualEffectStatusEffectResourceID
{
	#region Serialized Fields
	[SerializeField] private ResourceID m_resource_id;
	[SerializeField] private StatusEffectType m_status_effect_type = StatusEffectType.Invalid;
	[SerializeField] private AttachPointType m_attach_point_type = AttachPointType.Invalid;
	#endregion

	#region Properties
	public AttachPointType AttachPointType { get { return m_attach_point_type; } }
	public ResourceID ResourceID { get { return m_resource_id; } }
	public StatusEffectType StatusEffectType { get { return m_status_effect_type; } }
	#endregion
}
