// Stand-in for NGUI's UICamera: the input events' shared state and listeners. No touch or mouse ever reaches the stand-in, so the
// current touch, camera and positions keep their defaults until something sets them; mainCamera is the camera of the first enabled UICamera.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public GameObject current;
		public GameObject pressed;
	}

	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void OnScreenResize();

	public static BetterList<UICamera> list = new BetterList<UICamera>();
	public static BoolDelegate onPress;
	public static OnScreenResize onScreenResize;

	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -100;
	public static Vector2 lastEventPosition = Vector2.zero;
	public static Vector3 lastWorldPosition = Vector3.zero;

	/// <summary>The ray from the current camera through the current touch (a default ray when there is none).</summary>
	public static Ray currentRay { get { return currentCamera != null && currentTouch != null ? currentCamera.ScreenPointToRay(currentTouch.pos) : new Ray(); } }

	/// <summary>Whether the current touch is over an object of an interface (under a UIRoot).</summary>
	public static bool isOverUI { get { return currentTouch != null && currentTouch.current != null && NGUITools.FindInParents<UIRoot>(currentTouch.current) != null; } }

	public static Camera mainCamera { get { return list.size > 0 && list[0] != null ? list[0].GetComponent<Camera>() : null; } }

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }
}
