/// <summary>
/// A language the player can pick in the settings: its Localization language name (ID), its localized display name and
/// its place in the list.
/// </summary>
public class SettingLanguage : ISortable
{
	public SettingLanguage(string id, string display_name, int sort_weight)
	{
		ID = id;
		DisplayName = display_name;
		SortWeight = sort_weight;
	}

	public string DisplayName { get; private set; }
	public string ID { get; private set; }
	public int SortWeight { get; private set; }

	public string ObjectName
	{
		get { return ID; }
	}
}
