using System;
using UnityEngine;

/// <summary>
/// Marks an int field of a world object as an index into its visual effect list (WorldObjectBase.VisualEffects), so
/// that the inspector offers the list's effects for it. Fields that may also name the generic effect (the index
/// WorldObjectBase.VISUAL_EFFECT_INDEX_GENERIC) say so.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class VisualEffectIndexAttribute : PropertyAttribute
{
	#region Constructors
	public VisualEffectIndexAttribute(bool allow_generic = false)
	{
		AllowGeneric = allow_generic;
	}
	#endregion

	#region Properties
	/// <summary>Whether the field may also hold the generic effect's index.</summary>
	public bool AllowGeneric { get; private set; }
	#endregion
}
