/*
 * Builds a sale from one catalog entry through create, which returns null unless the entry has a
 * non-empty name and parsable start and end dates; the offer-name lists are optional. is_active
 * then tests a time against the parsed window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A sale of the IAP catalog (see IIAPSale), read from the catalog's "sales": "name", "start" and "end" (UTC dates),
/// "enable" and "disable" (offer names).
/// </summary>
public class IAPSale : IIAPSale
{
	#region Constants
	private const string KEY_DISABLE = "disable";
	private const string KEY_ENABLE = "enable";
	private const string KEY_END = "end";
	private const string KEY_NAME = "name";
	private const string KEY_START = "start";
	#endregion

	#region Fields
	private readonly List<string> m_disabled_offer_names = new List<string>();
	private readonly List<string> m_enabled_offer_names = new List<string>();
	private DateTime m_end;
	private DateTime m_start;
	#endregion

	#region Properties
	public string Name { get; private set; }

	public IList<string> EnabledOfferNames
	{
		get { return m_enabled_offer_names; }
	}

	public IList<string> DisabledOfferNames
	{
		get { return m_disabled_offer_names; }
	}
	#endregion

	#region Constructors
	private IAPSale()
	{
	}
	#endregion

	#region Public
	/// <summary>The sale of that catalog entry, or null where it lacks its name or dates.</summary>
	public static IAPSale create(Dictionary<string, object> data)
	{
		IAPSale sale = new IAPSale();
		string name;
		// The checks run left to right and stop at the first failure, so a missing name leaves the
		// dates unread, and any failure discards the half-built sale.
		if (!DictHelper.try_get_object(data, KEY_NAME, out name, true) || string.IsNullOrEmpty(name)
			|| !try_get_utc_date(data, KEY_START, out sale.m_start) || !try_get_utc_date(data, KEY_END, out sale.m_end))
		{
			return null;
		}

		sale.Name = name;
		read_names(data, KEY_ENABLE, sale.m_enabled_offer_names);
		read_names(data, KEY_DISABLE, sale.m_disabled_offer_names);
		return sale;
	}

	public bool is_active(DateTime now)
	{
		// The window is half-open: a now equal to m_start is active, one equal to m_end is not.
		// DateTime compares ticks without regard to Kind, so now must be UTC like the parsed
		// dates.
		return now >= m_start && now < m_end;
	}
	#endregion

	#region Private
	private static bool try_get_utc_date(Dictionary<string, object> data, string key, out DateTime value)
	{
		string text;
		// AssumeUniversal reads a text with no zone as UTC, and AdjustToUniversal converts a text
		// with an offset to UTC, so either form ends up in UTC.
		if (DictHelper.try_get_object(data, key, out text, true)
			&& DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value))
		{
			return true;
		}

		value = DateTime.MinValue;
		return false;
	}

	private static void read_names(Dictionary<string, object> data, string key, List<string> names)
	{
		List<object> values;
		if (!DictHelper.try_get_object(data, key, out values))
		{
			return;
		}

		// A missing list leaves the sale's list empty; non-string and empty entries are skipped,
		// so ["a", 5, ""] yields just "a".
		for (int i = 0; i < values.Count; i++)
		{
			string name = values[i] as string;
			if (!string.IsNullOrEmpty(name))
			{
				names.Add(name);
			}
		}
	}
	#endregion
}
