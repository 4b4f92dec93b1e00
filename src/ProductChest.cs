/*
 * Shop offer for a chest whose definition is resolved from the player's current arena and a stored
 * chest type. refresh re-resolves the definition and takes its display name, so later refreshes
 * follow arena changes. finalize_purchase needs both card inventory and items in the reply,
 * applies the cards with the chest as context, and raises the open event with a ChestRewardData.
 */
using System;
using System.Collections.Generic;

public class ProductChest : ProductStandard
{
	private const string KEY_CARD_INVENTORY = "cardInventory";

	private const string KEY_ITEMS = "items";

	private const string KEY_TYPE = "type";

	private ChestType m_chest_type;

	public static event Action<ProductChest, ChestRewardData> on_product_chest_open_event;

	public ChestDefinition Chest
	{
		get;
		private set;
	}

	public override string Category => "Chest";

	public override bool IsAvailable => Chest != null;

	/// <summary>
	/// Uses the chest's own resource ID rather than the widget passed to setup; throws if Chest is
	/// null.
	/// </summary>
	public override ResourceID WidgetID => MonoBehaviourSingleton<ChestManager>.Instance.get_chest_resource_id(Chest.ChestType);

	/// <summary>
	/// Both keys are checked before anything is applied, so a partial reply changes nothing and
	/// returns false.
	/// </summary>
	protected override bool finalize_purchase(Dictionary<string, object> data)
	{
		Dictionary<string, object> card_inventory = null;
		if (!DictHelper.try_get_object(data, "cardInventory", out card_inventory, true))
		{
			return false;
		}
		Dictionary<string, object> items = null;
		if (!DictHelper.try_get_object(data, "items", out items, true))
		{
			return false;
		}
		Main.CardManager.apply_inventory_data(card_inventory, CardInventorySource.ProductChest, Chest);
		ChestRewardData reward = new ChestRewardData(Chest.ChestType, items);
		if (ProductChest.on_product_chest_open_event != null)
		{
			ProductChest.on_product_chest_open_event(this, reward);
		}
		return true;
	}

	public override void refresh()
	{
		base.refresh();
		// Arena −1 is passed when there is no local profile.
		int arenaID = -1;
		if (Main.PlayerProfileManager.LocalProfile != null)
		{
			arenaID = Main.PlayerProfileManager.LocalProfile.ArenaID;
		}
		Chest = MonoBehaviourSingleton<ChestManager>.Instance.get_chest_definition(arenaID, m_chest_type);
		if (Chest != null)
		{
			m_display_name_localized = Chest.DisplayName;
		}
	}

	/// <summary>
	/// base.setup already ran refresh before the chest type was read here; the refresh below is the
	/// one that uses the type from this data.
	/// </summary>
	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		base.setup(index, product_data, widget_id);
		Chest = null;
		if (product_data != null)
		{
			DictHelper.try_get_enum(product_data, "type", ChestBase.CHEST_TYPES, out m_chest_type, true);
			refresh();
		}
	}
}
