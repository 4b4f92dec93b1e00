/*
 * Per-object switches that AutoFormatter reads; all start false, while a child with no such
 * component is handled as if ZeroOutZ and ScaleToOne were set.
 */
using UnityEngine;

public class AutoFormatterSettings : MonoBehaviour
{
	[SerializeField] private bool m_zero_out_z = false;
	[SerializeField] private bool m_scale_to_one = false;
	[SerializeField] private bool m_scale_rounding = false;
	[SerializeField] private bool m_ignore_children = false;

	public bool ZeroOutZ { get { return m_zero_out_z; } }
	public bool ScaleToOne { get { return m_scale_to_one; } }
	public bool ScaleRounding { get { return m_scale_rounding; } }
	public bool IgnoreChildren { get { return m_ignore_children; } }
}
