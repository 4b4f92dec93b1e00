/*
 * Chest reward offer. populate reads the chest type string and arena from game_data.rewards, maps
 * the string through ChestBase.CHEST_TYPES, looks up the chest definition and keeps the rewards
 * contents. When a response holds both currencies and card_inventory, apply_data applies both,
 * then builds ChestReward from the chest type and the stored contents.
 */
using System.Collections;
using System.Collections.Generic;

/*! \sa ExternalOfferBase */
public class ExternalOfferChest : ExternalOfferBase
{
	private const string KEY_ARENA = "arena";
	private const string KEY_CONTENTS = "contents";
	private const string KEY_GAME_DATA = "game_data";
	private const string KEY_REWARDS = "rewards";
	private const string KEY_TYPE = "type";

    private static ChestManager s_chest_manager = null;

    public static ChestManager UnitTestChestManager { get; set; }

    public ChestRewardData ChestReward { get; private set; }
	public ChestManager ChestManager
	{
		get
		{
			if (Main.IsRunningUnitTests)
				return UnitTestChestManager;
			
            if (s_chest_manager == null)
                s_chest_manager = MonoBehaviourSingleton<ChestManager>.Instance;

			return s_chest_manager;
		}
	}
	public ChestDefinition Chest { get; private set; }
	/// <summary>
	/// Saved by populate from rewards.contents for use in apply_data.
	/// </summary>
	private IDictionary m_chest_data     = null;

	public override void apply_data(Dictionary<string, object> data)
	{
		if (data.ContainsKey("currencies") && data.ContainsKey("card_inventory"))
		{
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(data, PlayerResourceSource.Chest, false);

			IDictionary cards_data = data["card_inventory"] as IDictionary;
			Main.CardManager.apply_inventory_data(cards_data, CardInventorySource.ExternalOffer, Chest);

            // The as-cast gives null when the contents were stored as another IDictionary type.
            if (Chest != null)
                ChestReward = new ChestRewardData(Chest.ChestType, m_chest_data as Dictionary<string, object>);
		}
	}

	public override void populate(string id, IDictionary data)
	{
		base.populate(id, data);

		if (!DictHelper.contains_all_keys(data, KEY_GAME_DATA))
			return;

		IDictionary game_data = data[KEY_GAME_DATA] as IDictionary;
		if (!DictHelper.contains_all_keys(game_data, KEY_REWARDS))
			return;

		IDictionary rewards_data = game_data[KEY_REWARDS] as IDictionary;
		if (!DictHelper.contains_all_keys(rewards_data, KEY_TYPE, KEY_ARENA))
			return;

		// Arena and type together select the chest definition.
		int arena = System.Convert.ToInt32(rewards_data[KEY_ARENA]);

		string type_string = rewards_data[KEY_TYPE] as string;
        ChestType type = ChestBase.CHEST_TYPES[type_string];

		Chest = ChestManager.get_chest_definition(arena, type);

		m_chest_data = rewards_data[KEY_CONTENTS] as IDictionary;
	}
}
