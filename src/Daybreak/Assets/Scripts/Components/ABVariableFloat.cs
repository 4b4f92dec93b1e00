/*
 * Turns a raw override value into a float: text is parsed with the invariant culture, other values
 * go through Convert, and null or bool fails.
 */
using System;
using System.Globalization;

/// <summary>
/// A floating-point A/B tuning variable.
/// </summary>
public class ABVariableFloat : ABVariable<float>
{
	public ABVariableFloat(string name, float default_value) : base(name, default_value)
	{
	}

	protected override bool try_convert(object raw_value, out float value)
	{
		value = 0f;
		// Bool is rejected first because Convert.ToSingle would turn true into 1, letting a switch
		// value set a number.
		if (raw_value == null || raw_value is bool)
		{
			return false;
		}

		try
		{
			if (raw_value is string)
			{
				return float.TryParse((string)raw_value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
			}

			value = Convert.ToSingle(raw_value, CultureInfo.InvariantCulture);
			return true;
		}
		catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
		{
			return false;
		}
	}
}
