/*
 * Holds four gift counters, for cards and IAP over all time and over this week, read from a server
 * dictionary by apply_data.
 */
using System.Collections;

public class PlayerStatsClan
{
	public int CardsGiftedAllTime
	{
		get;
		private set;
	}
	public int CardsGiftedThisWeek
	{
		get;
		private set;
	}
	public int IAPGiftedAllTime
	{
		get;
		private set;
	}
	public int IAPGiftedThisWeek
	{
		get;
		private set;
	}
	private const string KEY_CARDS_GIFTED_ALL_TIME = "cards_gifted_all_time";
	private const string KEY_CARDS_GIFTED_THIS_WEEK = "cards_gifted_this_week";
	private const string KEY_IAP_GIFTED_ALL_TIME = "iap_gifted_all_time";
	private const string KEY_IAP_GIFTED_THIS_WEEK = "iap_gifted_this_week";
	/// <summary>
	/// Returns false when any of the four keys is missing. Values are read and assigned in order,
	/// so if a later value fails DictHelper.try_get_int, the earlier counters keep their new values
	/// while the method still returns false.
	/// </summary>
	public bool apply_data(IDictionary data)
	{
		if(!DictHelper.contains_all_keys(data, KEY_CARDS_GIFTED_ALL_TIME, KEY_CARDS_GIFTED_THIS_WEEK, KEY_IAP_GIFTED_ALL_TIME, KEY_IAP_GIFTED_THIS_WEEK))
			return false;
		int value = 0;
		if(!DictHelper.try_get_int(data, KEY_CARDS_GIFTED_ALL_TIME, out value))
			return false;
		CardsGiftedAllTime = value;
		if(!DictHelper.try_get_int(data, KEY_CARDS_GIFTED_THIS_WEEK, out value))
			return false;
		CardsGiftedThisWeek = value;
		if(!DictHelper.try_get_int(data, KEY_IAP_GIFTED_ALL_TIME, out value))
			return false;
		IAPGiftedAllTime = value;
		if(!DictHelper.try_get_int(data, KEY_IAP_GIFTED_THIS_WEEK, out value))
			return false;
		IAPGiftedThisWeek = value;
		return true;
	}
}
