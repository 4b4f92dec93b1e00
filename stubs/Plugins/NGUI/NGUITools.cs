// Stand-in for NGUI's NGUITools: activating objects (NGUI's way: activating a parent whose children are all off turns them on too),
// finding components up the hierarchy, layers, the global sound volume and clipboard, and the project's helpers that play or reset a set of tweens.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	static float mGlobalVolume = 1f;

	/// <summary>The volume of the sounds NGUI plays (0 to 1).</summary>
	public static float soundVolume { get { return mGlobalVolume; } set { mGlobalVolume = Mathf.Clamp01(value); } }

	/// <summary>The text copied to the system clipboard.</summary>
	public static string clipboard { get; set; } = "";

	public static bool GetActive(GameObject go)
	{
		return go && go.activeInHierarchy;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	public static void SetActive(GameObject go, bool state)
	{
		SetActive(go, state, true);
	}

	/// <summary>Activates or deactivates the object; in compatibility mode, activating an object none of whose children is active activates them all (NGUI's Unity 3.5 scheme).</summary>
	public static void SetActive(GameObject go, bool state, bool compatibilityMode)
	{
		if (!go)
			return;
		if (state)
			Activate(go.transform, compatibilityMode);
		else
			go.SetActive(false);
	}

	/// <summary>The project's overloads: a component's object, or each object of an array.</summary>
	public static void SetActive(Component component, bool state)
	{
		if (component)
			SetActive(component.gameObject, state, true);
	}

	public static void SetActive(GameObject[] objects, bool state)
	{
		if (objects == null)
			return;
		foreach (GameObject go in objects)
			SetActive(go, state, true);
	}

	public static void SetActive(Component[] components, bool state)
	{
		if (components == null)
			return;
		foreach (Component component in components)
			SetActive(component, state);
	}

	static void Activate(Transform t, bool compatibilityMode)
	{
		t.gameObject.SetActive(true);
		if (!compatibilityMode)
			return;
		for (int i = 0; i < t.childCount; ++i)
		{
			if (t.GetChild(i).gameObject.activeSelf)
				return;
		}
		for (int i = 0; i < t.childCount; ++i)
			Activate(t.GetChild(i), true);
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i)
			SetLayer(t.GetChild(i).gameObject, layer);
	}

	/// <summary>Gives the object a box collider (the one it has, else a new one) sized to its widget.</summary>
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null)
			box = go.AddComponent<BoxCollider>();
		UIWidget widget = go.GetComponent<UIWidget>();
		if (widget != null)
			box.size = new Vector3(widget.width, widget.height, 0f);
		return box;
	}

	/// <summary>The component on the object or the nearest of its parents (active or not).</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go == null ? null : FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null)
				return comp;
		}
		return null;
	}

	/// <summary>Tells every widget and panel under the object that its parent changed.</summary>
	public static void MarkParentAsChanged(GameObject go)
	{
		foreach (UIRect rect in go.GetComponentsInChildren<UIRect>())
			rect.ParentHasChanged();
	}

	/// <summary>Plays each tween forward (from its beginning when reset) or in reverse.</summary>
	public static void play_tweens(UITweener[] tweens, bool forward = true, bool reset = true)
	{
		if (tweens == null)
			return;
		foreach (UITweener tween in tweens)
		{
			if (tween == null)
				continue;
			if (reset && forward)
			{
				tween.enabled = false;
				tween.ResetToBeginning();
			}
			tween.Play(forward);
		}
	}

	/// <summary>Puts each tween back at its beginning and stops it.</summary>
	public static void reset_tweens(UITweener[] tweens)
	{
		if (tweens == null)
			return;
		foreach (UITweener tween in tweens)
		{
			if (tween == null)
				continue;
			tween.ResetToBeginning();
			tween.enabled = false;
		}
	}
}
