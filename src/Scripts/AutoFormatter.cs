/*
 * Holds editor-only helpers for a UI hierarchy. One gives every UILabel beneath this object,
 * inactive ones included, the same font. A recursive pass snaps child positions, collider bounds
 * and scales to whole numbers, and per-child AutoFormatterSettings change its handling of z, scale
 * and descendants. The Conditional attribute drops calls to these methods wherever UNITY_EDITOR is
 * not defined.
 */
using System.Diagnostics;
using UnityEngine;

[ExecuteInEditMode]
public class AutoFormatter : MonoBehaviour
{
	[SerializeField] private Font m_font = null;
	private Transform m_transform;

	[Conditional("UNITY_EDITOR")]
	public void editor_inject_font()
	{
		// Nothing changes during play mode or when no font is assigned.
		if (Application.isPlaying || m_font == null)
		{
			return;
		}

		UILabel[] labels = GetComponentsInChildren<UILabel>(true);

		for (int i = 0; i < labels.Length; ++i)
		{
			labels[i].trueTypeFont = m_font;
		}
	}

	[Conditional("UNITY_EDITOR")]
	public void editor_format_all()
	{
		m_transform = transform;
	}

	[Conditional("UNITY_EDITOR")]
	void update_children(Transform t)
	{
		foreach (Transform child in t)
		{
			AutoFormatterSettings settings = child.GetComponent<AutoFormatterSettings>();
			BoxCollider coll = child.gameObject.GetComponent<BoxCollider>();

			if (coll != null)
			{
				coll.center = new Vector3(Mathf.RoundToInt(coll.center.x), Mathf.RoundToInt(coll.center.y), Mathf.RoundToInt(coll.center.z));
				coll.size = new Vector3(Mathf.RoundToInt(coll.size.x), Mathf.RoundToInt(coll.size.y), Mathf.RoundToInt(coll.size.z));
			}

			// Casting truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2; a child without
			// settings gets z zeroed and, below, scale reset to one.
			float z_pos = (settings == null || settings.ZeroOutZ) ? 0f : (int)child.localPosition.z; // cast to truncate towards 0
			child.localPosition = new Vector3((int)child.localPosition.x, (int)child.localPosition.y, z_pos);

			if (settings == null || settings.ScaleToOne)
			{
				child.localScale = Vector3.one;
			}
			else if (settings.ScaleRounding)
			{
				child.localScale = new Vector3(Mathf.RoundToInt(child.localScale.x), Mathf.RoundToInt(child.localScale.y), Mathf.RoundToInt(child.localScale.z));
			}

			// The child itself is still formatted; only the descent into its own children stops.
			if (settings != null && settings.IgnoreChildren)
			{
				continue;
			}

			update_children(child);
		}
	}

	private void Awake()
	{
		m_transform = transform;
	}
}
