using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One card the player owns: how many copies and at which level, what the next upgrade needs (cards and currency) and
/// gives (XP), from the server's inventory entry:
/// { "level": 1, "amount": 2, "next_card_level_info": { "amount": 2, "currencies": [ { "type": "soft", "amount": 5 } ],
///   "currentCardLevel": 1, "card_level_rewards": { "xp": 4 } } } (no next_card_level_info at the maximum level).
/// </summary>
public class CardInventory : ISortable
{
	#region Constants
	private const string KEY_AMOUNT = "amount";
	private const string KEY_CARD_LEVEL_REWARDS = "card_level_rewards";
	private const string KEY_CURRENCIES = "currencies";
	private const string KEY_LEVEL = "level";
	private const string KEY_NEXT_CARD_LEVEL_INFO = "next_card_level_info";
	#endregion

	#region Events
	public static event Action<CardInventory, bool> on_card_upgrade_finished_event;
	public static event Action<CardInventory> on_card_upgrade_started_event;
	public static event Action<CardInventory> on_inventory_updated_event;
	#endregion

	#region Fields
	private int m_count;
	private CardDefinitionExternalBase m_definition;
	private int m_upgrade_requirement;
	#endregion

	#region Constructors
	static CardInventory()
	{
		// An upgrade starts at CardManager.upgrade; the inventory's listeners hear of it here.
		CardManager.on_card_upgrade_start_event += on_card_upgrade_start_listener;
	}
	#endregion

	#region Properties
	public string ID { get; private set; }
	public CardReferenceBase Card { get; private set; }
	public int Level { get; private set; }
	public PlayerResourceChangeData Cost { get; private set; }
	public PlayerResourceChangeData Reward { get; private set; }
	public CardReferenceBase UpgradedCard { get; private set; }
	public bool HasNewUpgrade { get; set; }
	public bool IsNew { get; set; }
	public bool IsNewAndUntouched { get; set; }

	public int Count
	{
		get { return m_count; }
		set
		{
			if (m_count == value)
			{
				return;
			}
			m_count = value;
			notify_updated();
		}
	}

	public int MaxLevel { get { return m_definition != null ? m_definition.MaxLevel : 0; } }
	public bool IsMaxLevel { get { return Level >= MaxLevel; } }
	public bool ShowInInventory { get { return m_definition != null && m_definition.ShowInInventory; } }

	/// <summary>The cards needed for the next upgrade (at the maximum level, the cap of cards kept).</summary>
	public int UpgradeRequirement { get { return m_upgrade_requirement; } }

	public bool CanUpgrade { get { return can_upgrade(Count); } }

	/// <summary>The card can be upgraded and the player has the currency for it.</summary>
	public bool CanPurchaseUpgrade
	{
		get { return CanUpgrade && Cost != null && MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(Cost); }
	}

	public string DisplayName { get { return Card != null ? Card.DisplayName : ID; } }
	public string ObjectName { get { return ID; } }
	public int SortWeight { get { return Card != null ? Card.ManaCost * 10 + (int)Card.Rarity : 0; } }
	#endregion

	#region Methods
	/// <summary>Makes this the inventory entry of card id; false if the card list has no such card or the data is bad.</summary>
	public bool setup(string id, IDictionary data, CardManager card_manager, CardInventorySource source)
	{
		if (string.IsNullOrEmpty(id) || card_manager == null)
		{
			return false;
		}

		ID = id;
		m_definition = card_manager.get_definition_external(id);
		if (m_definition == null)
		{
			return false;
		}
		return apply_data(data, card_manager, source);
	}

	/// <summary>Applies the server's inventory entry for this card (count, level and the next upgrade).</summary>
	public bool apply_data(IDictionary data, CardManager card_manager, CardInventorySource source)
	{
		if (data == null || card_manager == null)
		{
			return false;
		}

		if (m_definition == null)
		{
			m_definition = card_manager.get_definition_external(ID);
			if (m_definition == null)
			{
				return false;
			}
		}

		int level_before = Level;
		try
		{
			if (data.Contains(KEY_LEVEL))
			{
				Level = Math.Max(1, Convert.ToInt32(data[KEY_LEVEL]));
			}
			else if (Level < 1)
			{
				Level = 1;
			}

			if (data.Contains(KEY_AMOUNT))
			{
				m_count = Convert.ToInt32(data[KEY_AMOUNT]);
			}
		}
		catch (Exception)
		{
			return false;
		}

		apply_next_level_info(data[KEY_NEXT_CARD_LEVEL_INFO] as IDictionary, level_before);

		Card = card_manager.get_card_reference(ID, Level);
		UpgradedCard = card_manager.get_card_reference(ID, Math.Min(Level + 1, Math.Max(MaxLevel, 1)));

		notify_updated();
		return Card != null;
	}

	/// <summary>
	/// Ends an upgrade that CardManager sent: card_info is the card's new inventory entry, or null if the upgrade failed.
	/// </summary>
	public void card_upgrade(IDictionary card_info, CardManager card_manager)
	{
		bool success = card_info != null && apply_data(card_info, card_manager, CardInventorySource.Upgrade);
		if (success)
		{
			HasNewUpgrade = false;
		}

		if (on_card_upgrade_finished_event != null)
		{
			on_card_upgrade_finished_event(this, success);
		}
	}

	/// <summary>Whether count copies are enough for the next upgrade.</summary>
	public bool can_upgrade(int count)
	{
		return !IsMaxLevel && m_upgrade_requirement > 0 && count >= m_upgrade_requirement;
	}

	/// <summary>Whether the player holds every card this card can still use: all its upgrades to the maximum level and the cap.</summary>
	public bool has_max_allowed_cards()
	{
		return m_definition != null && Count >= m_definition.calculate_max_allowed_cards_for_level(Level);
	}

	private void apply_next_level_info(IDictionary next_level_info, int level_before)
	{
		if (next_level_info == null)
		{
			// No next level's terms: at the maximum level the requirement is the cap of cards kept; otherwise, for a new
			// level, the card list's requirement (the terms come with the next full entry); else the known terms stay.
			if (IsMaxLevel || Level != level_before || m_upgrade_requirement <= 0)
			{
				m_upgrade_requirement = m_definition.get_upgrade_card_requirement_from_level(Level, 0);
				Cost = null;
				Reward = new PlayerResourceChangeData(PlayerResourceType.XP, 0);
			}
			return;
		}

		int requirement;
		if (!DictHelper.try_get_int(next_level_info, KEY_AMOUNT, out requirement, false))
		{
			requirement = m_definition.get_upgrade_card_requirement_from_level(Level, 0);
		}
		m_upgrade_requirement = requirement;

		Cost = null;
		IList currencies = next_level_info[KEY_CURRENCIES] as IList;
		if (currencies != null && currencies.Count > 0)
		{
			Cost = new PlayerResourceChangeData(currencies[0] as IDictionary);
		}

		Reward = new PlayerResourceChangeData(PlayerResourceType.XP, 0);
		IDictionary rewards = next_level_info[KEY_CARD_LEVEL_REWARDS] as IDictionary;
		if (rewards != null)
		{
			foreach (DictionaryEntry pair in rewards)
			{
				PlayerResourceType resource_type = get_resource_type(pair.Key as string);
				if (resource_type == PlayerResourceType.Invalid)
				{
					continue;
				}
				Reward = new PlayerResourceChangeData(resource_type, Convert.ToInt32(pair.Value));
				break;
			}
		}
	}

	private void notify_updated()
	{
		if (on_inventory_updated_event != null)
		{
			on_inventory_updated_event(this);
		}
	}

	private static PlayerResourceType get_resource_type(string server_id)
	{
		PlayerResourceManager player_resource_manager = MonoBehaviourSingleton<PlayerResourceManager>.Instance;
		PlayerResourceType resource_type = player_resource_manager.get_player_resource_type_from_server_id(server_id);
		if (resource_type == PlayerResourceType.Invalid)
		{
			resource_type = player_resource_manager.get_player_resource_type(server_id);
		}
		return resource_type;
	}

	private static void on_card_upgrade_start_listener(CardInventory inventory)
	{
		if (on_card_upgrade_started_event != null)
		{
			on_card_upgrade_started_event(inventory);
		}
	}
	#endregion
}
