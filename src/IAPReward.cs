/*
 * Turns a purchase reward dictionary into resource changes, card inventory data and an optional
 * chest reward, and applies them later when consume is called. The dictionary constructor either
 * treats the whole dictionary as one currency change, or collects entries keyed "<content
 * type>-<index>", orders them and hands each to a process_ method. Those methods append to
 * ResourceChangeData or merge card inventory into a field. consume passes the non-card changes,
 * the merged card inventory and any "currencies" block to the managers, then raises the consume
 * event. Chest card inventory is applied to the card manager during construction, not in consume.
 */
using System;
using System.Collections.Generic;

public class IAPReward
{
	/// <summary>
	/// One parsed "&lt;type&gt;-&lt;index&gt;" entry: its payload (null if the value is not a
	/// dictionary), the numeric suffix used for ordering, and the type looked up from the prefix.
	/// </summary>
	private class ContentData
	{
		public Dictionary<string, object> Data
		{
			get;
			set;
		}

		public int Index
		{
			get;
			set;
		}

		public PackContentType Type
		{
			get;
			set;
		}
	}

	private const string KEY_AMOUNT = "amount";

	private const string KEY_CURRENCIES = "currencies";

	private const string KEY_CURRENCY_TYPE = "currencyType";

	private const string KEY_CARD_INVENTORY = "cardInventory";

	private const string KEY_ITEMS = "items";

	private const string KEY_SOFT = "soft";

	private const string KEY_TYPE = "type";

	private Dictionary<string, object> m_card_inventory_data;

	private Dictionary<string, object> m_chest_inventory_data;

	private Dictionary<string, object> m_currencies;

	/// <summary>
	/// Raised with this reward at the end of consume, after every change has been handed to the
	/// managers.
	/// </summary>
	public static event Action<IAPReward> on_iap_reward_consume_event;

	public IAPReward(Dictionary<string, object> data)
	{
		ResourceChangeData = new List<PlayerResourceChangeData>();
		// A top-level "currencyType" key makes the whole dictionary a single currency change, so
		// no content entries or "currencies" block are read.
		if (data.ContainsKey("currencyType"))
		{
			ResourceChangeData.Add(new PlayerResourceChangeData(data, "currencyType"));
			return;
		}
		// Stays null when absent; when present it is applied as a block in consume through
		// apply_data, with source Pack.
		DictHelper.try_get_object(data, "currencies", out m_currencies, false);
		List<ContentData> contents = new List<ContentData>(data.Count);
		foreach (KeyValuePair<string, object> entry in data)
		{
			// Keys that do not split into exactly two parts, or whose prefix is not a known
			// content type, are skipped; e.g. "x-2" gives prefix "x" and index 2. A non-numeric
			// suffix makes Convert.ToInt32 throw.
			string[] key_parts = entry.Key.Split('-');
			if (key_parts.Length != 2)
			{
				continue;
			}
			if (!ProductIAPPack.CONTENT_TYPES.TryGetValue(key_parts[0], out PackContentType content_type))
			{
				continue;
			}
			ContentData content = new ContentData
			{
				Data = (entry.Value as Dictionary<string, object>),
				Type = content_type,
				Index = Convert.ToInt32(key_parts[1])
			};
			contents.Add(content);
		}
		// Sorting by suffix makes processing follow the indices rather than dictionary enumeration
		// order.
		contents.Sort((ContentData x, ContentData y) => x.Index.CompareTo(y.Index));
		// With exactly three entries, a premium currency entry is moved to the middle: [Premium,
		// Card, Chest] becomes [Card, Premium, Chest], and [Card, Chest, Premium] becomes [Card,
		// Premium, Chest]. Other counts keep index order.
		if (contents.Count == 3 && contents[1].Type != PackContentType.CurrencyPremium)
		{
			if (contents[0].Type == PackContentType.CurrencyPremium)
			{
				ListHelper.swap_elements(contents, 0, 1);
			}
			else if (contents[2].Type == PackContentType.CurrencyPremium)
			{
				ListHelper.swap_elements(contents, 1, 2);
			}
		}
		// Processing order decides the order of ResourceChangeData, since the currency handlers
		// append.
		for (int i = 0; i < contents.Count; i++)
		{
			process_reward_content(contents[i], data);
		}
	}

	public IAPReward(PlayerResourceChangeData currency_change_data)
	{
		ResourceChangeData = new List<PlayerResourceChangeData>();
		ResourceChangeData.Add(currency_change_data);
	}

	public IAPReward()
	{
		ResourceChangeData = new List<PlayerResourceChangeData>();
	}

	/// <summary>
	/// Set only by process_chest when the inventory, "items" and "type" lookups all succeed;
	/// otherwise null.
	/// </summary>
	public ChestRewardData ChestReward
	{
		get;
		private set;
	}

	public List<PlayerResourceChangeData> ResourceChangeData
	{
		get;
		private set;
	}

	/// <summary>
	/// Card entries are skipped here because cards arrive through m_card_inventory_data; the Card
	/// change only carries the count from count_cards.
	/// </summary>
	public void consume()
	{
		PlayerResourceSource source = PlayerResourceSource.IAP;
		for (int i = 0; i < ResourceChangeData.Count; i++)
		{
			PlayerResourceChangeData change_data = ResourceChangeData[i];
			if (change_data.PlayerResourceType != PlayerResourceType.Card)
			{
				MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(change_data, source);
			}
		}
		if (m_card_inventory_data != null)
		{
			Main.CardManager.apply_inventory_data(m_card_inventory_data, CardInventorySource.IAP, null);
		}
		if (m_currencies != null)
		{
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(m_currencies, PlayerResourceSource.Pack, false);
		}
		if (IAPReward.on_iap_reward_consume_event != null)
		{
			IAPReward.on_iap_reward_consume_event(this);
		}
	}

	/// <summary>
	/// Sums max(0, amount − owned) over the merged card entries, with owned 0 for cards not in the
	/// inventory. E.g. amount 5 with 3 owned adds 2; amount 2 with 4 owned adds 0. Only called
	/// after a merge, so the field is non-null.
	/// </summary>
	private int count_cards()
	{
		int total = 0;
		foreach (KeyValuePair<string, object> entry in m_card_inventory_data)
		{
			int owned = 0;
			if (Main.CardManager.Inventory.TryGetValue(entry.Key, out CardInventory inventory))
			{
				owned = inventory.Count;
			}
			Dictionary<string, object> card_data = entry.Value as Dictionary<string, object>;
			int amount = Convert.ToInt32(card_data["amount"]);
			total += Math.Max(0, amount - owned);
		}
		return total;
	}

	/// <summary>
	/// The first dictionary is stored by reference. For later ones, a card key not yet present is
	/// added, and an existing key is replaced only when the incoming "amount" is larger: existing 3
	/// and incoming 5 gives 5; existing 5 and incoming 3 keeps 5; ties keep the existing entry.
	/// </summary>
	private void merge_card_inventory_data(Dictionary<string, object> data)
	{
		if (m_card_inventory_data == null)
		{
			m_card_inventory_data = data;
			return;
		}
		foreach (KeyValuePair<string, object> entry in data)
		{
			if (!DictHelper.try_get_object(m_card_inventory_data, entry.Key, out Dictionary<string, object> existing, false))
			{
				m_card_inventory_data[entry.Key] = entry.Value;
				continue;
			}
			Dictionary<string, object> incoming = entry.Value as Dictionary<string, object>;
			int existing_amount = Convert.ToInt32(existing["amount"]);
			int incoming_amount = Convert.ToInt32(incoming["amount"]);
			if (existing_amount < incoming_amount)
			{
				m_card_inventory_data[entry.Key] = entry.Value;
			}
		}
	}

	/// <summary>
	/// Content types other than these four are ignored.
	/// </summary>
	private void process_reward_content(ContentData content, Dictionary<string, object> reward_data)
	{
		switch (content.Type)
		{
		case PackContentType.Card:
			process_cards(content);
			break;
		case PackContentType.Chest:
			process_chest(content, reward_data);
			break;
		case PackContentType.CurrencyPremium:
			process_currency_premium(content);
			break;
		case PackContentType.CurrencySoft:
			process_currency_soft(content);
			break;
		}
	}

	/// <summary>
	/// The Card change is recomputed from the whole merged set and replaces any earlier Card entry,
	/// so the list holds at most one.
	/// </summary>
	private void process_cards(ContentData content)
	{
		Dictionary<string, object> card_inventory = null;
		if (DictHelper.try_get_object(content.Data, "cardInventory", out card_inventory, true))
		{
			merge_card_inventory_data(card_inventory);
			int card_count = count_cards();
			PlayerResourceChangeData change_data = new PlayerResourceChangeData(PlayerResourceType.Card, card_count);
			int index = ResourceChangeData.FindIndex((PlayerResourceChangeData x) => x.PlayerResourceType == PlayerResourceType.Card);
			if (index >= 0)
			{
				ResourceChangeData[index] = change_data;
			}
			else
			{
				ResourceChangeData.Add(change_data);
			}
		}
	}

	/// <summary>
	/// "cardInventory" is read from the top-level reward dictionary, not from the content. It is
	/// applied to the card manager right away, unlike card contents, which wait for consume.
	/// </summary>
	private void process_chest(ContentData content, Dictionary<string, object> reward_data)
	{
		if (DictHelper.try_get_object(reward_data, "cardInventory", out m_chest_inventory_data, true))
		{
			Dictionary<string, object> items = null;
			if (DictHelper.try_get_object(content.Data, "items", out items, true))
			{
				ChestType chest_type;
				if (DictHelper.try_get_enum(content.Data, "type", ChestBase.CHEST_TYPES, out chest_type, true))
				{
					Main.CardManager.apply_inventory_data(m_chest_inventory_data, CardInventorySource.IAP, null);
					ChestReward = new ChestRewardData(chest_type, items);
				}
			}
		}
	}

	private void process_currency_premium(ContentData content)
	{
		// The content payload itself carries the "currencyType" key the change is built from.
		ResourceChangeData.Add(new PlayerResourceChangeData(content.Data, "currencyType"));
	}

	/// <summary>
	/// Reads items → currencies → soft; if any level is missing, nothing is added.
	/// </summary>
	private void process_currency_soft(ContentData content)
	{
		Dictionary<string, object> items = null;
		if (DictHelper.try_get_object(content.Data, "items", out items, true))
		{
			Dictionary<string, object> currencies = null;
			if (DictHelper.try_get_object(items, "currencies", out currencies, true) && DictHelper.try_get_int(currencies, "soft", out int soft_amount, false))
			{
				ResourceChangeData.Add(new PlayerResourceChangeData(PlayerResourceType.CurrencySoft, soft_amount));
			}
		}
	}
}
