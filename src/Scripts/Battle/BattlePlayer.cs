using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One side of a battle: the player's identity (battle ID, name, clan, trophies), the side of the board they play from,
/// their mana (current, bonus, and the maximum of each round), the mana coin, the cards in hand and the tower card.
/// Battle makes one per player of the battle's "players" payload and applies each later payload to it; the mana coin is
/// spent through the BattleEventManaCoin that the server's reply carries.
/// </summary>
public class BattlePlayer
{
	#region Constants
	/// <summary>The most mana a round gives.</summary>
	public const int MANA_MAX = 10;
	/// <summary>The mana of the first round, by game mode: a quick play battle starts further on the mana curve.</summary>
	public const int MANA_FIRST_ROUND_CLASSIC = 1;
	public const int MANA_FIRST_ROUND_QUICK_PLAY = 3;

	public const string KEY_ACTIVE_CARDS = "active_cards";
	public const string KEY_BASE_ID = "base_id";
	public const string KEY_BOARD_SIDE = "board_side";
	public const string KEY_BONUS_MANA_APPLIED = "bonus_mana_applied";
	public const string KEY_CARD_LEVEL = "card_level";
	public const string KEY_CLAN_ICON = "clan_icon";
	public const string KEY_CLAN_NAME = "clan_name";
	public const string KEY_HAS_MANA_COIN = "has_mana_coin";
	public const string KEY_ID = "id";
	public const string KEY_MANA = "mana";
	public const string KEY_NAME = "name";
	public const string KEY_TOWER_ABILITY = "tower_ability";
	public const string KEY_TOWER_ATTACK_COUNT = "tower_attack_count";
	public const string KEY_TROPHIES = "trophies";

	public static readonly Dictionary<string, BoardSide> BOARD_SIDES = new Dictionary<string, BoardSide>()
	{
		{ "left", BoardSide.Left },
		{ "right", BoardSide.Right },
	};
	#endregion

	#region Events
	/// <summary>A player's current mana changed, by the given amount.</summary>
	public static event Action<BattlePlayer, int> on_battle_player_mana_changed_event;
	/// <summary>A player spent their mana coin (the event playing it out).</summary>
	public static event Action<BattlePlayer, BattleEventManaCoin> on_battle_player_mana_coin_used_event;
	#endregion

	#region Fields
	private Battle m_battle;
	private GameMode m_game_mode;
	private List<CardReferenceBase> m_hand = new List<CardReferenceBase>(8);
	#endregion

	#region Constructors
	public BattlePlayer(Battle battle, BattlePlayerType battle_player_type, bool is_first, GameMode game_mode)
	{
		m_battle = battle;
		m_game_mode = game_mode;
		BattlePlayerType = battle_player_type;

		// The player who goes second holds the mana coin until the server says otherwise.
		HasManaCoin = !is_first;
		BoardSide = BoardSide.Invalid;
		ClanName = string.Empty;
		ClanEmblem = default_clan_emblem();

		BattleEventManaCoin.on_battle_event_mana_coin_begin_event += on_battle_event_mana_coin_begin_listener;
	}
	#endregion

	#region Properties
	public BattlePlayerType BattlePlayerType { get; private set; }
	public BoardSide BoardSide { get; private set; }
	public ClanEmblem ClanEmblem { get; private set; }
	public string ClanName { get; private set; }
	public bool HasManaCoin { get; private set; }
	public string ID { get; private set; }
	public int ManaBonus { get; private set; }
	public int ManaCurrent { get; private set; }
	public string Name { get; private set; }
	public CardReferenceTower TowerCard { get; private set; }
	public int Trophies { get; private set; }

	/// <summary>Whether the tower card is shown in the player's hand (set by the hand widget when it reveals it).</summary>
	public bool IsTowerCardAvailable { get; set; }

	/// <summary>Whether the tower card can still be played this turn (the tower has an attack left).</summary>
	public bool CanPlayTowerCard { get; private set; }

	/// <summary>The cards in the player's hand.</summary>
	public List<CardReferenceBase> Hand
	{
		get { return m_hand; }
	}

	/// <summary>The mana this round gives (the bonus mana of a mana coin or a hoard comes on top of it).</summary>
	public int ManaMax
	{
		get { return get_mana_for_round_zero_indexed(m_battle != null ? m_battle.Round : 0); }
	}

	/// <summary>The half of the board, in the server's coordinates, that the player plays from.</summary>
	public BattleHalf BattleHalf
	{
		get { return BoardSide == BoardSide.Right ? BattleHalf.Enemy : BattleHalf.Local; }
	}

	/// <summary>Whether this client can play no more for the player this turn: not the local player, not their turn, or their turn is ending or over (ended or timed out), or the battle is ending.</summary>
	public bool IsLocked
	{
		get { return m_battle == null || BattlePlayerType != BattlePlayerType.Local || m_battle.PlayerActive != this || m_battle.BattleState >= BattleState.TurnEnding; }
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Applies a player payload of the battle server: the keys it holds replace the player's values. Returns false if the
	/// payload is unusable (no payload, or no ID for a player that has none yet).
	/// </summary>
	public bool apply_data(IDictionary data, CardManager card_manager)
	{
		if (data == null)
		{
			return false;
		}

		string id;
		if (DictHelper.try_get_object(data, KEY_ID, out id, false) && !string.IsNullOrEmpty(id))
		{
			ID = id;
		}

		if (string.IsNullOrEmpty(ID))
		{
			return false;
		}

		string name;
		if (DictHelper.try_get_object(data, KEY_NAME, out name, false))
		{
			Name = name;
		}

		BoardSide board_side;
		if (DictHelper.try_get_enum(data, KEY_BOARD_SIDE, BOARD_SIDES, out board_side, false))
		{
			BoardSide = board_side;
		}

		bool has_mana_coin;
		if (DictHelper.try_get_bool(data, KEY_HAS_MANA_COIN, out has_mana_coin, false))
		{
			HasManaCoin = has_mana_coin;
		}

		int tower_attack_count;
		if (DictHelper.try_get_int(data, KEY_TOWER_ATTACK_COUNT, out tower_attack_count, false))
		{
			CanPlayTowerCard = tower_attack_count > 0;
		}

		int trophies;
		if (DictHelper.try_get_int(data, KEY_TROPHIES, out trophies, false))
		{
			Trophies = trophies;
		}

		apply_clan_data(data);

		int mana_bonus;
		if (DictHelper.try_get_int(data, KEY_BONUS_MANA_APPLIED, out mana_bonus, false))
		{
			ManaBonus = Mathf.Max(0, mana_bonus);
		}

		if (card_manager != null)
		{
			IDictionary tower_data;
			if (DictHelper.try_get_object(data, KEY_TOWER_ABILITY, out tower_data, false))
			{
				TowerCard = create_card(tower_data, card_manager) as CardReferenceTower ?? TowerCard;
			}

			IList hand_data;
			if (DictHelper.try_get_object(data, KEY_ACTIVE_CARDS, out hand_data, false))
			{
				apply_hand_data(hand_data, card_manager);
			}
		}

		int mana;
		if (DictHelper.try_get_int(data, KEY_MANA, out mana, false))
		{
			set_mana(mana);
		}

		return true;
	}

	/// <summary>
	/// Whether the player can play a card now: it must be their turn, the card must be in their hand (or be their tower
	/// card, with the tower's attack unspent), they must have the mana for it and it must have a tile to be played on.
	/// </summary>
	public PlayerActionError can_cast_card(CardReferenceBase card)
	{
		if (card == null)
		{
			return PlayerActionError.Invalid;
		}

		if (m_battle != null && m_battle.PlayerActive != this)
		{
			return PlayerActionError.NotPlayerTurn;
		}

		CardReferenceBase held_card;
		if (card.CardType == CardType.Tower)
		{
			if (TowerCard == null || TowerCard != card)
			{
				return PlayerActionError.NotInHand;
			}

			if (!CanPlayTowerCard)
			{
				return PlayerActionError.TowerAlreadyUsed;
			}
			held_card = TowerCard;
		}
		else
		{
			held_card = m_hand.Find(x => x == card);
			if (held_card == null)
			{
				return PlayerActionError.NotInHand;
			}
		}

		if (held_card.ManaCost > ManaCurrent)
		{
			return PlayerActionError.InsufficientMana;
		}

		if (!held_card.HasValidCardPlayLocations)
		{
			return PlayerActionError.NoValidTarget;
		}

		return PlayerActionError.None;
	}

	/// <summary>
	/// Plays a card of the local player's on a tile (what dragging the card onto the board does).
	/// </summary>
	public PlayerActionError cast_card(CardReferenceBase card, IntVector2 board_position)
	{
		if (m_battle == null || BattlePlayerType != BattlePlayerType.Local)
		{
			return PlayerActionError.NotPlayerTurn;
		}

		return m_battle.play_card(card, board_position);
	}

	/// <summary>
	/// The mana a round gives (rounds counted from 0): one more each round from the game mode's first round mana, up to
	/// MANA_MAX.
	/// </summary>
	public int get_mana_for_round_zero_indexed(int round)
	{
		int first_round_mana = m_game_mode == GameMode.QuickPlay ? MANA_FIRST_ROUND_QUICK_PLAY : MANA_FIRST_ROUND_CLASSIC;
		return Mathf.Clamp(first_round_mana + Mathf.Max(0, round), 0, MANA_MAX);
	}

	public void shutdown()
	{
		BattleEventManaCoin.on_battle_event_mana_coin_begin_event -= on_battle_event_mana_coin_begin_listener;

		m_hand.Clear();
		TowerCard = null;
		m_battle = null;
	}
	#endregion

	#region Helpers
	private void apply_clan_data(IDictionary data)
	{
		string clan_name;
		if (DictHelper.try_get_object(data, KEY_CLAN_NAME, out clan_name, false))
		{
			ClanName = clan_name ?? string.Empty;
		}

		string clan_icon;
		if (DictHelper.try_get_object(data, KEY_CLAN_ICON, out clan_icon, false))
		{
			ClanManager clan_manager = string.IsNullOrEmpty(clan_icon) ? null : MonoBehaviourSingleton<ClanManager>.Instance;
			ClanEmblem emblem = clan_manager != null ? clan_manager.emblem_from_id(clan_icon) : null;
			ClanEmblem = (emblem == null || emblem == ClanManager.CLAN_EMBLEM_INVALID) ? default_clan_emblem() : emblem;
		}
	}

	private void apply_hand_data(IList hand_data, CardManager card_manager)
	{
		m_hand.Clear();

		for (int i = 0; i < hand_data.Count; i++)
		{
			// A card the server hides is an empty payload: it has no place in the hand.
			CardReferenceBase card = create_card(hand_data[i] as IDictionary, card_manager);
			if (card != null)
			{
				m_hand.Add(card);
			}
		}
	}

	private static CardReferenceBase create_card(IDictionary card_data, CardManager card_manager)
	{
		string base_id;
		int level;
		if (card_data == null
			|| !DictHelper.try_get_object(card_data, KEY_BASE_ID, out base_id, false)
			|| !DictHelper.try_get_int(card_data, KEY_CARD_LEVEL, out level, false))
		{
			return null;
		}

		CardReferenceBase card = card_manager.get_card_reference(base_id, level);
		if (card != null)
		{
			card.apply_battle_data(card_data);
		}
		return card;
	}

	private ClanEmblem default_clan_emblem()
	{
		return BattlePlayerType == BattlePlayerType.Local ? ClanManager.CLAN_EMBLEM_NO_CLAN_LOCAL : ClanManager.CLAN_EMBLEM_NO_CLAN_ENEMY;
	}

	private void set_mana(int mana)
	{
		mana = Mathf.Max(0, mana);
		int delta = mana - ManaCurrent;
		ManaCurrent = mana;

		if (delta != 0 && on_battle_player_mana_changed_event != null)
		{
			on_battle_player_mana_changed_event(this, delta);
		}
	}
	#endregion

	#region Listeners
	private void on_battle_event_mana_coin_begin_listener(BattleEventManaCoin mana_coin_event)
	{
		if (mana_coin_event == null || mana_coin_event.PlayerID != ID)
		{
			return;
		}

		HasManaCoin = false;
		ManaBonus += Mathf.Max(0, mana_coin_event.ManaBonus);

		if (on_battle_player_mana_coin_used_event != null)
		{
			on_battle_player_mana_coin_used_event(this, mana_coin_event);
		}

		set_mana(mana_coin_event.ManaAfter);
	}
	#endregion
}
