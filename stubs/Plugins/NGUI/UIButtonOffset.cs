// Stand-in for NGUI's UIButtonOffset: moves its target by an offset while pressed, tweening back to its rest position on release;
// the project's latch_position takes the target's current position as the new rest position (after a scroll list moved it).
using UnityEngine;

public class UIButtonOffset : MonoBehaviour
{
	public Vector3 pressed = new Vector3(2f, -2f, 0f);
	public float duration = 0.2f;

	[System.NonSerialized] Vector3 mPos;
	[System.NonSerialized] bool mStarted = false;

	void Start()
	{
		if (!mStarted)
			latch_position();
	}

	public void latch_position()
	{
		mStarted = true;
		mPos = transform.localPosition;
	}

	void OnPress(bool isPressed)
	{
		if (!enabled)
			return;
		if (!mStarted) latch_position();
		TweenPosition.Begin(gameObject, duration, isPressed ? mPos + pressed : mPos);
	}
}
