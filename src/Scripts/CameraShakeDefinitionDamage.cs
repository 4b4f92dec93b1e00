/*
 * A shake chosen for damage whose intensity exceeds this threshold.
 */
using UnityEngine;

[System.Serializable]
public class CameraShakeDefinitionDamage : CameraShakeDefinition
{
	[SerializeField] private float m_damage_intensity_threshold = 0f;

	public float DamageIntensityThreshold { get { return m_damage_intensity_threshold; } }
}
