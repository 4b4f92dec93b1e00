/*
 * Holds inspector-assigned references to an Animation and a projectile launch point, and caches
 * its own Transform in Awake.
 */
using UnityEngine;

public class MeshAnimated : ResourceBase
{
	#region SERIALIZED_MEMBERS
	[SerializeField]private Animation m_animation_cached;
	[SerializeField]private Transform m_transform_projectile_launch_cached;
	#endregion

	#region MEMBERS
	private Transform m_transform;
	#endregion

	#region ACCESSORS
	/// <summary>
	/// Awake fills this with the object's own transform, but a caller may replace it afterwards.
	/// </summary>
	public Transform Transform
	{
		get{ return m_transform; }
		set{ m_transform = value; }
	}

	public Animation Animation
	{
		get{ return m_animation_cached; }
	}

	public Transform ProjectileLaunchTransform
	{
		get{ return m_transform_projectile_launch_cached; }
	}
	#endregion

	#region UNITY
	private void Awake()
	{
		this.m_transform = this.transform;
	}
	#endregion
}
