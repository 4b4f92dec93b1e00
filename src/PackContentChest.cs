/*
 * Pack content for a chest, resolved from an arena ID and a chest type; it never yields a resource
 * change.
 */
using System.Collections.Generic;

public class PackContentChest : PackContentBase
{
	private const string KEY_ARENA = "arena";

	private const string KEY_CHEST_TYPE = "chest_type";

	public int ArenaID
	{
		get;
		private set;
	}

	public ChestDefinition Chest
	{
		get;
		private set;
	}

	public override PackContentType ContentType => PackContentType.Chest;

	public override bool get_change_data(out PlayerResourceChangeData change_data)
	{
		change_data = null;
		return false;
	}

	public override void setup(PackContentType content_type, Dictionary<string, object> data)
	{
		// Without "arena", the local profile's current arena is used.
		if (!DictHelper.try_get_int(data, "arena", out int arena_id, true))
		{
			arena_id = Main.PlayerProfileManager.LocalProfile.ArenaID;
		}
		ArenaID = arena_id;
		// Chest stays null when "chest_type" is missing or not a known chest type.
		if (DictHelper.try_get_enum(data, "chest_type", ChestBase.CHEST_TYPES, out ChestType chest_type, true))
		{
			Chest = MonoBehaviourSingleton<ChestManager>.Instance.get_chest_definition(arena_id, chest_type);
		}
	}
}
