/*
 * Turns one battle-record dictionary into a summary of both players and the outcome. create
 * returns null as soon as a required field is missing or malformed. It reads the battle-level
 * fields first, then calls create_player_info twice on the same data, once with the local player's
 * keys and once with the opponent's. For clan battles, the id, trophy delta, battle type, result
 * and per-player trophies are never read, so they keep 0 or Invalid. Instances are sortable, keyed
 * by ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelvoTro.Networking;

public class BattleInfo : ISortable
{
    public class PlayerInfo
    {
        public ClanEmblem ClanEmblem { get; internal set; }
        public string ClanName { get; internal set; }
        public Deck Deck { get; internal set; }
        public string Name { get; internal set; }
        public string Tag { get; internal set; }
        public int TowerHP { get; internal set; }
        public int Trophies { get; internal set; }
    }

    private const string KEY_BATTLE_ENDED = "battle_ended";
    private const string KEY_BATTLE_TOKEN = "battle_token";
    private const string KEY_BATTLE_TROPHIES = "battle_trophies";
    private const string KEY_BATTLE_TYPE = "battle_type";
    private const string KEY_CARDS = "cards";
    private const string KEY_CLAN_ICON_ID = "clan_icon_id";
    private const string KEY_CLAN_NAME = "clan_name";
    private const string KEY_NEEDS_TOKEN_TO_GET_OTHER_PROFILE = "foo";
    private const string KEY_ID = "id";
    private const string KEY_OPPONENT_CARDS = "opponent_cards";
    private const string KEY_OPPONENT_CLAN_ICON_ID = "opponent_clan_icon_id";
    private const string KEY_OPPONENT_CLAN_NAME = "opponent_clan_name";
    private const string KEY_OPPONENT_NAME = "opponent_name";
    private const string KEY_OPPONENT_TOWER = "opponent_tower";
    private const string KEY_OPPONENT_TROPHIES = "opponent_trophies";
    private const string KEY_PLAYER_NAME = "player_name";
    private const string KEY_RESULT = "result";
    private const string KEY_TOWER = "tower";
    private const string KEY_TROPHIES = "trophies";

    /// <summary>
    /// create looks up the battle_type value in this table to get a BattleType.
    /// </summary>
    public static readonly Dictionary<string, BattleType> BATTLE_TYPES = new Dictionary<string, BattleType>()
    {
        {  "rank", BattleType.Ranked },
        {  "clan", BattleType.Clan },
        {  "frie", BattleType.Friendly },
        {  "training", BattleType.Training },
        {  "ftue", BattleType.Tutorial },
    };

    public string BattleToken { get; private set; }
    public BattleType BattleType { get; private set; }
    public double EndTime { get; private set; }
    public bool NeedsTokenToGetOtherProfile { get; private set; }
    public int ID { get; private set; }
    public PlayerInfo Player1 { get; private set; }
    public PlayerInfo Player2 { get; private set; }
    public BattleResult Result { get; private set; }
    public int TrophyDelta { get; private set; }

    /// <summary>
    /// Always empty. ObjectName supplies the ID as text instead.
    /// </summary>
    public string DisplayName { get { return string.Empty; } }
    public string ObjectName { get { return ID.ToString(); } }
    /// <summary>
    /// Seconds from EndTime to Main.CurrentTime, so both must be on the same clock. With EndTime
    /// 1000 and current time 1060, it gives 60.
    /// </summary>
    public double SecondsSinceBattleEnded { get { return Main.CurrentTime - EndTime; } }
    /// <summary>
    /// Sort order follows ID, so every clan battle sorts with weight 0 because its id is never
    /// read.
    /// </summary>
    public int SortWeight { get { return ID; } }

    public static BattleInfo create(IDictionary data, bool is_clan_battle)
    {
        if (data == null)
        {
            return null;
        }

        int id = 0;
        // For clan battles the short-circuit skips reading id, so it stays 0.
        if (!is_clan_battle && !DictHelper.try_get_int(data, KEY_ID, out id))
        {
            return null;
        }

        string battle_token = null;
        // The token and end time are required for every record, whether clan or not.
        if (!DictHelper.try_get_object(data, KEY_BATTLE_TOKEN, out battle_token))
        {
            return null;
        }

        double end_time = 0;
        if (!DictHelper.try_get_double(data, KEY_BATTLE_ENDED, out end_time)) 
        {
            return null;
        }

        int trophy_delta = 0;
        if (!is_clan_battle && !DictHelper.try_get_int(data, KEY_BATTLE_TROPHIES, out trophy_delta))
        {
            return null;
        }

        BattleType battle_type = BattleType.Invalid;
        if (!is_clan_battle && !DictHelper.try_get_enum(data, KEY_BATTLE_TYPE, BATTLE_TYPES, out battle_type))
        {
            return null;
        }

        BattleResult result = BattleResult.Invalid;
        // Unlike battle_type, the result is read with no lookup table.
        if (!is_clan_battle && !DictHelper.try_get_enum(data, KEY_RESULT, out result))
        {
            return null;
        }

        PlayerInfo player_1 = create_player_info(data, true, is_clan_battle);
        if(player_1 == null)
        {
            return null;
        }

        PlayerInfo player_2 = create_player_info(data, false, is_clan_battle);
        if(player_2 == null)
        {
            return null;
        }

        bool needsToken;
        // The return value is ignored, so a missing or unreadable flag does not reject the record.
        DictHelper.try_get_bool(data, KEY_NEEDS_TOKEN_TO_GET_OTHER_PROFILE, out needsToken, false);

        return new BattleInfo() 
        {
            BattleToken = battle_token, 
            BattleType = battle_type, 
            EndTime = end_time, 
            ID = id,
            Player1 = player_1,
            Player2 = player_2,
            Result = result,
            TrophyDelta = trophy_delta,
            NeedsTokenToGetOtherProfile = needsToken
        };
    }

    /// <summary>
    /// Builds one side's PlayerInfo. player_1 selects the local keys and the local no-clan emblem;
    /// otherwise the opponent keys and the enemy no-clan emblem are used. It returns null if the
    /// name, tower, trophies (outside clan battles) or cards are missing or malformed.
    /// </summary>
    private static PlayerInfo create_player_info(IDictionary data, bool player_1, bool is_clan_battle)
    {
        string name_key;
        string clan_icon_key;
        ClanEmblem default_clan_emblem;
        string tower_key;
        string trohpies_key;
        string cards_key;
        string clan_name_key;

        if (player_1)
        {
            name_key = KEY_PLAYER_NAME;
            clan_icon_key = KEY_CLAN_ICON_ID;
            default_clan_emblem = ClanManager.CLAN_EMBLEM_NO_CLAN_LOCAL;
            tower_key = KEY_TOWER;
            trohpies_key = KEY_TROPHIES;
            cards_key = KEY_CARDS;
            clan_name_key = KEY_CLAN_NAME;
        }
        else
        {
            name_key = KEY_OPPONENT_NAME;
            clan_icon_key = KEY_OPPONENT_CLAN_ICON_ID;
            default_clan_emblem = ClanManager.CLAN_EMBLEM_NO_CLAN_ENEMY;
            tower_key = KEY_OPPONENT_TOWER;
            trohpies_key = KEY_OPPONENT_TROPHIES;
            cards_key = KEY_OPPONENT_CARDS;
            clan_name_key = KEY_OPPONENT_CLAN_NAME;
        }

        string full_name;
        if (!DictHelper.try_get_object(data, name_key, out full_name))
        {
            return null;
        }

        // The name field must hold name and tag joined by '#', and it is split at the first '#'.
        // "Player#ABC" gives Name "Player" and Tag "ABC", and a value with no '#' rejects the
        // whole record.
        int tag_index = full_name.IndexOf("#");
        if(tag_index == -1)
        {
            return null;
        }

        string name = full_name.Substring(0, tag_index);
        string tag = full_name.Substring(tag_index + 1);

        string clan_emblem_id;
        ClanEmblem clan_emblem;
        // A missing emblem id and one that emblem_from_id reports as invalid both fall back to
        // this side's no-clan emblem.
        if (DictHelper.try_get_object(data, clan_icon_key, out clan_emblem_id, is_clan_battle))
        {
            clan_emblem = MonoBehaviourSingleton<ClanManager>.Instance.emblem_from_id(clan_emblem_id);
            if (clan_emblem == ClanManager.CLAN_EMBLEM_INVALID)
            {
                clan_emblem = default_clan_emblem;
            }
        }
        else
        {
            clan_emblem = default_clan_emblem;
        }

        int tower;
        if (!DictHelper.try_get_int(data, tower_key, out tower))
        {
            return null;
        }

        int trophies = 0;
        if (!is_clan_battle && !DictHelper.try_get_int(data, trohpies_key, out trophies))
        {
            return null;
        }

        object cards_list;
        if (!DictHelper.try_get_object(data, cards_key, out cards_list))
        {
            return null;
        }

        // The cards value is expected as a JSON text string, and a non-string becomes null through
        // the cast. Anything that does not come back from decode_json as a list rejects the
        // record.
        IList cards = JSONUtility.decode_json(cards_list as string, false) as IList;
        if(cards == null)
        {
            return null;
        }

        Deck deck = new Deck();
        deck.apply_data(cards, -1, null);

        string clan_name;
        // Clan name is optional and its result is ignored, so ClanName may be null.
        DictHelper.try_get_object(data, clan_name_key, out clan_name, false);

        return new PlayerInfo()
        {
            ClanName = clan_name,
            ClanEmblem = clan_emblem,
            Deck = deck,
            Name = name,
            Tag = tag,
            TowerHP = tower,
            Trophies = trophies
        };
    }
}
