// Stand-in for the game server's record of one player's game: profile, currencies, level and XP, trophies and arena, cards and decks, chests,
// shop, clan, inbox, achievements, tutorials, settings, external offers and the state of their battles. Rewards are written here.
using System;
using System.Collections.Generic;

public class PlayerState
{
	#region Profile
	public string GCID;
	public string PlayerTag;
	public string DisplayName;
	public int NameChanges;
	public string Country = "INT";
	public string Continent = "INT";
	public DateTime Created;
	public DateTime LastActivity;
	/// <summary>A clan mate that the server plays (an account it made): always online, it answers what the clans ask of it.</summary>
	public bool IsMate;
	#endregion

	#region Resources
	/// <summary>Currency server id ("soft", "gems") to amount.</summary>
	public Dictionary<string, int> Currencies = new Dictionary<string, int>();
	public int Level = 1;
	/// <summary>XP gathered in the current level.</summary>
	public int XP;
	/// <summary>All XP ever gathered.</summary>
	public int TotalXP;
	/// <summary>A level reached that the player has not yet seen and completed (profile/level_up), or 0.</summary>
	public int PendingLevel;
	/// <summary>Currencies granted outside the game, by id, waiting for the client to consume them: { "type": server id, "amount": n }.</summary>
	public Dictionary<string, Dictionary<string, object>> PendingCurrencies = new Dictionary<string, Dictionary<string, object>>();
	#endregion

	#region Ranking
	public int Trophies;
	public int HighestTrophies;
	public int ArenaID;
	public int MaxArenaID;
	public int BattlesWon;
	public int BattlesLost;
	public int BattlesTied;
	public int WinStreak;
	public int TrueSkill = 1000;
	public int TowersDestroyed;
	#endregion

	#region Cards and decks
	/// <summary>Card id to the player's copies and level.</summary>
	public Dictionary<string, CardState> Cards = new Dictionary<string, CardState>();
	public List<DeckState> Decks = new List<DeckState>();
	public int ActiveDeck;
	#endregion

	#region Chests
	/// <summary>The free chest slots, each with its chest (a new one fills the slot when one is opened).</summary>
	public List<ChestState> FreeChests = new List<ChestState>();
	/// <summary>The ranked chest slots (null for an empty slot).</summary>
	public List<ChestState> RankedChests = new List<ChestState>();
	public ChestState QuestChest;
	/// <summary>Unix time at which the next quest chest comes, once the current one is opened.</summary>
	public double QuestChestNextTime;
	public int RankedChestsWon;
	/// <summary>Chests granted outside the game, by id, waiting for the client to consume them: { "type": "quest", "battle_token": token }.</summary>
	public Dictionary<string, Dictionary<string, object>> PendingChests = new Dictionary<string, Dictionary<string, object>>();
	#endregion

	#region Shop
	/// <summary>The UTC day (yyyy-MM-dd) of the shop's card offers that the player has seen.</summary>
	public string ShopCardsFlippedDay = string.Empty;
	/// <summary>The UTC day (yyyy-MM-dd) that ShopCardsBought counts.</summary>
	public string ShopDay = string.Empty;
	/// <summary>Card id to the copies bought in the shop on ShopDay.</summary>
	public Dictionary<string, int> ShopCardsBought = new Dictionary<string, int>();
	/// <summary>The store transactions whose purchases the player was given (shop/consume_iap).</summary>
	public List<string> ConsumedIAPs = new List<string>();
	/// <summary>The store skus of the packs that the player bought (a pack sells once).</summary>
	public List<string> PacksBought = new List<string>();
	/// <summary>The end of each pack's offer (by its sku), from the first time the shop showed it.</summary>
	public Dictionary<string, DateTime> PackTimers = new Dictionary<string, DateTime>();
	#endregion

	#region Clan, inbox, achievements, tutorials, settings
	/// <summary>The tag of the player's clan, or null.</summary>
	public string ClanTag;
	/// <summary>When the player may ask the clan for cards again.</summary>
	public DateTime CardRequestAgain;
	/// <summary>The UTC day (yyyy-MM-dd) that CardsDonatedToday counts.</summary>
	public string DonationDay = string.Empty;
	public int CardsDonatedToday;
	public int CardsDonatedThisWeek;
	public int CardsDonatedAllTime;
	/// <summary>The cards that clan members gave the player, not yet claimed, each as clans/trade/claim_donations carries it.</summary>
	public List<Dictionary<string, object>> DonationsToClaim = new List<Dictionary<string, object>>();
	/// <summary>When the player may kick a clan member again.</summary>
	public DateTime KickAgain;
	/// <summary>The inbox's messages, oldest first, each as the messaging replies carry it; "read" marks the read ones.</summary>
	public List<Dictionary<string, object>> Inbox = new List<Dictionary<string, object>>();
	/// <summary>The achievements (by identifier) whose rewards the player claimed.</summary>
	public List<string> AchievementsClaimed = new List<string>();
	/// <summary>The tutorials' completion flags, by the client's keys.</summary>
	public Dictionary<string, bool> Ftue = new Dictionary<string, bool>();
	/// <summary>The player's settings (player_settings), by key.</summary>
	public Dictionary<string, object> Settings = new Dictionary<string, object>();
	#endregion

	#region External offers
	/// <summary>The videos and offer-wall rewards, by reward id, each as the external offer replies carry it.</summary>
	public Dictionary<string, Dictionary<string, object>> ExternalOffers = new Dictionary<string, Dictionary<string, object>>();
	/// <summary>The UTC day (yyyy-MM-dd) that VideosWatched counts.</summary>
	public string VideosDay = string.Empty;
	/// <summary>Video placement ("shop", "chest_upgrade", ...) to the videos watched on VideosDay.</summary>
	public Dictionary<string, int> VideosWatched = new Dictionary<string, int>();
	/// <summary>Unix time at which a shop video's reward was last given: the shop's video offer rolls to the day's next video then.</summary>
	public double ShopVideoRewardedAt;
	#endregion

	#region Battles
	/// <summary>The UTC day (yyyy-MM-dd) that the daily battle counts count.</summary>
	public string BattleDay = string.Empty;
	public int DailyBattlesPlayed;
	public int DailyLootDropped;
	/// <summary>The token of the match the player is in (matchmaking or battle), or null.</summary>
	public string MatchToken;
	/// <summary>The rewards of finished battles not yet collected (battles/get_battle_status), by battle token, as the reply carries them.</summary>
	public Dictionary<string, Dictionary<string, object>> PendingBattleRewards = new Dictionary<string, Dictionary<string, object>>();
	/// <summary>The player's last finished battles, oldest first, as activity/get_battle_history hands them.</summary>
	public List<Dictionary<string, object>> BattleHistory = new List<Dictionary<string, object>>();
	#endregion
}
