using UnityEngine;

/// <summary>
/// Screen world base.
/// </summary>
public abstract class ScreenWorldBase : ScreenBase
{
	//--------------------------------------------------------------------------
	//
	//
	//
	//
	// Variables for this Class
	//
	//
	//
	//
	//--------------------------------------------------------------------------
	/// <summary>
	/// [HideInInspector] [SerializeField] <see langword="private"/> Vector3
	/// m_camera_offset = Vector3.zero;.
	/// </summary>
	/// 
	[HideInInspector]
	[SerializeField]
	private Vector3 m_camera_offset = Vector3.zero;
	//--------------------------------------------------------------------------
	//
	//
	//
	//
	// Functions for this Class
	//
	//
	//
	//
	//--------------------------------------------------------------------------
	/// <summary>
	/// <see langword="public"/> <see langword="override"/> <see langword="bool"/>
	/// EnableWorldCamera.
	/// </summary>
	/// 
	/// <value>The enable world camera.</value>
	public override bool EnableWorldCamera { get { return true; } }
	/// <summary>
	/// <see langword="public"/> Vector3 CameraOffset.
	/// </summary>
	/// 
	/// <value>The camera offset.</value>
	public Vector3 CameraOffset { get { return m_camera_offset; } }
	/// <summary>
	/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
	/// on_dismiss_start().
	/// </summary>
	/// 
	protected override void on_dismiss_start()
	{
		// Update applies m_camera_offset to the shared dolly every frame while active; dismissing
		// puts it back to zero so the next screen starts from no offset.
		base.on_dismiss_start();
		// Reset.
		Main.Dolly.set_offset(offset: Vector3.zero);
	}
	/// <summary>
	/// <see langword="protected"/> <see langword="virtual"/> <see langword="void"/> Update().
	/// </summary>
	/// 
	protected virtual void Update()
	{
		// Apply.
		Main.Dolly.set_offset(offset: m_camera_offset);
	}
}
