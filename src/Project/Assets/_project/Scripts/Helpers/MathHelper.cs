using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Math helpers: cached constants, range checks, rounding, random jitter and date flooring.
/// </summary>
public static class MathHelper
{
#region Constants

	public static readonly Quaternion QUATERNION_IDENTITY = Quaternion.identity;
	public static readonly Vector2 VECTOR2_ZERO = Vector2.zero;
	public static readonly Vector3 VECTOR3_ONE = Vector3.one;
	public static readonly Vector3 VECTOR3_ZERO = Vector3.zero;

#endregion

#region Comparisons

	/// <summary>True when every component of a and b is approximately equal (within float precision, as Mathf.Approximately).</summary>
	public static bool approximately(Vector3 a, Vector3 b)
	{
		return approximately(a.x, b.x) && approximately(a.y, b.y) && approximately(a.z, b.z);
	}

	/// <summary>min &lt;= value &lt; max.</summary>
	public static bool within(this int value, int min, int max)
	{
		return value >= min && value < max;
	}

	/// <summary>min &lt;= value &lt; max.</summary>
	public static bool within(this float value, float min, float max)
	{
		return value >= min && value < max;
	}

	/// <summary>min &lt;= value &lt;= max.</summary>
	public static bool within_inclusive(this int value, int min, int max)
	{
		return value >= min && value <= max;
	}

	/// <summary>min &lt;= value &lt;= max.</summary>
	public static bool within_inclusive(this float value, float min, float max)
	{
		return value >= min && value <= max;
	}

	private static bool approximately(float a, float b)
	{
		return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), FLOAT_EPSILON * 8f);
	}

	private const float FLOAT_EPSILON = 1.401298E-45f;

#endregion

#region Modifiers

	/// <summary>Makes every component of the vector non-negative.</summary>
	public static void abs(ref Vector3 value)
	{
		value = new Vector3(Mathf.Abs(value.x), Mathf.Abs(value.y), Mathf.Abs(value.z));
	}

	/// <summary>Moves the vector by a random amount between -range and +range on each axis.</summary>
	public static void jitter(ref Vector3 value, Vector3 range)
	{
		value += new Vector3(Random.Range(-range.x, range.x), Random.Range(-range.y, range.y), Random.Range(-range.z, range.z));
	}

	/// <summary>Rounds the value to the nearest multiple (halves away from zero); a multiple of 0 leaves it.</summary>
	public static int round_to_multiple(int value, int multiple)
	{
		if (multiple == 0)
		{
			return value;
		}

		multiple = Math.Abs(multiple);
		return (int)Math.Round((double)value / multiple, MidpointRounding.AwayFromZero) * multiple;
	}

	/// <summary>The latest moment at or before the date whose time of day is hour:minute:second (the same day or the day before).</summary>
	public static DateTime floor_to_time(DateTime date, int hour, int minute, int second)
	{
		DateTime result = new DateTime(date.Year, date.Month, date.Day, hour, minute, second, date.Kind);
		if (result > date)
		{
			result = result.AddDays(-1);
		}
		return result;
	}

#endregion
}
