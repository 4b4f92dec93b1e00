/*
 * Samples an axis-aligned ellipse in the world XY plane around a center Transform, for positions
 * given as a fraction of one full turn.
 */
using UnityEngine;

public class EllipsePath
{
	#region PROPERTIES
	#region Center
	public Transform Center { get; set; }
	#endregion

	#region RadiusX
	public float RadiusX { get; set; }
	#endregion

	#region RadiusY
	public float RadiusY { get; set; }
	#endregion

	#region Perimeter
	/// <summary>
	/// Uses the approximation 2π·√((a²+b²)/2); it is exact only for a circle, where it gives 2πr.
	/// </summary>
	public float Perimeter { get{ return (6.2831855f * Mathf.Sqrt( (this.RadiusX * this.RadiusX + this.RadiusY * this.RadiusY) / 2.0f )); } }
	#endregion
	#endregion

	#region API
	public Vector3 evaluate( float t )
	{
		// Maps t from 0..1 to one full turn, so t = 0.25 gives Center plus (0, RadiusY); the
		// Center's rotation and scale are ignored.
		float theta = 6.2831855f * t;
		return (this.Center.position + new Vector3( this.RadiusX * Mathf.Cos( theta ), this.RadiusY * Mathf.Sin( theta ) ));
	}
	#endregion
}
