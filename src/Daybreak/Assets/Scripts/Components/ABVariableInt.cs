/*
 * Turns a raw override value into an int, parsing text with the invariant culture and converting
 * numbers; null and bool fail.
 */
using System;
using System.Globalization;

/// <summary>
/// An integer A/B tuning variable.
/// </summary>
public class ABVariableInt : ABVariable<int>
{
	public ABVariableInt(string name, int default_value) : base(name, default_value)
	{
	}

	protected override bool try_convert(object raw_value, out int value)
	{
		value = 0;
		if (raw_value == null || raw_value is bool)
		{
			return false;
		}

		try
		{
			if (raw_value is string)
			{
				// Text must be a whole number, so "2.5" fails here, while the number 2.5 is
				// rounded by Convert.ToInt32 to 2.
				return int.TryParse((string)raw_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			}

			value = Convert.ToInt32(raw_value, CultureInfo.InvariantCulture);
			return true;
		}
		catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
		{
			return false;
		}
	}
}
