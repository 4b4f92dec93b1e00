// Stand-in for NGUI's UIRoot: the top of an interface hierarchy; the list of active roots, the virtual screen size (manualWidth/manualHeight)
// and the factor from screen pixels to interface units; Broadcast sends a message through every root (Localization's OnLocalize).
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

	public static List<UIRoot> list = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	public bool fitWidth = false;
	public bool fitHeight = true;

	/// <summary>The height of the screen in interface units.</summary>
	public int activeHeight
	{
		get
		{
			float aspect = Screen.width / (float)Screen.height;
			if (scalingStyle != Scaling.Constrained)
				return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
			if (fitWidth && (!fitHeight || (float)manualWidth / manualHeight > aspect))
				return Mathf.RoundToInt(manualWidth / aspect);
			if (!fitWidth && !fitHeight && (float)manualWidth / manualHeight < aspect)
				return Mathf.RoundToInt(manualWidth / aspect);
			return manualHeight;
		}
	}

	/// <summary>Interface units per screen pixel.</summary>
	public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

	public float GetPixelSizeAdjustment(int height)
	{
		height = Mathf.Max(2, height);
		if (scalingStyle == Scaling.Constrained)
			return (float)activeHeight / height;
		if (height < minimumHeight) return (float)minimumHeight / height;
		if (height > maximumHeight) return (float)maximumHeight / height;
		return 1f;
	}

	public static void Broadcast(string funcName)
	{
		foreach (UIRoot root in list.ToArray())
		{
			if (root != null)
				root.BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
		}
	}

	protected virtual void OnEnable() { list.Add(this); }
	protected virtual void OnDisable() { list.Remove(this); }
}
