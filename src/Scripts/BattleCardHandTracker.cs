using System.Collections.Generic;

/// <summary>
/// Counts the cards seen played in the current battle, by the half of the board they were played from, for the battle
/// automation's card choices: how often a card has shown up, and whether a caltrops card has been thrown yet.
/// The counts start over when a battle begins.
/// </summary>
public class BattleCardHandTracker : MonoBehaviourSingleton<BattleCardHandTracker>
{
	#region Fields
	private Dictionary<BattleHalf, Dictionary<string, int>> m_card_sightings = new Dictionary<BattleHalf, Dictionary<string, int>>()
	{
		{ BattleHalf.Local, new Dictionary<string, int>() },
		{ BattleHalf.Enemy, new Dictionary<string, int>() },
	};
	#endregion

	#region Properties
	/// <summary>Whether a caltrops card has been played in the current battle.</summary>
	public bool HasCaltropsBeenThrownAtRandomCardPositions { get; private set; }
	#endregion

	#region Public Methods
	/// <summary>How many times a card (by its card key, "U1002_L1") has been played from a half of the board this battle.</summary>
	public int get_num_card_sightings(string card_key, BattleHalf battle_half)
	{
		int count;
		if (string.IsNullOrEmpty(card_key) || !m_card_sightings[battle_half].TryGetValue(card_key, out count))
		{
			return 0;
		}
		return count;
	}
	#endregion

	#region Listeners
	private void on_battle_init_start_listener(Battle battle, bool is_reconnecting)
	{
		if (is_reconnecting)
		{
			return;
		}

		m_card_sightings[BattleHalf.Local].Clear();
		m_card_sightings[BattleHalf.Enemy].Clear();
		HasCaltropsBeenThrownAtRandomCardPositions = false;
	}

	private void on_battle_card_play_listener(Battle battle, CardActionPlay card_play)
	{
		if (card_play == null || card_play.CardReference == null)
		{
			return;
		}

		BattlePlayer player = battle.get_player(card_play.OwnerType);
		if (player == null)
		{
			return;
		}

		Dictionary<string, int> sightings = m_card_sightings[player.BattleHalf];
		string card_key = card_play.CardReference.CardKey;
		int count;
		sightings.TryGetValue(card_key, out count);
		sightings[card_key] = count + 1;

		if (card_play.CardReference.CardType == CardType.Caltrops)
		{
			HasCaltropsBeenThrownAtRandomCardPositions = true;
		}
	}
	#endregion

	#region Lifetime Events
	private void Awake()
	{
		Instance = this;

		Battle.on_battle_init_start_event += on_battle_init_start_listener;
		Battle.on_battle_card_play_event += on_battle_card_play_listener;
	}

	private void OnDestroy()
	{
		Battle.on_battle_init_start_event -= on_battle_init_start_listener;
		Battle.on_battle_card_play_event -= on_battle_card_play_listener;
	}
	#endregion
}
