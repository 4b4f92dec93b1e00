/// <summary>
/// Describes a clan region by ID and sort weight, and ObjectName returns the ID for sorting. Its
/// localization key is either the one passed in or the ID with "DISPLAY_NAME_REGION_" put in front,
/// so ID "NAM" gives "DISPLAY_NAME_REGION_NAM". DisplayName stays unset until localize_strings
/// looks that key up.
/// </summary>
public class ClanRegion : ISortable
{
	public string DisplayName { get; set; }
	public string ID { get; private set; }
	public string LocalizationKey { get; set; }
	public int SortWeight { get; private set; }

	public string ObjectName
	{
		get { return ID; }
	}

	public ClanRegion(string id, int sort_weight, string localization_key)
	{
		setup(id, sort_weight, localization_key);
	}
	public ClanRegion(string id, int sort_weight)
	{
		setup(id, sort_weight);
	}

	public void localize_strings()
	{
		DisplayName = Localization.Get(LocalizationKey);
	}

	private void setup(string id, int sort_weight, string localization_key = null)
	{
		ID = id;
		LocalizationKey = localization_key ?? LOCALIZATION_KEY_REGION_SUFFIX + ID;
		SortWeight = sort_weight;
	}

	private const string LOCALIZATION_KEY_REGION_SUFFIX = "DISPLAY_NAME_REGION_";
}
