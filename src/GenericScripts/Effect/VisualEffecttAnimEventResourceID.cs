using System;
using UnityEngine;

/// <summary>
/// An entry of VisualEffectsManager's animation event effects: the effect resource spawned for a
/// VisualEffectAnimEventType.
/// </summary>
[Serializable]
public class VisualEffecttAnimEventResourceID
{
	#region Serialized Fields
	[SerializeField] private ResourceID m_resource_id;
	[SerializeField] private VisualEffectAnimEventType m_anim_event_type = VisualEffectAnimEventType.Invalid;
	#endregion

	#region Properties
	public ResourceID ResourceID { get { return m_resource_id; } }
	public VisualEffectAnimEventType VisualEffectAnimEventType { get { return m_anim_event_type; } }
	#endregion
}
