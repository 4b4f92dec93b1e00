using UnityEngine;

/// <summary>
/// Screen-space helpers for tutorial pointers.
/// </summary>
public static class GameHelperVelrerio
{
	/// <summary>The transform's position on the 2D UI camera (GameHelperTacticz.screen_position), moved by an offset in that space.</summary>
	public static Vector2 screen_position(Transform transform, Vector2 offset)
	{
		return GameHelperTacticz.screen_position(transform) + offset;
	}
}
