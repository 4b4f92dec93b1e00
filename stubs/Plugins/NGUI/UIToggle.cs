// Stand-in for NGUI's UIToggle: a checkbox that holds its state (startsActive until it starts), flips on click, and runs onChange
// (with UIToggle.current set) when the state changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	/// <summary>The toggle whose onChange is running.</summary>
	public static UIToggle current;

	[HideInInspector][SerializeField] bool startsActive = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[System.NonSerialized] bool mIsActive = false;
	[System.NonSerialized] bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set { Set(value); }
	}

	public void Set(bool state)
	{
		if (!mStarted)
		{
			startsActive = state;
			return;
		}
		if (mIsActive == state)
			return;
		mIsActive = state;
		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}

	void Start()
	{
		if (mStarted)
			return;
		mStarted = true;
		mIsActive = startsActive;
	}

	void OnClick()
	{
		if (enabled && UICamera.currentTouchID != -2)
			value = !value;
	}
}
