/*
 * Turns a raw override value into text with the invariant culture, so the number 2.5 becomes
 * "2.5"; null fails.
 */
using System;
using System.Globalization;

/// <summary>
/// A text A/B tuning variable.
/// </summary>
public class ABVariableString : ABVariable<string>
{
	public ABVariableString(string name, string default_value) : base(name, default_value)
	{
	}

	protected override bool try_convert(object raw_value, out string value)
	{
		value = raw_value == null ? null : Convert.ToString(raw_value, CultureInfo.InvariantCulture);
		return value != null;
	}
}
