/*
 * Turns a raw override value into a switch: bools pass through, text is parsed as true or false,
 * and other convertible values are true when nonzero.
 */
using System;
using System.Globalization;

/// <summary>
/// A boolean A/B tuning variable (a feature switch).
/// </summary>
public class ABVariableBool : ABVariable<bool>
{
	public ABVariableBool(string name, bool default_value) : base(name, default_value)
	{
	}

	protected override bool try_convert(object raw_value, out bool value)
	{
		value = false;
		if (raw_value is bool)
		{
			value = (bool)raw_value;
			return true;
		}

		string text = raw_value as string;
		if (text != null)
		{
			// Text must be a true/false word in any letter case, so "1" as text fails while the
			// number 1 gives true.
			return bool.TryParse(text.Trim(), out value);
		}

		if (raw_value is IConvertible)
		{
			try
			{
				// Dashboards also send switches as 0 / 1.
				value = Convert.ToDouble(raw_value, CultureInfo.InvariantCulture) != 0.0;
				return true;
			}
			catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
			{
				return false;
			}
		}

		return false;
	}
}
