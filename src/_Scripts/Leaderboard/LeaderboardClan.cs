/*
 * Builds one clan row of the leaderboard from a server dictionary and exposes it through
 * ISortable. The rank is the sort weight, and the clan name serves as both display name and object
 * name. The emblem is resolved once, at construction, through ClanManager's emblem_from_id.
 */
using System;
using System.Collections;

public class LeaderboardClan: ISortable
{
  private const string KEY_CLAN_ICON = "clan_icon";
  private const string KEY_CLAN_NAME = "clan_name";
  private const string KEY_CLAN_TAG = "clan_tag";
  private const string KEY_MEMBER_COUNT = "member_count";
  private const string KEY_RANK = "rank";
  private const string KEY_CLAN_SCORE = "clan_score";

  public LeaderboardClan(IDictionary data)
  {
    // All six keys must be present. Otherwise the constructor returns early and every property
    // keeps its default: null strings and emblem, and zero rank, score and member count.
    if (!DictHelper.contains_all_keys(
      data,
      KEY_RANK,
      KEY_CLAN_NAME,
      KEY_CLAN_ICON,
      KEY_MEMBER_COUNT,
      KEY_CLAN_SCORE,
      KEY_CLAN_TAG))
    {
      return;
    }

    this.Rank = Convert.ToInt32(data[KEY_RANK]);
    this.ClanName = data[KEY_CLAN_NAME] as string;
    string emblem_id = data[KEY_CLAN_ICON] as string;
    ClanEmblem = MonoBehaviourSingleton<ClanManager>.Instance.emblem_from_id(emblem_id);
    this.ClanMemberCount = Convert.ToInt32(data[KEY_MEMBER_COUNT]);
    this.ClanScore = Convert.ToInt32(data[KEY_CLAN_SCORE]);
    this.ClanTag = data[KEY_CLAN_TAG] as string;
  }

  public ClanEmblem ClanEmblem { get; private set; }

  public int ClanMemberCount { get; private set; }

  public string ClanName { get; private set; }

  public string ClanTag { get; private set; }

  public int ClanScore { get; private set; }

  public int Rank { get; private set; }

  public string DisplayName
  {
    get { return ClanName; }
  }

  public string ObjectName
  {
    get { return ClanName; }
  }

  public int SortWeight
  {
    get { return Rank; }
  }
}
