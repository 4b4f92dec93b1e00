/*
 * Every LateUpdate, writes one float value into a named shader property on all renderers under
 * this object. The renderers are collected once in Awake.
 */
using UnityEngine;

public class MaterialPropertyFloatAnimationHelper : MonoBehaviour
{
	#region EXPOSED_MEMBERS
	[SerializeField] private string m_property_name;
	/// <summary>
	/// This is written to every renderer each frame, so any change to it, such as from an
	/// animation, appears on the next LateUpdate.
	/// </summary>
	[SerializeField] private float m_value;
	[SerializeField] private bool m_use_instance_material;
	#endregion

	#region MEMBERS
	private Renderer[] m_renderers;
	#endregion

	#region PROPERTIES
	#region Property Name
	public string PropertyName { get{ return m_property_name; } }
	#endregion
	#endregion

	#region UNITY
	private void LateUpdate()
	{
		int len = m_renderers.Length;
		for( var i=0; i<len; ++i )
		{
			Renderer renderer = m_renderers[ i ];
			if( renderer == null ){ continue; }

			// Renderer.material gives this renderer its own material instance; writing to
			// sharedMaterial changes every renderer that uses that material.
			if( m_use_instance_material || renderer.sharedMaterial == null )
			{
				renderer.material.SetFloat( PropertyName, m_value );
			}
			else
			{
				renderer.sharedMaterial.SetFloat( PropertyName, m_value );
			}
		}
	}

	private void Awake()
	{
		// Includes inactive children, but renderers added after Awake are not picked up.
		m_renderers = GetComponentsInChildren<Renderer>( true );
	}
	#endregion
}
