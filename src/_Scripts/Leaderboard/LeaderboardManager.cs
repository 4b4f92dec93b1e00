/*
 * Fetches the leaderboards from the server and keeps four arrays: global clans, local clans,
 * global players and local players. refresh_data sends the request. Its callback checks that all
 * four list keys are in the response, then set_data rebuilds every array and raises
 * on_leaderboard_data_set_event. Until a response has been set, all four arrays are null.
 */
using System;
using System.Collections;

public class LeaderboardManager: MonoBehaviourSingleton<LeaderboardManager>
{
  /// <summary>
  /// Static, so listeners can subscribe without holding the instance. It is raised only after all
  /// four arrays have been replaced.
  /// </summary>
  public static event Action on_leaderboard_data_set_event;

  private const string KEY_CLANS_GLOBAL = "clans_global";
  private const string KEY_CLANS_LOCAL = "clans_local";
  private const string KEY_PLAYERS_GLOBAL = "players_global";
  private const string KEY_PLAYERS_LOCAL = "players_local";

  public LeaderboardClan[] GlobalClans { get; private set; }

  public LeaderboardClan[] LocalClans { get; private set; }

  public LeaderboardPlayer[] GlobalPlayers { get; private set; }

  public LeaderboardPlayer[] LocalPlayers { get; private set; }

  public void refresh_data()
  {
    // The request has no payload; the result arrives later in on_leaderboards_get_list_result.
    RESTfulServerCallManager.send(
      RESTfulActionType.LeaderboardsGetList,
      null,
      on_leaderboards_get_list_result);
  }

  private void set_data(IDictionary data)
  {
    // Each list entry becomes one object at the same index. An entry missing required keys still
    // yields an object, holding default values.
    IList clans_global_dictionary = data[KEY_CLANS_GLOBAL] as IList;
    GlobalClans = new LeaderboardClan[clans_global_dictionary.Count];
    for (int i = 0; i < clans_global_dictionary.Count; ++i)
    {
      GlobalClans[i] = new LeaderboardClan(clans_global_dictionary[i] as IDictionary);
    }

    IList players_global_dictionary = data[KEY_PLAYERS_GLOBAL] as IList;
    GlobalPlayers = new LeaderboardPlayer[players_global_dictionary.Count];
    for (int i = 0; i < players_global_dictionary.Count; ++i)
    {
      GlobalPlayers[i] = new LeaderboardPlayer(players_global_dictionary[i] as IDictionary);
    }

    IList clans_local_dictionary = data[KEY_CLANS_LOCAL] as IList;
    LocalClans = new LeaderboardClan[clans_local_dictionary.Count];
    for (int i = 0; i < clans_local_dictionary.Count; ++i)
    {
      LocalClans[i] = new LeaderboardClan(clans_local_dictionary[i] as IDictionary);
    }

    IList players_local_dictionary = data[KEY_PLAYERS_LOCAL] as IList;
    LocalPlayers = new LeaderboardPlayer[players_local_dictionary.Count];
    for (int i = 0; i < players_local_dictionary.Count; ++i)
    {
      LocalPlayers[i] = new LeaderboardPlayer(players_local_dictionary[i] as IDictionary);
    }

    // Checked for null because an event with no subscribers is null, and invoking it would throw.
    if (LeaderboardManager.on_leaderboard_data_set_event != null)
    {
      on_leaderboard_data_set_event();
    }
  }

  private void on_leaderboards_get_list_result(object obj)
  {
    RESTfulServerCallBase rsc = obj as RESTfulServerCallBase;

    // If validation fails, the previous arrays stay as they were and no event fires.
    if (!RESTfulServerCallManager.validate_response(
      rsc,
      KEY_CLANS_GLOBAL,
      KEY_CLANS_LOCAL,
      KEY_PLAYERS_GLOBAL,
      KEY_PLAYERS_LOCAL))
    {
      return;
    }

    set_data(rsc.ResponseData);
  }

  private void Awake()
  {
    // Registers this component as the singleton instance when Unity wakes it.
    Instance = this;
  }
}
