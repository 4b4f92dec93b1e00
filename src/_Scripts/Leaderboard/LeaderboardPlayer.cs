/*
 * Builds one player row of the leaderboard from a server dictionary, with the numeric rank as sort
 * weight. Every path through the constructor assigns a clan emblem. That is the clan's own emblem
 * when one resolves; otherwise it is a no-clan emblem, which differs between the local player and
 * everyone else.
 */
using System.Collections;

public class LeaderboardPlayer: ISortable
{
  private const string KEY_CLAN_NAME = "clan_name";
  private const string KEY_CLAN_ICON = "clan_icon";
  private const string KEY_DISPLAY_NAME = "display_name";
  private const string KEY_PLAYER_TAG = "player_tag";
  private const string KEY_RANK = "rank";
  private const string KEY_TROPHIES = "trophies";

  private ClanEmblem m_clan_emblem;

  public string ClanName { get; private set; }

  public string PlayerName { get; private set; }

  public string PlayerTag { get; private set; }

  public string DisplayRank { get; private set; }

  public int Rank { get; private set; }

  public int TrophyCount { get; private set; }

  public ClanEmblem ClanEmblem
  {
    get { return m_clan_emblem; }
  }

  public LeaderboardPlayer(IDictionary data)
  {
    // clan_icon is not required here. If any of the other five keys is missing, the row gets the
    // invalid emblem and default values.
    if (!DictHelper.contains_all_keys(
      data,
      KEY_RANK,
      KEY_DISPLAY_NAME,
      KEY_CLAN_NAME,
      KEY_TROPHIES,
      KEY_PLAYER_TAG))
    {
      m_clan_emblem = ClanManager.CLAN_EMBLEM_INVALID;
      return;
    }

    // The rank is kept as text for display. A value that is not an integer, such as "100+", gets
    // int.MaxValue as its numeric rank, the largest sort weight possible.
    DisplayRank = data[KEY_RANK].ToString();
    int rank;
    if (!int.TryParse(DisplayRank, out rank))
    {
      rank = int.MaxValue;
    }

    this.Rank = rank;
    this.PlayerName = data[KEY_DISPLAY_NAME] as string;
    this.ClanName = data[KEY_CLAN_NAME] as string;
    this.TrophyCount = System.Convert.ToInt32(data[KEY_TROPHIES]);
    this.PlayerTag = data[KEY_PLAYER_TAG] as string;

    string emblem_id;
    if (DictHelper.try_get_object<string>(data, KEY_CLAN_ICON, out emblem_id, false))
    {
      m_clan_emblem = MonoBehaviourSingleton<ClanManager>.Instance.emblem_from_id(emblem_id);
    }
    else
    {
      m_clan_emblem = ClanManager.CLAN_EMBLEM_INVALID;
    }

    // Covers both a missing clan_icon and an id that resolves to the invalid emblem. The player's
    // tag is compared with the local profile's tag to pick the no-clan variant.
    if (m_clan_emblem == ClanManager.CLAN_EMBLEM_INVALID)
    {
      if (PlayerTag == Main.PlayerProfileManager.LocalProfile.Tag)
      {
        m_clan_emblem = ClanManager.CLAN_EMBLEM_NO_CLAN_LOCAL;
      }
      else
      {
        m_clan_emblem = ClanManager.CLAN_EMBLEM_NO_CLAN_ENEMY;
      }
    }
  }

  public string DisplayName
  {
    get { return PlayerName; }
  }

  public string ObjectName
  {
    get { return PlayerName; }
  }

  public int SortWeight
  {
    get { return Rank; }
  }
}
