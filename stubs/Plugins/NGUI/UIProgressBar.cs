// Stand-in for NGUI's UIProgressBar: holds a value from 0 to 1 and runs onChange (with UIProgressBar.current set) when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	/// <summary>The bar whose onChange is running.</summary>
	public static UIProgressBar current;

	[HideInInspector][SerializeField] protected float mValue = 1f;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val)
				return;
			mValue = val;
			if (current == null)
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}
}
