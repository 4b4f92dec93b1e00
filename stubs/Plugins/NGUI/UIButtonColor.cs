// Stand-in for NGUI's UIButtonColor, as this project modified it: a button state (normal, hover, pressed, disabled) shown as the colour of
// its colour targets (colorTargets, or the button's own object), each keeping its own normal colour. Colours change at once; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State { Normal, Hover, Pressed, Disabled }

	/// <summary>The objects whose widget takes the state's colour; the button's own object when empty.</summary>
	public GameObject[] colorTargets = new GameObject[0];
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	[System.NonSerialized] protected State mState = State.Normal;
	[System.NonSerialized] protected bool mInitDone = false;
	[System.NonSerialized] readonly Dictionary<GameObject, Color> mDefaultColors = new Dictionary<GameObject, Color>();

	public State state { get { return mState; } set { SetState(value, false); } }

	/// <summary>The normal colour of the first colour target.</summary>
	public Color defaultColor
	{
		get { GameObject target = FirstTarget(); return target != null ? DefaultColorOf(target) : Color.white; }
		set { GameObject target = FirstTarget(); if (target != null) set_default_color(target, value); }
	}

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	/// <summary>Sets the normal colour of one colour target, shown at once when the button is in its normal state.</summary>
	public void set_default_color(GameObject target, Color color)
	{
		if (target == null)
			return;
		if (!mInitDone) OnInit();
		mDefaultColors[target] = color;
		UpdateColor();
	}

	protected IEnumerable<GameObject> Targets()
	{
		if (colorTargets == null || colorTargets.Length == 0)
		{
			yield return gameObject;
			yield break;
		}
		foreach (GameObject target in colorTargets)
		{
			if (target != null)
				yield return target;
		}
	}

	GameObject FirstTarget()
	{
		foreach (GameObject target in Targets())
			return target;
		return null;
	}

	/// <summary>A target's normal colour: the colour its widget had when the button first met it.</summary>
	Color DefaultColorOf(GameObject target)
	{
		Color color;
		if (!mDefaultColors.TryGetValue(target, out color))
		{
			UIWidget widget = target.GetComponent<UIWidget>();
			color = widget != null ? widget.color : Color.white;
			mDefaultColors[target] = color;
		}
		return color;
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		foreach (GameObject target in Targets())
			DefaultColorOf(target);
	}

	protected virtual void Start()
	{
		if (!mInitDone) OnInit();
		SetState(isEnabled ? mState : State.Disabled, true);
	}

	protected virtual void OnEnable()
	{
		if (mInitDone) SetState(State.Normal, true);
	}

	protected virtual void OnDisable()
	{
		if (mInitDone && mState != State.Normal) SetState(State.Normal, true);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!isEnabled)
			return;
		if (!mInitDone) OnInit();
		SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	protected virtual void OnDragOut()
	{
		if (!isEnabled)
			return;
		if (!mInitDone) OnInit();
		SetState(State.Normal, false);
	}

	/// <summary>Changes the state and its colours (at once, instant or not: nothing is animated).</summary>
	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		UpdateColor();
	}

	/// <summary>The colour a target shows in the current state.</summary>
	protected virtual Color StateColor(GameObject target)
	{
		switch (mState)
		{
			case State.Hover: return hover;
			case State.Pressed: return pressed;
			case State.Disabled: return disabledColor;
			default: return DefaultColorOf(target);
		}
	}

	/// <summary>Shows the state's colour on every target at once.</summary>
	protected void UpdateColor()
	{
		foreach (GameObject target in Targets())
		{
			UIWidget widget = target.GetComponent<UIWidget>();
			if (widget != null)
				widget.color = StateColor(target);
		}
	}
}
