using System;
using UnityEngine;

/// <summary>
/// An entry of VisualEffectsManager's general effects: the effect resource spawned for a VisualEffectType.
/// </summary>
[Serializable]
public class VisualEffectResourceID
{
	#region Serialized Fields
	[SerializeField] private ResourceID m_resource_id;
	[SerializeField] private VisualEffectType m_visual_effect_type = VisualEffectType.Invalid;
	#endregion

	#region Properties
	public ResourceID ResourceID { get { return m_resource_id; } }
	public VisualEffectType VisualEffectType { get { return m_visual_effect_type; } }
	#endregion
}
