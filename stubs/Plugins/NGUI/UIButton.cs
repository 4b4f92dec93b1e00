// Stand-in for NGUI's UIButton, as this project modified it: OnClick runs the onClick EventDelegates (with UIButton.current set) when the button
// is enabled. The project's unavailable state: an unavailable button still takes clicks, but shows the disabled colour and, when clicked, plays its
// unavailableTweens, runs onUnavailableClick and raises on_unavailable_button_click instead; UIBase keeps WasAvailable and DisableRequests on it
// while it disables input. normalSprite is the sprite name its UISprite shows.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>The button whose click (or unavailable click) is being handled.</summary>
	public static UIButton current;

	/// <summary>Raised when an unavailable button is clicked, with UIButton.current set to it.</summary>
	public static event Action on_unavailable_button_click;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onUnavailableClick = new List<EventDelegate>();
	public UITweener[] unavailableTweens = new UITweener[0];
	[HideInInspector][SerializeField] bool mIsAvailable = true;
	[HideInInspector][SerializeField] string mNormalSprite;

	/// <summary>The availability the button had before UIBase disabled the input (null when it did not).</summary>
	public bool? WasAvailable { get; set; }

	/// <summary>The requests (objects) of the UIBase that made the button unavailable while its input is disabled.</summary>
	public List<GameObject> DisableRequests { get; set; }

	public bool IsAvailable
	{
		get { return mIsAvailable; }
		set
		{
			if (mIsAvailable == value)
				return;
			mIsAvailable = value;
			if (!mInitDone) OnInit();
			UpdateColor();
		}
	}

	/// <summary>Enabled, and its collider (if it has one) enabled: a disabled button ignores clicks and shows the disabled colour.</summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled)
				return false;
			Collider col = GetComponent<Collider>();
			if (col != null)
				return col.enabled;
			Collider2D c2d = GetComponent<Collider2D>();
			return c2d == null || c2d.enabled;
		}
		set
		{
			if (isEnabled == value)
				return;
			Collider col = GetComponent<Collider>();
			Collider2D c2d = GetComponent<Collider2D>();
			if (col != null)
				col.enabled = value;
			else if (c2d != null)
				c2d.enabled = value;
			else
				enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	/// <summary>The sprite name the button's sprite shows.</summary>
	public string normalSprite
	{
		get { if (!mInitDone) OnInit(); return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite sprite = TargetSprite();
			if (sprite != null)
				sprite.spriteName = value;
		}
	}

	UISprite TargetSprite()
	{
		foreach (GameObject target in Targets())
		{
			UISprite sprite = target.GetComponent<UISprite>();
			if (sprite != null)
				return sprite;
		}
		return null;
	}

	protected override void OnInit()
	{
		base.OnInit();
		UISprite sprite = TargetSprite();
		if (string.IsNullOrEmpty(mNormalSprite) && sprite != null)
			mNormalSprite = sprite.spriteName;
	}

	protected override void OnEnable()
	{
		if (isEnabled)
			base.OnEnable();
		else
			SetState(State.Disabled, true);
	}

	protected override Color StateColor(GameObject target)
	{
		return mIsAvailable || mState == State.Pressed ? base.StateColor(target) : disabledColor;
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled || UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3)
			return;
		current = this;
		try
		{
			if (mIsAvailable)
				EventDelegate.Execute(onClick);
			else
			{
				NGUITools.play_tweens(unavailableTweens, true, true);
				EventDelegate.Execute(onUnavailableClick);
				on_unavailable_button_click?.Invoke();
			}
		}
		finally
		{
			current = null;
		}
	}
}
