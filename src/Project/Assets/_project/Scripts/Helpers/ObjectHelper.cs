/*
 * Converts loosely typed values to the types callers want. Each public method returns true with
 * the value read, or default_value and false when the value cannot be read. The narrow reads build
 * on the wide ones: try_get_int range-checks try_get_long, try_get_float range-checks
 * try_get_double, and try_get_enum reads numbers through try_get_long. try_get_date_time reads
 * numbers through try_get_double as seconds added to GameHelperTacticz.EPOCH.
 */
using System;
using System.Globalization;

/// <summary>
/// Typed reads of loosely typed values: the values of server replies (MiniJSON's long, double, string, bool,
/// List&lt;object&gt;, Dictionary&lt;string, object&gt;), of player settings and of the local save.
/// Each try_get_* gives the default value and false when the value cannot be read as the wanted type.
/// </summary>
public static class ObjectHelper
{
#region Public Methods

	public static bool try_get_bool(object obj, out bool value, bool default_value = false)
	{
		if (obj is bool)
		{
			value = (bool)obj;
			return true;
		}

		string text = obj as string;
		if (text != null && bool.TryParse(text.Trim(), out value))
		{
			return true;
		}

		// bool.TryParse has already set value to false on failure; this line gives the caller
		// default_value instead.
		value = default_value;
		return false;
	}

	public static bool try_get_date_time(object obj, out DateTime value, DateTime default_value = default(DateTime))
	{
		// A missing value is the earliest date, as Convert.ToDateTime reads a null.
		if (obj == null)
		{
			value = DateTime.MinValue;
			return true;
		}

		if (obj is DateTime)
		{
			value = (DateTime)obj;
			return true;
		}

		if (obj is DateTimeOffset)
		{
			value = ((DateTimeOffset)obj).UtcDateTime;
			return true;
		}

		string text = obj as string;
		if (text != null)
		{
			// RoundtripKind keeps the zone of the text: a trailing Z gives a Utc kind, and no zone
			// gives an Unspecified kind.
			if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
			{
				return true;
			}

			value = default_value;
			return false;
		}

		// Numbers are Unix timestamps (seconds since the epoch, UTC).
		double seconds;
		if (is_number(obj) && try_get_double(obj, out seconds) && !double.IsNaN(seconds) && !double.IsInfinity(seconds))
		{
			try
			{
				// Sums past the DateTime range throw and fall through to default_value and false.
				value = GameHelperTacticz.EPOCH.AddSeconds(seconds);
				return true;
			}
			catch (ArgumentOutOfRangeException)
			{
			}
		}

		value = default_value;
		return false;
	}

	public static bool try_get_double(object obj, out double value, double default_value = 0.0)
	{
		if (is_number(obj))
		{
			value = Convert.ToDouble(obj, CultureInfo.InvariantCulture);
			return true;
		}

		string text = obj as string;
		if (text != null && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return true;
		}

		value = default_value;
		return false;
	}

	public static bool try_get_enum<T>(object obj, out T value, T default_value = default(T)) where T : struct, Enum
	{
		if (obj is T)
		{
			value = (T)obj;
			return true;
		}

		string text = obj as string;
		if (text != null)
		{
			T parsed;
			// Enum.TryParse also accepts numeric text such as "7"; IsDefined turns away any value
			// that names no member.
			if (Enum.TryParse<T>(text.Trim(), true, out parsed) && Enum.IsDefined(typeof(T), parsed))
			{
				value = parsed;
				return true;
			}

			value = default_value;
			return false;
		}

		long number;
		// An enum of another type reaches here, because an enum of type T has already returned
		// above; such an enum is not read by its number.
		if (!(obj is Enum) && try_get_long(obj, out number))
		{
			T converted = (T)Enum.ToObject(typeof(T), number);
			if (Enum.IsDefined(typeof(T), converted))
			{
				value = converted;
				return true;
			}
		}

		value = default_value;
		return false;
	}

	public static bool try_get_float(object obj, out float value, float default_value = 0f)
	{
		double number;
		// A double past the float range, such as 1e39, or a NaN fails these comparisons, so it
		// gives false rather than infinity.
		if (try_get_double(obj, out number) && number >= float.MinValue && number <= float.MaxValue)
		{
			value = (float)number;
			return true;
		}

		value = default_value;
		return false;
	}

	public static bool try_get_int(object obj, out int value, int default_value = 0)
	{
		long number;
		// For example, 3000000000 reads as a long but is above int.MaxValue (2147483647), so it
		// gives false.
		if (try_get_long(obj, out number) && number >= int.MinValue && number <= int.MaxValue)
		{
			value = (int)number;
			return true;
		}

		value = default_value;
		return false;
	}

	public static bool try_get_object<T>(object obj, out T value, T default_value = default(T))
	{
		// A null obj is never T, so null gives default_value and false, even for reference types.
		if (obj is T)
		{
			value = (T)obj;
			return true;
		}

		value = default_value;
		return false;
	}

#endregion

#region Private Methods

	/// <summary>Whole numbers: integer types, integral floating values and integer strings.</summary>
	private static bool try_get_long(object obj, out long value)
	{
		value = 0;

		if (obj == null || obj is bool)
		{
			return false;
		}

		if (obj is float || obj is double || obj is decimal)
		{
			double number = Convert.ToDouble(obj, CultureInfo.InvariantCulture);
			// Only integral values pass: 2.5 fails and 3.0 gives 3. The upper test is >= because
			// long.MaxValue as a double rounds up to 2^63, which does not fit in a long.
			if (double.IsNaN(number) || double.IsInfinity(number) || Math.Floor(number) != number
				|| number < long.MinValue || number >= (double)long.MaxValue)
			{
				return false;
			}

			value = (long)number;
			return true;
		}

		if (obj is ulong)
		{
			ulong number = (ulong)obj;
			if (number > long.MaxValue)
			{
				return false;
			}

			value = (long)number;
			return true;
		}

		// The remaining integer types and enums convert directly; an enum gives its underlying
		// number.
		if (is_number(obj) || obj is Enum)
		{
			value = Convert.ToInt64(obj, CultureInfo.InvariantCulture);
			return true;
		}

		string text = obj as string;
		// NumberStyles.Integer allows a sign but no decimal point, so "12.0" gives false here.
		return text != null && long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
	}

	private static bool is_number(object obj)
	{
		return obj is int || obj is long || obj is short || obj is sbyte
			|| obj is uint || obj is ulong || obj is ushort || obj is byte
			|| obj is float || obj is double || obj is decimal;
	}

#endregion
}
