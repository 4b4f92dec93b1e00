/*
 * Singleton that each frame turns the left mouse button (editor) or the first touch (device) into
 * an InputState and tracks how long input has been idle. It raises static events for the back,
 * menu and enter keys, and a change event with the previous and current state. While the world is
 * paused the state is forced to None.
 */
using System;
using UnityEngine;

public class InputHandler : MonoBehaviourSingleton<InputHandler>
{
	/// <summary>
	/// Compared with mouse movement in screen pixels per frame, so almost any movement counts as a
	/// drag.
	/// </summary>
	private const float DRAG_THRESHOLD = 0.018f;
	
	public static event Action on_android_back_button_event;
	public static event Action on_android_menu_button_event;
	public static event Action on_enter_button_event;
	public static event Action<InputState, InputState> on_input_changed_event;
	
	public InputState InputState
	{ get; private set; }
	
	public float IdleTime
	{ get; private set; }
	
	InputState m_previous_state;
	Vector2 m_screen_point = new Vector2();

	private InputState fetch_editor_input()
	{
		if (Input.GetMouseButtonDown(0))
		{
			m_screen_point = Input.mousePosition;
			return InputState.NewTouch;
		}
		
		if (Input.GetMouseButtonUp(0))
		{
			return InputState.Release;
		}
		
		if (Input.GetMouseButton(0))
		{
			Vector2 position = Input.mousePosition;
			Vector2 difference = position - m_screen_point;
			// Storing the latest position makes the drag test measure movement since the last
			// frame, not since the press.
			m_screen_point = position;
			return difference.magnitude >= DRAG_THRESHOLD ? InputState.Drag : InputState.Hold;
		}
		
		return InputState.None;
	}

	private InputState fetch_device_input()
	{
		if (Input.touchCount == 0)
		{
			return InputState.None;
		}
	
		// Other phases, such as Canceled, fall through to None.
		switch (Input.GetTouch(0).phase)
		{
		case TouchPhase.Began:
			return InputState.NewTouch;
		case TouchPhase.Ended:
			return InputState.Release;
		case TouchPhase.Moved:
			return InputState.Drag;
		case TouchPhase.Stationary:
			return InputState.Hold;
		}
		
		return InputState.None;
	}

	private Vector3 get_world_point()
	{
		return Main.Camera.ScreenToWorldPoint(Input.GetTouch(0).position);
	}
	
	public void reset_idle_time()
	{
		IdleTime = 0f;
	}

	private void Update()
	{
		if (Application.platform == RuntimePlatform.Android || Application.isEditor)
		{
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				IdleTime = 0f;
				if (on_android_back_button_event != null)
				{
					on_android_back_button_event.Invoke();
				}
			}

			// RightControl also raises the menu event.
			if (Input.GetKeyUp(KeyCode.Menu) || Input.GetKeyUp(KeyCode.RightControl))
			{
				IdleTime = 0f;
				if (on_android_menu_button_event != null)
				{
					on_android_menu_button_event.Invoke();
				}
			}
			
			if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
			{
				IdleTime = 0f;
				if (on_enter_button_event != null)
				{
					on_enter_button_event.Invoke();
				}
			}
			
			if (Input.GetKeyUp(KeyCode.F12))
			{
				ScreenCapture.CaptureScreenshot("Screenshot.png", 4);
			}
			
			if (Debug.isDebugBuild && Application.isEditor)
			{
				// Both checks use GetKeyDown, so Ctrl and P must go down in the same frame.
				if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
				{
					if (Input.GetKeyDown(KeyCode.P))
					{
						Debug.Break();
					}
				}
			}
		}
	
		m_previous_state = InputState;
		
		if (Main.IsWorldPaused)
		{
			InputState = InputState.None;
		}
		else
		{
			InputState = Application.isEditor ? fetch_editor_input() : fetch_device_input();
		}
		
		if (InputState == InputState.None)
		{
			IdleTime += Time.deltaTime;
			
			// The change event fires on every frame with active input and once on the first None
			// frame. Consecutive None frames do not fire it.
			if (m_previous_state == InputState.None)
			{
				return;
			}
		}
		else
		{
			IdleTime = 0f;
		}
	
		if (on_input_changed_event != null)
		{
			on_input_changed_event.Invoke(m_previous_state, InputState);
		}
	}
	
	private void Awake()
	{
		// Instance is assigned in Awake, so other scripts should read it only after this object
		// has awakened.
		Instance = this;
	}
}
