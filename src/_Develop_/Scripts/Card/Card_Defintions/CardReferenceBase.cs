using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A card at one level: its definition from the card list (CardDefinitionExternalBase, which holds every level's values)
/// read at that level. CardManager.get_card_reference makes one; decks, hands, inventories and widgets hold them.
/// Two references to the same card at the same level are equal (==, Equals), whichever made them.
/// In a battle, the cards of a hand also carry the board positions they can be played on (apply_battle_data).
/// </summary>
public class CardReferenceBase : IDamageSource
{
	#region Constants
	private const string CARD_KEY_FORMAT = "{0}_L{1}";

	// The unit that a card stands for on the board, in the server's unit shape (see UnitBase.apply_data).
	private const string KEY_ATTACK_COUNT = "attack_count";
	private const string KEY_ATTACK_DAMAGE = "attack_damage";
	private const string KEY_ATTACK_RANGE = "attack_range";
	private const string KEY_BASE_ID = "base_id";
	private const string KEY_CARD_LEVEL = "card_level";
	private const string KEY_HP = "hp";
	private const string KEY_ID = "id";
	private const string KEY_IS_ATTACK_ENABLED = "is_attack_enabled";
	private const string KEY_IS_MOVE_ENABLED = "is_move_enabled";
	private const string KEY_MAX_HP = "max_hp";
	private const string KEY_MOVE_COUNT = "move_count";
	private const string KEY_MOVE_COUNT_ORIG = "orig_move_count";
	private const string KEY_MOVE_RANGE = "move_range";
	private const string KEY_OWNER_ID = "owner_id";
	private const string KEY_POSITION = "position";
	private const string KEY_UNIT_RESOURCE_NAME = "unit_resource_name";
	private const string KEY_UNIT_TYPE = "unit_type";
	private const string KEY_VALUES = "values";
	private const string KEY_VALUES_ALL = "all";

	// A card of a battle hand: whether it can destroy the enemy tower now, and where it can be played.
	private const string KEY_CAN_KILL_TOWER = "can_kill_tower";
	private const string KEY_VALID_DEPLOY_POSITIONS = "valid_deploy_positions";
	private const string KEY_VALID_TARGET_POSITIONS = "valid_target_positions";
	#endregion

	#region Fields
	private CardDefinitionExternalBase m_card_definition;
	private UnitBase m_unit_game_manager;
	private readonly List<IntVector2> m_valid_card_play_locations = new List<IntVector2>();
	#endregion

	#region Constructors
	public CardReferenceBase(CardDefinitionExternalBase card_definition, int level)
	{
		m_card_definition = card_definition;
		Level = (card_definition != null && card_definition.MaxLevel > 0) ? Mathf.Clamp(level, 1, card_definition.MaxLevel) : Mathf.Max(1, level);
	}
	#endregion

	#region Properties
	public CardDefinitionExternalBase CardDefinition
	{
		get { return m_card_definition; }
		set
		{
			m_card_definition = value;
			m_unit_game_manager = null;
		}
	}

	public int Level { get; set; }

	public CardAssetInfo AssetInfo { get { return m_card_definition != null ? m_card_definition.AssetInfo : null; } }
	public string BaseID { get { return m_card_definition != null ? m_card_definition.BaseID : null; } }
	public CardType CardType { get { return m_card_definition != null ? m_card_definition.CardType : CardType.Invalid; } }
	public string DescriptionPrimary { get { return m_card_definition != null ? m_card_definition.get_description_primary(Level) : null; } }
	public string DescriptionSecondary { get { return m_card_definition != null ? m_card_definition.get_description_secondary(Level) : null; } }
	public string DisplayName { get { return m_card_definition != null ? m_card_definition.DisplayName : null; } }
	public string DisplayNameWithLevel { get { return m_card_definition != null ? m_card_definition.get_display_name_with_level(Level) : null; } }
	public string FlavorText { get { return m_card_definition != null ? m_card_definition.FlavorText : null; } }
	public bool IsMaxLevel { get { return Level >= MaxLevel; } }
	public int ManaCost { get { return m_card_definition != null ? m_card_definition.ManaCost : 0; } }
	public int MaxLevel { get { return m_card_definition != null ? m_card_definition.MaxLevel : 0; } }
	public CardRarity Rarity { get { return m_card_definition != null ? m_card_definition.Rarity : CardRarity.Invalid; } }
	public bool ShowInInventory { get { return m_card_definition != null && m_card_definition.ShowInInventory; } }

	/// <summary>The card's English name (debug tools sort and show cards by it); its display name where none was set.</summary>
	public string EnglishName
	{
		get
		{
			if (m_card_definition == null)
			{
				return null;
			}
			return string.IsNullOrEmpty(m_card_definition.EnglishName) ? m_card_definition.DisplayName : m_card_definition.EnglishName;
		}
	}

	/// <summary>The card and level as one key, as the battle server names a card ("U1002_L1").</summary>
	public string CardKey { get { return string.Format(CARD_KEY_FORMAT, BaseID, Level); } }

	/// <summary>How many copies of this card the local player's active deck holds.</summary>
	public int InitialCopies
	{
		get
		{
			DeckManager deck_manager = Main.DeckManager;
			if (deck_manager == null || deck_manager.ActiveDeck == null)
			{
				return 0;
			}

			int copies = 0;
			List<CardReferenceBase> cards = deck_manager.ActiveDeck.Cards;
			for (int i = 0; i < cards.Count; ++i)
			{
				if (cards[i] != null && cards[i].BaseID == BaseID)
				{
					++copies;
				}
			}
			return copies;
		}
	}

	/// <summary>Whether, played now, the card would destroy the enemy tower (a battle hand's card; see apply_battle_data).</summary>
	public bool CanKillTower { get; private set; }

	/// <summary>The board positions this card can be played on (a battle hand's card; see apply_battle_data).</summary>
	public List<IntVector2> ValidCardPlayLocations { get { return m_valid_card_play_locations; } }
	public bool HasValidCardPlayLocations { get { return m_valid_card_play_locations.Count > 0; } }

	/// <summary>
	/// The unit this card stands for on the board (its type and its stats at this level), at its first valid play location;
	/// a spell stands for no kind of unit (UnitType.Invalid).
	/// </summary>
	public UnitBase UnitGameManager
	{
		get
		{
			if (m_unit_game_manager == null && m_card_definition != null)
			{
				m_unit_game_manager = create_unit();
			}
			return m_unit_game_manager;
		}
	}

	/// <summary>The kind of unit this card puts on the board.</summary>
	protected virtual UnitType BoardUnitType { get { return UnitType.Invalid; } }
	#endregion

	#region Methods
	/// <summary>
	/// Applies a battle hand's card data: the positions where it can be deployed ("valid_deploy_positions", units and
	/// spawning towers) or aimed ("valid_target_positions", spells and towers), as board indices, and whether it would
	/// destroy the enemy tower ("can_kill_tower").
	/// </summary>
	public bool apply_battle_data(IDictionary data)
	{
		if (data == null)
		{
			return false;
		}

		bool can_kill_tower;
		CanKillTower = DictHelper.try_get_bool(data, KEY_CAN_KILL_TOWER, out can_kill_tower, false) && can_kill_tower;

		m_valid_card_play_locations.Clear();
		if (data.Contains(KEY_VALID_DEPLOY_POSITIONS))
		{
			GameHelperTacticz.update_position_list(m_valid_card_play_locations, data[KEY_VALID_DEPLOY_POSITIONS] as IList, false);
		}
		if (data.Contains(KEY_VALID_TARGET_POSITIONS))
		{
			GameHelperTacticz.update_position_list(m_valid_card_play_locations, data[KEY_VALID_TARGET_POSITIONS] as IList, false);
		}
		m_unit_game_manager = null;
		return true;
	}

	/// <summary>Whether count cards are enough to upgrade this card past its level.</summary>
	public bool can_upgrade(int count, int requirement)
	{
		return !IsMaxLevel && requirement > 0 && count >= requirement;
	}

	/// <summary>The cards needed to upgrade from this level (at the maximum level, the cap of cards kept).</summary>
	public int get_upgrade_requirement()
	{
		return m_card_definition != null ? m_card_definition.get_upgrade_card_requirement_from_level(Level, 0) : 0;
	}

	/// <summary>Whether the card can be played on that board position.</summary>
	public bool is_valid_target(IntVector2 board_position)
	{
		return board_position != null && m_valid_card_play_locations.Contains(board_position);
	}

	/// <summary>Adds this card's unit stats at its level to a unit's data (in the server's unit shape).</summary>
	protected virtual void fill_unit_data(Dictionary<string, object> data)
	{
		data[KEY_HP] = 0;
		data[KEY_MAX_HP] = 0;
		data[KEY_MOVE_RANGE] = 0;
		data[KEY_MOVE_COUNT] = 0;
		data[KEY_MOVE_COUNT_ORIG] = 0;
		data[KEY_ATTACK_COUNT] = 0;
		data[KEY_ATTACK_RANGE] = 0;
		data[KEY_IS_MOVE_ENABLED] = false;
		data[KEY_IS_ATTACK_ENABLED] = false;
	}

	protected static void set_unit_stats(Dictionary<string, object> data, int hp, int move_range, int attack_range, int attack_damage)
	{
		data[KEY_HP] = hp;
		data[KEY_MAX_HP] = hp;
		data[KEY_MOVE_RANGE] = move_range;
		data[KEY_MOVE_COUNT] = move_range > 0 ? 1 : 0;
		data[KEY_MOVE_COUNT_ORIG] = move_range > 0 ? 1 : 0;
		data[KEY_ATTACK_COUNT] = attack_range != 0 ? 1 : 0;
		data[KEY_ATTACK_RANGE] = attack_range;
		data[KEY_IS_MOVE_ENABLED] = move_range > 0;
		data[KEY_IS_ATTACK_ENABLED] = attack_range != 0;
		data[KEY_ATTACK_DAMAGE] = new Dictionary<string, object>()
		{
			{ KEY_VALUES, new Dictionary<string, object>() { { KEY_VALUES_ALL, attack_damage } } }
		};
	}

	private UnitBase create_unit()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_ID] = -1;
		data[KEY_BASE_ID] = BaseID;
		data[KEY_CARD_LEVEL] = Level;
		data[KEY_OWNER_ID] = string.Empty;
		data[KEY_POSITION] = HasValidCardPlayLocations ? m_valid_card_play_locations[0].Index : 0;
		data[KEY_UNIT_TYPE] = (int)BoardUnitType;
		CardDefinitionUnit unit_definition = m_card_definition as CardDefinitionUnit;
		if (unit_definition != null)
		{
			data[KEY_UNIT_RESOURCE_NAME] = unit_definition.UnitResourceName;
		}
		fill_unit_data(data);

		UnitBase unit = new UnitBase();
		return unit.apply_data(data, null) ? unit : null;
	}
	#endregion

	#region Equality
	public override bool Equals(object obj)
	{
		CardReferenceBase other = obj as CardReferenceBase;
		if (ReferenceEquals(other, null))
		{
			return false;
		}
		return ReferenceEquals(this, other) || (BaseID == other.BaseID && Level == other.Level);
	}

	public override int GetHashCode()
	{
		return (BaseID != null ? BaseID.GetHashCode() : 0) ^ (Level * 397);
	}

	public static bool operator ==(CardReferenceBase left, CardReferenceBase right)
	{
		if (ReferenceEquals(left, right))
		{
			return true;
		}
		if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
		{
			return false;
		}
		return left.Equals(right);
	}

	public static bool operator !=(CardReferenceBase left, CardReferenceBase right)
	{
		return !(left == right);
	}

	public override string ToString()
	{
		return CardKey;
	}
	#endregion
}
