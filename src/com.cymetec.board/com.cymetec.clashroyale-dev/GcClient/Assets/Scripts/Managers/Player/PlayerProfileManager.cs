/*
 * Parses server profile dictionaries into PlayerProfile objects and keeps the local player's
 * profile current. PlayerProfileManager sends ProfileGetProfile requests.
 * on_get_profile_call_finished validates each response and fills a new or existing PlayerProfile
 * through apply_data, which in turn fills the stats objects, the deck and PlayerClanInfo. On the
 * first refresh PlayerTag is still unset, so on_refresh_profile is what stores LocalProfile and
 * PlayerTag. After that, responses whose tag matches replace LocalProfile and may raise
 * on_arena_level_changed_event. Listeners added in setup re-request the profile after chest, deck,
 * level, clan and trophy events, and shutdown removes them and clears the cached state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds one player's clan membership, filled by apply_data from a clan dictionary. The kick
/// cooldown is not held in a field but is read from and written to SaveSystem under a key derived
/// from the player tag.
/// </summary>
public class PlayerClanInfo
{
	private const string KEY_CLAN_ICON					= "clan_icon";
	private const string KEY_CLAN_ID					= "clan_id";
	private const string KEY_KICKED_PLAYER				= "kicked_player";
	private const string KEY_NAME						= "name";
	private const string KEY_ROLE						= "clan_role";
	private const string KEY_TAG						= "clan_tag";

	/// <summary>
	/// {0} is replaced by the player tag, so each player's cooldown is saved under its own key,
	/// e.g. tag "ABC" gives "PlayerClanInfo::ABC::CooldownEndKick".
	/// </summary>
	private const string COOLDOWN_END_KICK_SAVE_KEY_FORMAT = "PlayerClanInfo::{0}::CooldownEndKick";
	private string m_cooldown_end_kick_save_key = string.Empty;

	/// <summary>
	/// The key is fixed here for the object's lifetime. PlayerProfile passes its Tag when it
	/// creates this object, so the Tag must be parsed before clan data is applied.
	/// </summary>
	public PlayerClanInfo(string player_tag)
	{
		m_cooldown_end_kick_save_key = string.Format(COOLDOWN_END_KICK_SAVE_KEY_FORMAT, player_tag);
	}

	public int ClanID { get; private set; }
	public string DisplayRole { get; private set; }
	public string IconName { get; private set; }
	public string Name { get; private set; }
	public ClanRoleType Role { get; private set; }
	public string Tag { get; private set; }

	public DateTime CooldownEndKick
	{
		// Falls back to DateTime.MinValue when nothing is saved, which makes CooldownKick a very
		// large negative number, meaning no cooldown is running.
		get { return SaveSystem.get_date(m_cooldown_end_kick_save_key, DateTime.MinValue); }
		set { SaveSystem.set_date(m_cooldown_end_kick_save_key, value); }
	}

	public float CooldownKick
	{
		// Gives the seconds left until the cooldown ends: positive while it runs, zero or negative
		// once it has passed. For example, an end time of 12:00:30 with Main.Date at 12:00:00
		// gives 30.
		get { return (float) (CooldownEndKick - Main.Date).TotalSeconds; }
	}

	/// <summary>
	/// Returns false at the first required field that is missing or fails to parse. Fields assigned
	/// before that point keep their new values, so a failed call can leave the object partly
	/// updated. The kicked_player date is optional, and when it is absent the saved cooldown is
	/// left unchanged.
	/// </summary>
	public bool apply_data(IDictionary data)
	{
		// Check for required keys.
		if (!DictHelper.contains_all_keys(data, KEY_CLAN_ID, KEY_CLAN_ICON, KEY_NAME, KEY_ROLE, KEY_TAG))
		{
			return false;
		}
		// Clan ID.
		var sid = 0;
		if (DictHelper.try_get_int(data, KEY_CLAN_ID, out sid, false))
		{
			ClanID = sid;
		}
		else
		{
			return false;
		}
		// Icon.
		string icon = null;
		if (DictHelper.try_get_object(data, KEY_CLAN_ICON, out icon, false))
		{
			IconName = icon;
		}
		else
		{
			return false;
		}
		// Name.
		string name = null;
		if (DictHelper.try_get_object(data, KEY_NAME, out name, false))
		{
			Name = name;
		}
		else
		{
			return false;
		}
		// Role.
		var role_type = ClanRoleType.Invalid;

		// The role is mapped from its server value through ClanMember.ROLE_TYPES, and a value that
		// cannot be mapped aborts the parse.
		if (DictHelper.try_get_enum(data, KEY_ROLE, ClanMember.ROLE_TYPES, out role_type, false))
		{
			Role = role_type;
		}
		else
		{
			return false;
		}
		// This lookup is placed after Role is assigned so that it uses the role just parsed.
		DisplayRole = StringDefinitions.DISPLAY_NAMES_CLAN_ROLE[Role];
		// Tag.
		string tag = null;
		if (DictHelper.try_get_object(data, KEY_TAG, out tag, false))
		{
			Tag = tag;
		}
		else
		{
			return false;
		}
		// Cooldown.
		DateTime kicked_player = default(DateTime);

		// When present, this value goes through the CooldownEndKick setter into SaveSystem, not
		// into a field.
		if (DictHelper.try_get_date_time(data, KEY_KICKED_PLAYER, out kicked_player, false))
		{
			CooldownEndKick = kicked_player;
		}
		return true;
	}
}

/// <summary>
/// Holds one player's parsed profile and answers clan permission checks by comparing this profile's
/// clan role and tag with another profile's. The checks depend on the ordering of ClanRoleType
/// values, because they compare roles with &lt; and &gt;=.
/// </summary>
public class PlayerProfile
{
	private const string KEY_ARENA_ID							= "arena_id";
	private const string KEY_BATTLE_TOKEN						= "battle_token";
	private const string KEY_MAX_ARENA_ID						= "max_arena_id";
	private const string KEY_CLAN								= "clan";
	private const string KEY_COIN_HP							= "coin_hp";
	private const string KEY_DECK								= "deck";
	private const string KEY_DISPLAY_NAME						= "display_name";
	private const string KEY_XP									= "xp";
	private const string KEY_LEGENDARY							= "legendary";
	private const string KEY_LEVEL								= "level";
	private const string KEY_PLAYER_TAG							= "player_tag";
	private const string KEY_PROFILE							= "profile";
	private const string KEY_STANDARD							= "standard";
	private const string KEY_STATS								= "stats";
	private const string KEY_TOURNAMENT							= "tournament";
	private const string KEY_TOWER_HP							= "tower_hp";
	private const string KEY_TROPHIES							= "trophies";
	
	/// <summary>
	/// Set by apply_data. When it is null, the CardManager property falls back to Main.CardManager.
	/// </summary>
	private CardManager m_card_manager;

	public int ArenaID { get; private set; }
	public int MaxArenaLevel { get; private set; }
	public int BaseTowerHP { get; private set; }
	public string BattleToken { get; private set; }
	public PlayerClanInfo ClanInfo { get; private set; }
	public int CoinHP { get; private set; }
	public Deck Deck { get; private set; }
	public int Level { get; private set; }
	public string PlayerName { get; private set; }
	public PlayerStatsClan StatsClan { get; private set; }
	public PlayerStatsLegendary StatsLegendary { get; private set; }
	public PlayerStatsStandard StatsStandard { get; private set; }
	public PlayerStatsTournament StatsTournament { get; private set; }
	public string Tag { get; private set; }
	public int Trophies { get; private set; }
	public int XP { get; private set; }

	// Convenience accessors.
	public CardManager CardManager { get { return m_card_manager ?? Main.CardManager; } }

	/// <summary>
	/// Changes ArenaID locally, before the server confirms it. The next apply_data overwrites it
	/// with the server value.
	/// </summary>
	public void predict_arena_change(int arena_id_new)
	{
		ArenaID = arena_id_new;
	}

	/// <summary>
	/// Any role at CoLeader or above in the ClanRoleType ordering may accept join requests, and a
	/// player without a clan never can.
	/// </summary>
	public bool can_accept_clan_join_request()
	{
		return ClanInfo != null && ClanInfo.Role >= ClanRoleType.CoLeader;
	}

	/// <summary>
	/// With no remote player, only this profile's own role is checked. With one, the target must
	/// have no clan and be at least CLANS_UNLOCK_LEVEL.
	/// </summary>
	public bool can_invite(PlayerProfile remote_player = null)
	{
		if (ClanInfo == null || ClanInfo.Role < ClanRoleType.CoLeader)
		{
			return false;
		}

		return remote_player == null || (remote_player.ClanInfo == null && remote_player.Level >= ABVariables.CLANS_UNLOCK_LEVEL.Value);
	}

	/// <summary>
	/// Requires this profile to be Leader or above, the target to be in the same clan (same clan
	/// tag), and the target's role to be strictly below this profile's.
	/// </summary>
	public bool can_promote(PlayerProfile remote_player)
	{
		if (remote_player == null)
		{
			return false;
		}			

		if (ClanInfo == null || ClanInfo.Role < ClanRoleType.Leader)
		{
			return false;
		}

		PlayerClanInfo remote_player_clan_info = remote_player.ClanInfo;
		if (remote_player_clan_info == null || remote_player_clan_info.Tag != ClanInfo.Tag)
		{
			return false;
		}

		return remote_player_clan_info.Role < ClanInfo.Role;
	}

	public bool can_demote(PlayerProfile remote_player)
	{
		if (remote_player == null)
		{
			return false;
		}			

		if (ClanInfo == null || ClanInfo.Role < ClanRoleType.Leader)
		{
			return false;
		}

		// Self-demotion is matched by player tag, so remote_player can be this instance or another
		// object for the same player. For profiles other than the local one it is always allowed.
		if (ClanInfo.Role == ClanRoleType.Leader && Tag == remote_player.Tag)
		{
			// We can only demote ourselves if there is not another prospect leader.
			if (this != Main.PlayerProfileManager.LocalProfile)
			{
				return true;
			}
			
			var clan = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan;
			// The local leader may step down only while the loaded clan has more than one member.
			// If no clan is loaded, the step-down is also allowed.
			return clan == null || clan.ClanMemberCount > 1;
		}

		PlayerClanInfo remote_player_clan_info = remote_player.ClanInfo;
		if (remote_player_clan_info == null || remote_player_clan_info.Tag != ClanInfo.Tag)
		{
			return false;
		}

		// A Member can't be demoted any further, and targets whose role is equal to or higher than
		// this profile's are refused.
		return ClanRoleType.Member < remote_player_clan_info.Role && remote_player_clan_info.Role < ClanInfo.Role;
	}

	/// <summary>
	/// Allowed only for a Leader or above acting on a plain Member of the same clan. CooldownKick
	/// is not checked here.
	/// </summary>
	public bool can_kick(PlayerProfile remote_player)
	{
		if (remote_player == null)
		{
			return false;
		}			

		if (ClanInfo == null || ClanInfo.Role < ClanRoleType.Leader)
		{
			return false;
		}

		PlayerClanInfo remote_player_clan_info = remote_player.ClanInfo;
		if (remote_player_clan_info == null || remote_player_clan_info.Tag != ClanInfo.Tag)
		{
			return false;
		}

		return remote_player_clan_info.Role == ClanRoleType.Member;
	}

	/// <summary>
	/// Reads the "profile" sub-dictionary in a fixed order and returns false at the first value
	/// that fails. Properties already set keep their new values, so when an existing profile fails
	/// it is left partly updated.
	/// </summary>
	public bool apply_data(IDictionary data, CardManager card_manager = null)
	{
		// Stored before the deck is parsed so that Deck.apply_data below uses this manager, or
		// Main.CardManager when it is null.
		m_card_manager = card_manager;

		// Parse profile data.
		IDictionary profile = null;

		if (!DictHelper.try_get_object(data, KEY_PROFILE, out profile, true))
		{
			return false;
		}

		// Check for required keys.
		if (!DictHelper.contains_all_keys(profile, KEY_ARENA_ID, KEY_MAX_ARENA_ID, KEY_DECK, KEY_LEVEL, KEY_STATS, KEY_PLAYER_TAG,
			KEY_TROPHIES))
		{
			return false;
		}

		// Arena ID.
		int arena_id = -1;

		if (!DictHelper.try_get_int(profile, KEY_ARENA_ID, out arena_id, true))
		{
			return false;
		}

		ArenaID = arena_id;

		// Max Arena Level.
		int max_arena_id = -1;

		if (!DictHelper.try_get_int(profile, KEY_MAX_ARENA_ID, out max_arena_id, true))
		{
			return false;
		}
		MaxArenaLevel = max_arena_id;

		// Profile - Stats.
		IDictionary stats_data = null;

		// Stats are parsed before the deck. A failure in any of the four stat groups aborts the
		// whole apply.
		if (!DictHelper.try_get_object(profile, KEY_STATS, out stats_data, true) || !apply_stats_data(stats_data))
		{
			return false;
		}

		// Profile - Deck.
		IList deck_data = null;

		if (!DictHelper.try_get_object(profile, KEY_DECK, out deck_data, true))
		{
			return false;
		}

		// A fresh Deck is created on every apply, and the result of its apply_data is not checked.
		Deck = new Deck();
		Deck.apply_data(deck_data, -1, CardManager);

		// Profile - Tower HP.
		int tower_hp = 0;

		if (!DictHelper.try_get_int(profile, KEY_TOWER_HP, out tower_hp, true))
		{
			return false;
		}
		BaseTowerHP = tower_hp;

		// Profile - Coin HP.
		int coin_hp = 0;

		if (!DictHelper.try_get_int(profile, KEY_COIN_HP, out coin_hp, true))
		{
			return false;
		}
		CoinHP = coin_hp;

		// Profile - Player Level.
		int level = 0;

		if (!DictHelper.try_get_int(profile, KEY_LEVEL, out level, true))
		{
			return false;
		}
		Level = level;

		// Profile - Player Name.
		string display_name = null;

		if (!DictHelper.try_get_object(profile, KEY_DISPLAY_NAME, out display_name, true))
		{
			return false;
		}
		PlayerName = display_name;

		// Profile - Player Tag.
		string player_tag = null;

		// Tag is set before the clan block because apply_clan_data passes it to a new
		// PlayerClanInfo to build that object's save key.
		if (!DictHelper.try_get_object(profile, KEY_PLAYER_TAG, out player_tag, true))
		{
			return false;
		}
		Tag = player_tag;

		// Profile - Battle Token.
		string battle_token = null;

		// The battle token is read from the outer response, not from the profile. When it is
		// absent, the previous value is kept.
		if (DictHelper.try_get_object(data, KEY_BATTLE_TOKEN, out battle_token, false))
		{
			BattleToken = battle_token;
		}

		// Profile - Clan.
		IDictionary clan_data = null;

		// When the clan key is missing, ClanInfo is left as it was. When the key is present but
		// null or empty, apply_clan_data clears ClanInfo.
		if (DictHelper.try_get_object(profile, KEY_CLAN, out clan_data, false))
		{
			if (!apply_clan_data(clan_data))
			{
				return false;
			}
		}

		// Profile - Trophies.
		int trophies = 0;

		if (!DictHelper.try_get_int(profile, KEY_TROPHIES, out trophies, true))
		{
			return false;
		}
		// Negative trophy counts are clamped to 0, e.g. -5 becomes 0.
		Trophies = Mathf.Max(0, trophies);

		// Profile - XP.
		int xp = 0;

		if (!DictHelper.try_get_int(profile, KEY_XP, out xp, true))
		{
			return false;
		}
		XP = xp;

		return true;
	}

	/// <summary>
	/// A non-empty dictionary updates the existing ClanInfo or creates one, so the cooldown save
	/// key stays tied to the tag used when it was first created. A null or empty dictionary means
	/// the player has no clan.
	/// </summary>
	public bool apply_clan_data(IDictionary clan_data)
	{
		if (clan_data != null && clan_data.Count > 0)
		{
			if (ClanInfo == null)
			{
				ClanInfo = new PlayerClanInfo(Tag);
			}

			if (!ClanInfo.apply_data(clan_data))
			{
				return false;
			}
		}
		else
		{
			ClanInfo = null;
		}

		return true;
	}

	/// <summary>
	/// Each stats object is created on first use and reused on later refreshes, so holders of these
	/// references see updated values. A failure in a later group leaves the earlier groups already
	/// updated.
	/// </summary>
	private bool apply_stats_data(IDictionary data)
	{
		// Check for required keys.
		if (!DictHelper.contains_all_keys(data, KEY_CLAN, KEY_LEGENDARY, KEY_STANDARD, KEY_TOURNAMENT))
		{
			return false;
		}

		// Profile - Stats - Clan.
		if (StatsClan == null)
		{
			StatsClan = new PlayerStatsClan();
		}
		IDictionary clan = null;

		if (!DictHelper.try_get_object(data, KEY_CLAN, out clan, true) || !StatsClan.apply_data(clan))
		{
			return false;
		}
		
		// Profile - Stats - Legendary.
		if (StatsLegendary == null)
		{
			StatsLegendary = new PlayerStatsLegendary();
		}
		IDictionary legendary = null;

		if (!DictHelper.try_get_object(data, KEY_LEGENDARY, out legendary, true) || !StatsLegendary.apply_data(legendary))
		{
			return false;
		}

		// Profile - Stats - Standard.
		if (StatsStandard == null)
		{
			StatsStandard = new PlayerStatsStandard();
		}
		IDictionary standard = null;

		if (!DictHelper.try_get_object(data, KEY_STANDARD, out standard, true) || !StatsStandard.apply_data(standard))
		{
			return false;
		}

		// Profile - Stats - Tournament.
		if (StatsTournament == null)
		{
			StatsTournament = new PlayerStatsTournament();
		}
		IDictionary tournament = null;

		if (!DictHelper.try_get_object(data, KEY_TOURNAMENT, out tournament, true) || !StatsTournament.apply_data(tournament))
		{
			return false;
		}

		return true;
	}
}

/// <summary>
/// Loads and caches the local player's profile, fetches other players' profiles on request, and
/// re-requests the local profile when game events change it.
/// </summary>
public class PlayerProfileManager : IServerDataManager
{
	private const string KEY_BATTLE_TOKEN							= "battle_token";
	private const string KEY_NAME									= "name";
	private const string KEY_PLAYER_TAG								= "player_tag";
	
	private CardManager m_card_manager;
	/// <summary>
	/// The last arena ID seen for the local player, -1 until the first matching response. It is
	/// compared with each new response to detect arena changes.
	/// </summary>
	private int m_arena_id = -1;

	/// <summary>
	/// Set once, from the first successful refresh that runs before IsSetup becomes true.
	/// </summary>
	public int ArenaIDAtStartup { get; private set; }
	public bool IsSetup { get; private set; }
	public PlayerProfile LocalProfile { get; private set; }
	public string PlayerTag { get; private set; }

	// Convenience accessors.
	public CardManager CardManager { get { return m_card_manager ?? Main.CardManager; } }

	// Events.
	public event Action<RESTfulServerCallBase.ErrorCode, string> on_display_name_set_event;
	/// <summary>
	/// Raised once, after the first refresh completes, with false when no profile was obtained.
	/// </summary>
	public event Action<IServerDataManager, bool> on_loaded_event;
	public event Action<PlayerProfile> on_player_profile_refreshed_event;
	public event Action<int, int> on_arena_level_changed_event;

	// Availability status.
	public bool IsReadyToLoad { get { return CardManager.IsSetup; } }

	/// <summary>
	/// Only starts the first refresh. IsSetup turns true in on_refresh_profile when the response
	/// arrives, even if it failed.
	/// </summary>
	public void load()
	{
		if (!IsSetup && IsReadyToLoad)
		{
			refresh_profile();
		}
	}
	
	/// <summary>
	/// The card manager is stored after setup(), which does not touch it.
	/// </summary>
	public void setup(CardManager card_manager)
	{
		setup();

		m_card_manager = card_manager;
	}
	
	public void setup()
	{		
		add_listeners();

		IsSetup = false;
	}
	
	public void shutdown()
	{
		remove_listeners();
		
		IsSetup = false;
		LocalProfile = null;
		
		m_card_manager = null;
		m_arena_id = -1;
	}

	/// <summary>
	/// Only the second player's request can carry a battle token, and only when the battle says one
	/// is needed.
	/// </summary>
	public void get_profile(Action<PlayerProfile> callback, BattleInfo battle, bool player_1, bool force_refresh = false)
	{
		var player_tag = string.Empty;
		string player_battle_token = null;
		
		if (player_1)
		{
			player_tag = battle.Player1.Tag;
		}
		else
		{
			player_tag = battle.Player2.Tag;

			if (battle.NeedsTokenToGetOtherProfile)
			{
				player_battle_token = battle.BattleToken;
			}
		}
		get_profile(callback, player_tag, player_battle_token, force_refresh);
	}

	/// <summary>
	/// A request with an empty tag, or with the local player's tag, is answered from LocalProfile
	/// without a server call. With force_refresh it re-fetches into the same object instead. Any
	/// other request sends ProfileGetProfile with whichever of tag and token are non-empty.
	/// </summary>
	public void get_profile(Action<PlayerProfile> callback, string player_tag = null, string battle_token = null,
	                        bool force_refresh = false)
	{
		// Local profile caching.
		if (LocalProfile != null && (string.IsNullOrEmpty(player_tag) || LocalProfile.Tag == player_tag))
		{
			if (!force_refresh)
			{
				callback(LocalProfile);
			}
			else
			{
				refresh_profile(LocalProfile, callback);
			}
			return;
		}

		var request = new Dictionary<string, object>();

		if (!string.IsNullOrEmpty(player_tag))
		{
			request[KEY_PLAYER_TAG] = player_tag;
		}

		if (!string.IsNullOrEmpty(battle_token))
		{
			request[KEY_BATTLE_TOKEN] = battle_token;
		}

		RESTfulServerCallManager.send(RESTfulActionType.ProfileGetProfile, request, x => on_get_profile_call_finished(x, callback));
	}

	public bool is_local_profile(PlayerProfile profile)
	{
		// Matches either the same instance or the tag learned in on_refresh_profile.
		return profile == LocalProfile || profile.Tag == PlayerTag;
	}
	
	/// <summary>
	/// Moves the local profile from the first arena to the second without any server call. It does
	/// nothing unless at least two arenas exist and the profile is in the first.
	/// </summary>
	public void predict_advance_to_first_arena()
	{
		var arenas = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas;
		var profile = LocalProfile;
		
		if (arenas == null || profile == null)
		{
			return;
		}
		
		if (arenas.Count > 1 && profile.ArenaID == arenas[0].ID)
		{
			profile.predict_arena_change(arenas[1].ID);
		}
	}

	/// <summary>
	/// The response is parsed into this same profile object. A null profile returns at once, and
	/// the callback is then never called.
	/// </summary>
	public void refresh_profile(PlayerProfile player_profile, Action<PlayerProfile> callback)
	{
		if (player_profile == null)
		{
			return;
		}

		var request = new Dictionary<string, object>();

		if (!string.IsNullOrEmpty(player_profile.Tag))
		{
			request[KEY_PLAYER_TAG] = player_profile.Tag;
		}

		if (!string.IsNullOrEmpty(player_profile.BattleToken))
		{
			request[KEY_BATTLE_TOKEN] = player_profile.BattleToken;
		}

		RESTfulServerCallManager.send(RESTfulActionType.ProfileGetProfile, request, x => on_get_profile_call_finished(x, callback, player_profile));
	}
	
	/// <summary>
	/// With no cached profile, it requests with an empty tag and force_refresh. Since LocalProfile
	/// is null the cache branch is skipped, so a request is always sent. Both paths report to
	/// on_refresh_profile.
	/// </summary>
	public void refresh_profile()
	{
		if (LocalProfile == null)
		{
			get_profile(on_refresh_profile, null, null, true);
		}
		else
		{
			refresh_profile(LocalProfile, on_refresh_profile);
		}
	}

	public void set_display_name(string display_name)
	{
		var request = new Dictionary<string, object>();

		request[KEY_NAME] = display_name;
		RESTfulServerCallManager.send(RESTfulActionType.ProfileNameChange, request, on_set_display_name_finished);
	}

	// Event listeners.
	private void add_listeners()
	{
		// Each of these events changes server-side profile data, so each one triggers a refresh of
		// the local profile. remove_listeners must mirror this list exactly.
		ChestBase.on_chest_open_event += on_chest_open_listener;
		ClanManager.on_clan_created_event += on_clan_created_listener;
		Deck.on_deck_activated_event += on_deck_activated_listener;
		Deck.on_deck_saved_event += on_deck_saved_listener;
		PlayerResource.on_trophy_changed_event += on_trophy_changed_listener;
		PlayerResourceManager.on_player_level_up_finished_event += on_player_level_up_finished_listener;
	}

	private void remove_listeners()
	{
		ChestBase.on_chest_open_event -= on_chest_open_listener;
		ClanManager.on_clan_created_event -= on_clan_created_listener;
		Deck.on_deck_activated_event -= on_deck_activated_listener;
		Deck.on_deck_saved_event -= on_deck_saved_listener;
		PlayerResource.on_trophy_changed_event -= on_trophy_changed_listener;
		PlayerResourceManager.on_player_level_up_finished_event -= on_player_level_up_finished_listener;
	}

	private void on_chest_open_listener(ChestBase chest, ChestRewardData data)
	{
		refresh_profile();
	}

	private void on_clan_created_listener(bool success, Clan clan)
	{
		if (success)
		{
			refresh_profile();
		}
	}

	private void on_deck_activated_listener(Deck deck)
	{
		refresh_profile();
	}

	private void on_deck_saved_listener(Deck deck)
	{
		refresh_profile();
	}

	private void on_player_level_up_finished_listener()
	{
		refresh_profile();
	}

	private void on_trophy_changed_listener(int amount, int delta, PlayerResourceSource source)
	{
		// Trophy changes reported with the Setup source do not trigger a request, so trophy values
		// applied during loading don't cause an extra profile fetch.
		if (source != PlayerResourceSource.Setup)
		{
			refresh_profile();
		}
	}

	// Server callbacks.
	private void on_refresh_profile(PlayerProfile profile)
	{
		if (profile != null)
		{
			LocalProfile = profile;
			PlayerTag = profile.Tag;

			if (on_player_profile_refreshed_event != null)
			{
				on_player_profile_refreshed_event(profile);
			}
		}

		if (IsSetup)
		{
			return;
		}

		if (profile != null)
		{
			ArenaIDAtStartup = profile.ArenaID;
		}
		
		IsSetup = true;

		if (on_loaded_event != null)
		{
			on_loaded_event(this, profile != null);
		}
	}

	private void on_set_display_name_finished(object obj)
	{
		var cast_obj = obj as RESTfulServerCallBase;
		if (cast_obj == null)
		{
			return;
		}

		// Success is decided only by ResponseErrorCode below.
		RESTfulServerCallManager.validate_response(cast_obj);

		bool success = cast_obj.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.None;

		if (success)
		{
			// The name-change response is parsed as a profile with no callback, so LocalProfile is
			// updated when the tag matches PlayerTag.
			on_get_profile_call_finished(obj, null);
		}

		// Raised for both success and failure, carrying the server error code and message.
		if (on_display_name_set_event != null)
		{
			on_display_name_set_event(cast_obj.ResponseErrorCode, cast_obj.ResponseErrorMessage);
		}
	}

	/// <summary>
	/// The callback receives null when validation or parsing fails. A given profile is refilled in
	/// place. Otherwise a new one is created.
	/// </summary>
	private void on_get_profile_call_finished(object obj, Action<PlayerProfile> callback, PlayerProfile profile = null)
	{
		var cast_obj = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(cast_obj))
		{
			if (callback != null)
			{
				callback(null);
			}
			return;
		}

		if (profile == null)
		{
			profile = new PlayerProfile();
		}

		if (!profile.apply_data(cast_obj.ResponseData, CardManager))
		{
			// If an existing profile fails to parse, it may be left partly updated, yet the
			// callback still receives null.
			profile = null;
		}
		else if (profile.Tag == PlayerTag)
		{
			// The first local response seeds m_arena_id, so old and new are equal and no event
			// fires. Later, a stored 3 followed by a response of 4 raises (3, 4).
			if (m_arena_id < 0)
			{
				m_arena_id = profile.ArenaID;
			}

			var old_arena_id = m_arena_id;
			m_arena_id = profile.ArenaID;

			LocalProfile = profile;

			if (old_arena_id != profile.ArenaID && on_arena_level_changed_event != null)
			{
				on_arena_level_changed_event(old_arena_id, profile.ArenaID);
			}
		}

		if (callback != null)
		{
			callback(profile);
		}
	}
}
