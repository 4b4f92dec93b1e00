/*
 * Tracks which tutorials the player has completed or skipped, and drives the tutorial UI (current
 * tutorial, arrow, trail, guide character, card overlay) from that record. load reads locally
 * saved event ids and asks the server for completion flags and the ordered battle tutorial script
 * ids. on_get_tutorial_complete_result pairs those ids with BATTLE_TUTORIALS by position, fills
 * m_tutorial_complete_table, starts the heartbeat and raises on_loaded_event. Skip, reset and
 * completion paths change that table and push it to the server, and a failed push is resent once
 * more before server data is reloaded. Listeners attached in setup and detached in shutdown feed
 * in battle and tutorial events, and shutdown clears state so load can run again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

public class TutorialManager : MonoBehaviourSingleton<TutorialManager>, IServerDataManager
{
  public const float MANUAL_DISMISS_DELAY = 1.0f;
  public const string KEY_CHESTS = "chests";
  public const string KEY_ITEMS = "items";
  public const string KEY_FTUE = "ftue";
  public const string KEY_PREVIOUSLY_COMPLETE = "PreviouslyCompleted";
  public const string KEY_REWARDS = "rewards";
  public const string KEY_TUTORIALS_COMPLETE_AWARD = "TutorialManager::TutorialsCompleteAward";
  public const string KEY_TUTORIAL_SCRIPTS = "tutorial_scripts";
  public const string SAVE_KEY_TUTORIAL_EVENTS_SHOWN = "TutorialEventsShown";
  public const string SAVE_KEY_TUTORIAL_EVENT_PREFIX = "TutorialEvent::";
  public const string SAVE_KEY_TUTORIAL_PREFIX = "TutorialManager::";
  public const string SKIPPED_SUFFIX = "Skipped";
  const float HEARTBEAT_POLL_RATE = 1.0f;
  const int MAX_COMPLETE_SEND_ATTEMPTS = 2;
  const float POPUP_BUFFER = 0.5f;
  const float TRAIL_Z_OFFSET = 0.1f;

  /// <summary>
  /// Maps the active player to the one-letter code used inside battle tutorial step ids; Invalid
  /// maps to an empty string, so pre-game steps carry no player letter.
  /// </summary>
  static readonly Dictionary<BattlePlayerType, string> ACTIVE_PLAYER_CODE = new Dictionary<BattlePlayerType, string>()
  {
    {BattlePlayerType.Invalid, string.Empty},
    {BattlePlayerType.Enemy, "E"},
    {BattlePlayerType.Local, "L"},
  };

  // these are in the order we expect them to be in the server's tutorial script list
  static readonly Type[] BATTLE_TUTORIALS = new Type[]
  {
    typeof(TutorialBattle01),
    typeof(TutorialBattle02),
    typeof(TutorialBattle03),
    typeof(TutorialBattle04),
    typeof(TutorialBattle05),
    typeof(TutorialBattle06),
  };

  [SerializeField] Vector2 m_battle_prompt_offset_card = Vector3.zero;
  [SerializeField] Vector2 m_battle_prompt_offset_mana_coin = Vector3.zero;
  [SerializeField] Vector2 m_battle_prompt_offset_tile = Vector3.zero;
  [SerializeField] TutorialArrow m_arrow_prefab;
  [SerializeField] PlaySoundData m_play_sound_character_dismiss;
  [SerializeField] PlaySoundData m_play_sound_character_show;
  [SerializeField] ResourceID m_card_overlay_id;
  [SerializeField] CharacterDefinition[] m_characters;
  [SerializeField] CharacterPositionInfo[] m_character_positions;
  [SerializeField] LineRenderer m_trail;
  [SerializeField] float m_trail_texture_scale = 1.0f;
  [SerializeField] Transform m_tutorials_root;

  /// <summary>
  /// Single arrow instance, created on first show_arrow and reused afterwards; when a tutorial is
  /// dismissed it is hidden and parked under m_tutorials_root.
  /// </summary>
  TutorialArrow m_arrow;
  WidgetTutorialCharacter m_character;
  /// <summary>
  /// Pending auto-dismiss coroutine for the guide character; dismiss_character stops it so that an
  /// old timer cannot remove a newer character.
  /// </summary>
  Coroutine m_coroutine_dismiss_character;
  WidgetTutorialHudBottom m_widget_tutorial_hud_buttom;

  /// <summary>
  /// Tutorial key to server script id, filled only for battle tutorial slots whose id was a
  /// non-empty string.
  /// </summary>
  Dictionary<string, string> m_battle_tutorial_ids = new Dictionary<string, string>();
  /// <summary>
  /// Type to key cache used by get_tutorial_key(Type); it is not cleared in shutdown, because a key
  /// depends only on the type.
  /// </summary>
  Dictionary<Type, string> m_tutorial_base_type_to_tutorial_key = new Dictionary<Type, string>();
  /// <summary>
  /// Holds every flag that gets synced: completion flags, the matching Skipped flags,
  /// previously-completed step flags, tutorial event flags and the completion award flag.
  /// set_tutorial_complete and set_previously_completed_step send the entire table.
  /// </summary>
  Dictionary<string, bool> m_tutorial_complete_table = new Dictionary<string, bool>();
  /// <summary>
  /// Ids of tutorial events already shown, kept in local save data rather than on the server.
  /// </summary>
  List<string> m_tutorial_event_ids_shown = new List<string>();
  /// <summary>
  /// Counts forced moves within the current turn and is reset to zero at battle init and at each
  /// turn start, so it numbers the steps in build_battle_tutorial_step_id.
  /// </summary>
  int m_tutorial_battle_step;

  public event Action<IServerDataManager, bool> on_loaded_event;

  public static event Action on_tutorial_set_previously_completed_step_event;
  public static event Action on_tutorial_heartbeat_event;

  public static event Action<Type> on_tutorial_skip_event;

  /// <summary>
  /// With these attributes, calls to this method are removed from builds unless DEBUG or
  /// UNITY_EDITOR is defined.
  /// </summary>
  [Conditional("DEBUG")]
  [Conditional("UNITY_EDITOR")]
  public void debug_toggle_all_tutorials(bool value)
  {
    Dictionary<string, object> dict = new Dictionary<string, object>();
    Dictionary<string, object> items = new Dictionary<string, object>();
    // Finds every concrete TutorialBase subclass in the assembly that holds TutorialBase, so each
    // tutorial gets toggled without keeping a separate list.
    List<Type> tutorial_types = Assembly.GetAssembly( typeof(TutorialBase) ).GetTypes().Where(
      t => t != typeof(TutorialBase) && typeof(TutorialBase).IsAssignableFrom(t) && !t.IsAbstract
      ).ToList();
    foreach(Type tutorial in tutorial_types)
    {
      string key = get_tutorial_key(tutorial);
      bool is_complete = false;
      // When marking complete, tutorials that are already complete are left untouched, so no skip
      // event fires for them; when clearing, every type is processed.
      if (value && m_tutorial_complete_table.TryGetValue(key, out is_complete) && is_complete == true)
      {
        continue;
      }

      // battle tutorials without a known tutorial id are left alone
      if (typeof(TutorialBattleBase).IsAssignableFrom(tutorial))
      {
        if (!m_battle_tutorial_ids.ContainsKey(key))
        {
          continue;
        }
      }

      // Both the completion flag and the Skipped flag take the same value, so a debug completion
      // counts as skipped and is left out of get_num_beaten_battle_tutorials.
      m_tutorial_complete_table[key] = value;
      items[key] = value;
      string key_skipped = key + SKIPPED_SUFFIX;
      m_tutorial_complete_table[key_skipped] = value;
      items[key_skipped] = value;
      if (value && on_tutorial_skip_event != null)
      {
        on_tutorial_skip_event(tutorial);
      }
    }

    // Only the changed entries go to the server here, not the whole table.
    dict[KEY_ITEMS] = JSONUtility.encode_json(items);
    RESTfulServerCallManager.send(RESTfulActionType.FtueToggle, dict, on_debug_toggle_all_tutorials_result);

    // Battle tutorials stay open because the battle still relies on them; any other open tutorial
    // is closed now that its flag may have changed.
    if (CurrentTutorial != null && ! (CurrentTutorial is TutorialBattleBase))
    {
      CurrentTutorial.dismiss();
    }
  }

  [Conditional("DEBUG")]
  [Conditional("UNITY_EDITOR")]
  public void debug_toggle_tutorial<T>(bool value) where T : TutorialBase
  {
    if (value)
    {
      // Debug toggling goes through the normal skip and reset paths, so their linked tutorials
      // (battle intro, multiplayer unlock) follow as well.
      skip_tutorial<T>();
    }
    else
    {
      reset_tutorial<T>();
    }
  }

  public void setup()
  {
    // Only attaches listeners; server data is requested by load.
    add_listeners();
  }

  public void load()
  {
    // Once IsSetup is true, load does nothing until shutdown clears it.
    if (IsSetup || !IsReadyToLoad)
    {
      return;
    }

    // Shown event ids are restored from local save before the server request, so they are
    // available even if that request fails.
    string string_tutorial_events_shown = SaveSystem.get_string(SAVE_KEY_TUTORIAL_EVENTS_SHOWN, string.Empty);
    if (!string.IsNullOrEmpty(string_tutorial_events_shown))
    {
      List<object> tutorial_event_ids_shown = string_tutorial_events_shown.list_from_json();
      for (int i = 0; i < tutorial_event_ids_shown.Count; ++i)
      {
        string tutorial_event_id_shown = tutorial_event_ids_shown[i] as string;
        if (!string.IsNullOrEmpty(tutorial_event_id_shown))
        {
          m_tutorial_event_ids_shown.Add(tutorial_event_id_shown);
        }
      }
    }

    // The result arrives in on_get_tutorial_complete_result, which is where IsSetup is set and
    // on_loaded_event is raised.
    RESTfulServerCallManager.send(RESTfulActionType.FtueGetNpgp, null, on_get_tutorial_complete_result);
  }

  /// <summary>
  /// Tears down UI and state in reverse of load; IsSetup is cleared so that a later load runs
  /// again.
  /// </summary>
  public void shutdown()
  {
    remove_listeners();
    MonoBehaviourSingleton<UIPrefabReferences>.Instance.unregister_tutorials();

    dismiss_arrow();
    if (m_character != null)
    {
      m_character.return_to_pool();
      m_character = null;
    }

    if (CurrentTutorial != null)
    {
      CurrentTutorial.dismiss();
    }

    // This stops the heartbeat and any auto-dismiss coroutine; the stored handle is cleared too,
    // so dismiss_character does not stop a dead coroutine.
    StopAllCoroutines();
    m_coroutine_dismiss_character = null;

    IsSetup = false;
    // Cleared so the next load can pick up the reward again, since on_get_tutorial_complete_result
    // only sets it while it is null.
    TutorialReward = null;

    m_battle_tutorial_ids.Clear();
    m_tutorial_complete_table.Clear();
    m_tutorial_event_ids_shown.Clear();
  }

  /// <summary>
  /// Builds the id for a forced-move step. For example, TutorialID "abc", Round 0, a local active
  /// player and step 2 give "abc_turn1L_step2_" followed by the forced move name. Round -1 gives
  /// "abc_turn0_step…", with no player letter.
  /// </summary>
  public string build_battle_tutorial_step_id(BattleTutorial battle)
  {
    BattlePlayerType active_player_type_id = battle.PlayerActive != null ?
      battle.PlayerActive.BattlePlayerType :
      BattlePlayerType.Invalid;
    if (battle.Round < 0)
    {
      // pre-game triggers are on the turn of the player who is going to go first,
      // but we are on turn -1, so the player_active is not going to be correct
      active_player_type_id = BattlePlayerType.Invalid;
    }
    ForcedMoveType forced_move_type = battle.ForcedMove != null ?
      battle.ForcedMove.MoveType :
      ForcedMoveType.Invalid;
    string forced_move = EnumCache.FORCED_MOVE_TYPE[forced_move_type];
    string short_active_player_type_id = ACTIVE_PLAYER_CODE[active_player_type_id];

    return string.Format("{0}_turn{1}{2}_step{3}_{4}",
      battle.TutorialID,
      battle.Round+1,
      short_active_player_type_id,
      m_tutorial_battle_step,
      forced_move
      );
  }

  /// <summary>
  /// The resource is moved under the tutorials root at once, then returned to its pool after delay
  /// seconds; the timer runs on this manager, so shutdown's StopAllCoroutines can cancel it,
  /// depending on how wait_to_call schedules it.
  /// </summary>
  public void return_to_pool(ResourceBase resource, float delay)
  {
    if (resource != null)
    {
      resource.transform.parent = m_tutorials_root;
      GameHelper.wait_to_call(this, () =>
      {
        resource.return_to_pool();
      },
        delay);
    }
  }

  /// <summary>
  /// Marks one battle tutorial complete and skipped. Nothing is sent if it is already complete.
  /// Only the two changed entries are sent, and the reply is handled like a bulk skip.
  /// </summary>
  public void skip_battle_tutorial(TutorialBattleBase tutorial)
  {
    Dictionary<string, object> dict = new Dictionary<string, object>();
    Dictionary<string, object> items = new Dictionary<string, object>();
    Type tutorial_type = tutorial.GetType();
    string key = get_tutorial_key(tutorial);
    bool is_complete = false;
    if (m_tutorial_complete_table.TryGetValue(key, out is_complete) && is_complete == true)
    {
      return;
    }
    m_tutorial_complete_table[key] = true;
    items[key] = true;

    string key_skipped = key + SKIPPED_SUFFIX;
    m_tutorial_complete_table[key_skipped] = true;
    items[key_skipped] = true;

    if (on_tutorial_skip_event != null)
    {
      on_tutorial_skip_event(tutorial_type);
    }

    dict[KEY_ITEMS] = JSONUtility.encode_json(items);
    RESTfulServerCallManager.send(RESTfulActionType.FtueToggle, dict, on_skip_battle_tutorials_result);
  }

  /// <summary>
  /// Marks every server-backed battle tutorial that is not yet complete as complete and skipped,
  /// raising on_tutorial_skip_event for each, then sends those entries in one FtueToggle call.
  /// </summary>
  public void skip_battle_tutorials()
  {
    Dictionary<string, object> dict = new Dictionary<string, object>();
    Dictionary<string, object> items = new Dictionary<string, object>();

    if (BattleTutorialCount == 0)
    {
      return;
    }

    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      Type tutorial_type = BATTLE_TUTORIALS[i];
      string key = get_tutorial_key(tutorial_type);
      bool is_complete = false;
      if (m_tutorial_complete_table.TryGetValue(key, out is_complete) && is_complete == true)
      {
        continue;
      }
      m_tutorial_complete_table[key] = true;
      items[key] = true;

      string key_skipped = key + SKIPPED_SUFFIX;
      m_tutorial_complete_table[key_skipped] = true;
      items[key_skipped] = true;

      if (on_tutorial_skip_event != null)
      {
        on_tutorial_skip_event(tutorial_type);
      }
    }

    dict[KEY_ITEMS] = JSONUtility.encode_json(items);
    RESTfulServerCallManager.send(RESTfulActionType.FtueToggle, dict, on_skip_battle_tutorials_result);
  }

  /// <summary>
  /// Set from the server's script list as the smaller of BATTLE_TUTORIALS.Length and the list
  /// length, so it is 0 before load completes.
  /// </summary>
  public int BattleTutorialCount { get; private set; }
  /// <summary>
  /// Snapshot taken once the server flags are merged in, so it does not change as tutorials are
  /// completed later in the session.
  /// </summary>
  public int NumCompletedBattleTutorialsAtStartup { get; private set; }

  public bool IsSetup { get; private set; }
  public TutorialBase CurrentTutorial { get; private set; }
  public PlayerResourceChangeData TutorialReward { get; private set; }

  /// <summary>
  /// These static offset getters read through Instance, so they need the singleton's Awake to have
  /// run.
  /// </summary>
  public static Vector2 BattlePromptOffsetCard
  {
    get
    {
      return Instance.m_battle_prompt_offset_card;
    }
  }

  public static Vector2 BattlePromptOffsetManaCoin
  {
    get
    {
      return Instance.m_battle_prompt_offset_mana_coin;
    }
  }

  public static Vector2 BattlePromptOffsetTile
  {
    get
    {
      return Instance.m_battle_prompt_offset_tile;
    }
  }

  public WidgetTutorialCharacter Character
  {
    get
    {
      return m_character;
    }
  }

  /// <summary>
  /// The last battle tutorial the server gave a slot for; for example, BattleTutorialCount 4 gives
  /// TutorialBattle04. It is null when the computed index is not valid, as when the count is 0.
  /// </summary>
  public Type FinalTutorialBattle
  {
    get
    {
      int index = BattleTutorialCount - 1;
      return BATTLE_TUTORIALS.is_index_valid(index) ? BATTLE_TUTORIALS[index] : null;
    }
  }

  /// <summary>
  /// Two lookups: the character definition whose m_name equals the TUTORIAL_CHARACTER_ART A/B
  /// value, then that definition's entry for the requested variant. A miss at either step returns
  /// null.
  /// </summary>
  public UnityEngine.Texture2D get_character_texture(TutorialCharacterVariant variant)
  {
    if (m_characters.Length < 1)
    {
      return null;
    }

    CharacterDefinition character = null;
    for (int i = 0; i < m_characters.Length; ++i)
    {
      if (m_characters[i].m_name == ABVariables.TUTORIAL_CHARACTER_ART.Value)
      {
        character = m_characters[i];
        break;
      }
    }
    if (character == null)
    {
      return null;
    }

    CharacterVariant[] variants = character.m_variants;
    CharacterVariant result = null;
    for (int i = 0; i < variants.Length; ++i)
    {
      if (variants[i].m_variant == variant)
      {
        result = variants[i];
        break;
      }
    }
    if (result == null)
    {
      return null;
    }

    return result.m_texture;
  }
  public TooltipAnchor get_tooltip_anchor(TooltipPlacement placement)
  {
    return CurrentTutorial != null ? CurrentTutorial.get_tooltip_anchor(placement) : null;
  }

  /// <summary>
  /// Busy when any tutorial or popup is showing, or when a popup was shown or dismissed less than
  /// POPUP_BUFFER seconds ago; for example, a popup dismissed at 10.0 keeps this true until 10.5.
  /// </summary>
  public bool is_ui_busy()
  {
    if (is_any_active() || MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
    {
      return true;
    }

    // keep a buffer between showing other UI and immediately
    // showing these tutorial UIs, so they don't seem "sticky"
    if (Time.time - UIBase.get_time_show<PopupBase>() < POPUP_BUFFER ||
      Time.time - UIBase.get_time_dismiss<PopupBase>() < POPUP_BUFFER)
    {
      return true;
    }

    return false;
  }

  /// <summary>
  /// Always true, so load is gated only by IsSetup.
  /// </summary>
  public bool IsReadyToLoad { get { return true; } }

  /// <summary>
  /// Maps a BATTLE_TUTORIALS index to its server script id; it is null for an out-of-range index or
  /// for a slot that had no id.
  /// </summary>
  public string get_tutorial_battle_id(int index)
  {
    if (!BATTLE_TUTORIALS.is_index_valid(index))
    {
      return null;
    }

    string key = get_tutorial_key(BATTLE_TUTORIALS[index]);
    string tutorial_id = null;
    if (!m_battle_tutorial_ids.TryGetValue(key, out tutorial_id))
    {
      return null;
    }
    return tutorial_id;
  }

  /// <summary>
  /// Returns the script id of the first battle tutorial not yet completed, in array order. It is
  /// null once multiplayer is unlocked, when every battle tutorial is complete, or when the first
  /// incomplete one has no server id; later tutorials are not tried in that last case.
  /// </summary>
  public string get_next_tutorial_battle_id()
  {
    // some accounts did not get the completed flags set for some reason, so do this first
    if (has_completed_tutorial<TutorialUnlockedMultiplayer>())
    {
      return null;
    }

    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      string key = get_tutorial_key(BATTLE_TUTORIALS[i]);
      if (!has_completed_tutorial(key))
      {
        string tutorial_id = null;
        if (m_battle_tutorial_ids.TryGetValue(key, out tutorial_id))
        {
          return tutorial_id;
        }
        return null;
      }
    }
    return null;
  }

  public int get_num_completed_battle_tutorials()
  {
    int count = 0;
    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      string key = get_tutorial_key(BATTLE_TUTORIALS[i]);
      if (has_completed_tutorial(key))
      {
        ++count;
      }
    }
    return count;
  }

  /// <summary>
  /// Counts battle tutorials that are complete and not skipped, so skipped ones count toward
  /// get_num_completed_battle_tutorials but not here.
  /// </summary>
  public int get_num_beaten_battle_tutorials()
  {
    int count = 0;
    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      string key = get_tutorial_key(BATTLE_TUTORIALS[i]);
      if (has_completed_tutorial(key) && !has_skipped_tutorial(key))
      {
        ++count;
      }
    }
    return count;
  }

  public string get_tutorial_battle_id<T>() where T : TutorialBattleBase
  {
    string key = get_tutorial_key<T>();
    string tutorial_id = null;
    if (m_battle_tutorial_ids.TryGetValue(key, out tutorial_id))
    {
      return tutorial_id;
    }
    return null;
  }

  /// <summary>
  /// Reverse lookup from script id to array position: first the key holding that id, then that
  /// key's index. Returns -1 when the id is unknown or its slot lies beyond BattleTutorialCount.
  /// </summary>
  public int get_tutorial_battle_index(string tutorial_id)
  {
    string key = null;
    foreach (var kvp in m_battle_tutorial_ids)
    {
      if (kvp.Value == tutorial_id)
      {
        key = kvp.Key;
        break;
      }
    }
    if (string.IsNullOrEmpty(key))
    {
      return -1;
    }

    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      if (get_tutorial_key(BATTLE_TUTORIALS[i]) == key)
      {
        return i;
      }
    }
    return -1;
  }

  /// <summary>
  /// A missing key counts as not completed.
  /// </summary>
  bool has_completed_tutorial(string key)
  {
    bool is_complete = false;
    m_tutorial_complete_table.TryGetValue(key, out is_complete);
    return is_complete;
  }

  public bool has_completed_tutorial(Type tutorial)
  {
    return has_completed_tutorial(get_tutorial_key(tutorial));
  }

  public bool has_completed_tutorial(int index)
  {
    if (BATTLE_TUTORIALS.is_index_valid(index))
    {
      return has_completed_tutorial(BATTLE_TUTORIALS[index]);
    }
    return false;
  }

  public bool has_completed_tutorial(TutorialBase tutorial)
  {
    return has_completed_tutorial(get_tutorial_key(tutorial));
  }

  /// <summary>
  /// T counts as completed only when U is also completed; otherwise this query clears T's flag and
  /// sends the table, so calling it can change server state.
  /// </summary>
  public bool has_completed_tutorial<T, U>() where T : TutorialBase where U : TutorialBase
  {
    // a practice tutorial being in complete dict doesn't mean much if practice is locked
    if (!has_completed_tutorial<U>())
    {
      // clear out the progress so this does not cause bugs later
      set_tutorial_complete(get_tutorial_key<T>(), false, false);
      return false;
    }
    return has_completed_tutorial<T>();
  }

  public bool has_completed_tutorial<T>() where T : TutorialBase
  {
    return has_completed_tutorial(get_tutorial_key<T>());
  }

  /// <summary>
  /// Reads the flags written by update_tutorial_events under the event prefix.
  /// </summary>
  public bool has_completed_tutorial_event(string tutorial_event_id)
  {
    bool is_complete = false;
    string save_key = "TutorialEvent::" + tutorial_event_id;
    m_tutorial_complete_table.TryGetValue(save_key, out is_complete);
    return is_complete;
  }

  /// <summary>
  /// tutorial_key here is a step id from build_battle_tutorial_step_id, wrapped by
  /// get_previously_complete_key.
  /// </summary>
  public bool has_previously_completed_step(string tutorial_key)
  {
    bool is_complete = false;
    string save_key = get_previously_complete_key(tutorial_key);
    m_tutorial_complete_table.TryGetValue(save_key, out is_complete);
    return is_complete;
  }

  /// <summary>
  /// The Skipped flag is stored under the tutorial key plus SKIPPED_SUFFIX.
  /// </summary>
  bool has_skipped_tutorial(string key)
  {
    key += SKIPPED_SUFFIX;
    bool is_skipped = false;
    m_tutorial_complete_table.TryGetValue(key, out is_skipped);
    return is_skipped;
  }

  public bool has_skipped_tutorial(Type tutorial)
  {
    return has_skipped_tutorial(get_tutorial_key(tutorial));
  }

  public bool has_skipped_tutorial(int index)
  {
    if (BATTLE_TUTORIALS.is_index_valid(index))
    {
      return has_skipped_tutorial(BATTLE_TUTORIALS[index]);
    }
    return false;
  }

  public bool has_skipped_tutorial(TutorialBase tutorial)
  {
    return has_skipped_tutorial(get_tutorial_key(tutorial));
  }

  public bool has_skipped_tutorial<T>() where T : TutorialBase
  {
    return has_skipped_tutorial(get_tutorial_key<T>());
  }

  /// <summary>
  /// Only a completed tutorial is reset; the flag and its Skipped flag are cleared, and then the
  /// type's static register method is called again.
  /// </summary>
  public void reset_tutorial(TutorialBase tutorial)
  {
    if (!has_completed_tutorial(tutorial))
    {
      return;
    }
    set_tutorial_complete(get_tutorial_key(tutorial), false, false);
    register_tutorial(tutorial.GetType());
  }

  /// <summary>
  /// The battle intro is reset before the completion check, so resetting TutorialBattle01 resets
  /// the intro even when battle 1 itself was never completed.
  /// </summary>
  public void reset_tutorial<T>() where T : TutorialBase
  {
    // resetting the first battle tutorial also resets the battle intro
    if (typeof(T) == typeof(TutorialBattle01))
    {
      reset_tutorial<TutorialBattleIntro>();
    }

    if (!has_completed_tutorial<T>())
    {
      return;
    }

    // Resetting any battle tutorial also relocks multiplayer, since TutorialUnlockedMultiplayer is
    // cleared first.
    if (typeof(TutorialBattleBase).IsAssignableFrom(typeof(T)))
    {
      reset_tutorial<TutorialUnlockedMultiplayer>();
    }

    set_tutorial_complete(get_tutorial_key<T>(), false, false);
    register_tutorial(typeof(T));
  }

  /// <summary>
  /// Marks the tutorial complete and skipped; an already completed tutorial is left as is, and no
  /// skip event is raised for it.
  /// </summary>
  public void skip_tutorial(TutorialBase tutorial)
  {
    if (has_completed_tutorial(tutorial))
    {
      return;
    }

    set_tutorial_complete(get_tutorial_key(tutorial), true, true);
    if (on_tutorial_skip_event != null)
    {
      on_tutorial_skip_event(tutorial.GetType());
    }
  }

  public void skip_tutorial<T>() where T : TutorialBase
  {
    if (has_completed_tutorial<T>())
    {
      return;
    }

    // skipping the first battle tutorial also skips the battle intro
    if (typeof(T) == typeof(TutorialBattle01))
    {
      skip_tutorial<TutorialBattleIntro>();
    }

    set_tutorial_complete(get_tutorial_key<T>(), true, true);
    if (on_tutorial_skip_event != null)
    {
      on_tutorial_skip_event(typeof(T));
    }
  }

  /// <summary>
  /// At most one tutorial is current; a request while one is showing is dropped. Battle tutorials
  /// may be shown again after completion, while other tutorials are not.
  /// </summary>
  public void show_tutorial<T>() where T : TutorialBase
  {
    if (CurrentTutorial != null && CurrentTutorial.IsShowing)
    {
      return;
    }

    if (!typeof(T).IsSubclassOf(typeof(TutorialBattleBase)) && has_completed_tutorial<T>())
    {
      return;
    }

    // CurrentTutorial is replaced before the null check, so a failed instantiate leaves it null.
    CurrentTutorial = UIPrefabReferences.instantiate<T>(true);

    if (CurrentTutorial == null)
    {
      return;
    }

    GameHelper.add_child_to_parent(CurrentTutorial.transform, m_tutorials_root);

    CurrentTutorial.show(UIShowSource.Untracked);
  }

  public bool is_any_active()
  {
    return (CurrentTutorial != null) && CurrentTutorial.IsShowing;
  }

  public TutorialBase debug_get_top_tutorial()
  {
    if (!UnityEngine.Debug.isDebugBuild)
    {
      return null;
    }
    return CurrentTutorial;
  }

  public void navigate_backwards()
  {
    if (CurrentTutorial != null)
    {
      CurrentTutorial.navigate_backwards();
    }
  }

  /// <summary>
  /// Reuses or creates the single arrow, moves it under parent, and shows it at anchor, with an
  /// optional drag target.
  /// </summary>
  public void show_arrow(Transform parent, Transform anchor,
    Transform drag_anchor = null, Vector2 offset = default(Vector2))
  {
    if (m_arrow_prefab == null || anchor == null)
    {
      return;
    }

    if (m_arrow == null)
    {
      GameObject go = UnityEngine.Object.Instantiate(m_arrow_prefab.gameObject) as GameObject;
      m_arrow = go.GetComponent<TutorialArrow>();
    }
    GameHelper.add_child_to_parent(m_arrow.transform, parent);
    m_arrow.show(anchor, drag_anchor, offset);
  }

  /// <summary>
  /// Same as the overload above, but with a press delay in place of a drag anchor.
  /// </summary>
  public void show_arrow(Transform parent, Transform anchor, float press_delay,
    Vector2 offset = default(Vector2))
  {
    if (m_arrow_prefab == null || anchor == null)
    {
      return;
    }

    if (m_arrow == null)
    {
      GameObject go = UnityEngine.Object.Instantiate(m_arrow_prefab.gameObject) as GameObject;
      m_arrow = go.GetComponent<TutorialArrow>();
    }
    GameHelper.add_child_to_parent(m_arrow.transform, parent);
    m_arrow.show(anchor, press_delay, offset);
  }

  /// <summary>
  /// Uses activeSelf, so the arrow counts as showing even when a parent is inactive.
  /// </summary>
  public bool IsArrowShowing { get { return m_arrow != null && m_arrow.gameObject.activeSelf; } }

  public void dismiss_arrow()
  {
    if (m_arrow != null)
    {
      m_arrow.dismiss();
    }
  }

  /// <summary>
  /// The line runs from the end anchor (point 0) to the start anchor (point 1), both at a fixed z
  /// so that it draws at a set depth. The texture repeats along the line in proportion to screen
  /// distance; for example, a distance of 200 with m_trail_texture_scale 0.01 gives a V scale of 2.
  /// </summary>
  public void show_trail(Transform start_anchor, Transform end_anchor)
  {
    if (m_trail == null || start_anchor == null || end_anchor == null)
    {
      return;
    }

    Vector3 start = start_anchor.screen_position();
    Vector3 end = end_anchor.screen_position();
    start.z = TRAIL_Z_OFFSET;
    end.z = TRAIL_Z_OFFSET;
    m_trail.SetPosition(1, start);
    m_trail.SetPosition(0, end);

    // Distance is measured on the raw screen positions, before z is overwritten.
    float distance = Vector3.Distance(start_anchor.screen_position(), end_anchor.screen_position());
    Vector2 texture_scale = new Vector2(1.0f, distance * m_trail_texture_scale);
    m_trail.material.SetTextureScale("_TextureMain", texture_scale);

    m_trail.enabled = true;
  }

  public void dismiss_trail()
  {
    if (m_trail != null)
    {
      m_trail.enabled = false;
    }
  }

  public List<string> TutorialEventIdsShown { get { return m_tutorial_event_ids_shown; } }

  /// <summary>
  /// The overlay is created as a child of the card's transform; a null result is returned as is.
  /// </summary>
  public WidgetCardOverlay show_card_overlay(WidgetCardBase widget_card, CardExpandSource source)
  {
    WidgetCardOverlay card_overlay = ResourceManager.create<WidgetCardOverlay>(m_card_overlay_id, widget_card.Transform, true);
    if (card_overlay != null)
    {
      card_overlay.populate(widget_card, source);
    }
    return card_overlay;
  }

  public void dismiss_character()
  {
    if (m_coroutine_dismiss_character != null)
    {
      StopCoroutine(m_coroutine_dismiss_character);
      m_coroutine_dismiss_character = null;
    }

    if (m_character != null)
    {
      m_character.return_to_pool();
      m_character = null;
      // The dismiss sound plays only when a character was actually removed.
      MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_character_dismiss);
    }
  }

  /// <summary>
  /// Uses text_override when given, else the event's "text" value. The auto-dismiss timer starts
  /// only when a character was actually created and AutoDismissDelay is positive.
  /// </summary>
  public void show_character(TutorialEventCharacter character, Transform parent, string text_override = null)
  {
    dismiss_character();
    if (character == null)
    {
      return;
    }

    string text = text_override != null ? text_override : character.get_text("text");
    show_character(character.Variant, character.CharacterPosition, character.TextPosition,
      text, parent, character.SlideIn, character.IsDismissible);
    if (m_character != null && character.AutoDismissDelay > 0)
    {
      m_coroutine_dismiss_character = StartCoroutine(auto_dismiss_character_coroutine(character.AutoDismissDelay));
    }
  }

  public void show_character(TutorialCharacterVariant character_variant,
    TutorialCharacterPosition position, TutorialCharacterTextPosition text_position,
    string text, Transform parent, bool slide_in = true, bool dismiss_on_click = false)
  {
    // Any current character is removed first, so at most one is on screen; a None variant
    // therefore just clears it.
    dismiss_character();
    if (character_variant == TutorialCharacterVariant.None)
    {
      return;
    }

    // Array.Find returns null when no position entry matches, and then no character is created.
    CharacterPositionInfo position_info = Array.Find(m_character_positions, x => x.m_position == position);
    if (position_info == null)
    {
      return;
    }

    m_character = UIPrefabReferences.instantiate<WidgetTutorialCharacter>(parent);
    if (m_character == null)
    {
      return;
    }

    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_character_show);
    m_character.populate(character_variant, text_position,
      text, position_info.m_anchor, position_info.m_offset, slide_in, dismiss_on_click);
  }

  /// <summary>
  /// A battle id counts as a training tutorial when its battle tutorial slot is already completed;
  /// for an unknown id the lookup passes -1.
  /// </summary>
  public bool is_training_tutorial(string tutorial_id)
  {
    int battle_index = get_tutorial_battle_index(tutorial_id);
    bool is_training_tutorial = has_completed_tutorial(battle_index);
    return is_training_tutorial;
  }

  /// <summary>
  /// Created lazily under the tutorials root on first access and kept afterwards.
  /// </summary>
  public WidgetTutorialHudBottom WidgetTutorialHudBottom
  {
    get
    {
      if (m_widget_tutorial_hud_buttom == null)
      {
        m_widget_tutorial_hud_buttom = UIPrefabReferences.instantiate<WidgetTutorialHudBottom>(true);
        GameHelper.add_child_to_parent(m_widget_tutorial_hud_buttom.transform, m_tutorials_root);
      }
      return m_widget_tutorial_hud_buttom;
    }
  }

  void add_listeners()
  {
    Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
    Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
    BattleManager.on_match_making_end_event += on_match_making_end_listener;
    BattleTutorial.on_battle_tutorial_force_move_complete_event += on_battle_tutorial_force_move_complete_listener;
    TutorialBattleBase.on_tutorial_event_shown_event += on_tutorial_event_shown_listener;
    TutorialBase.on_tutorial_show_event += on_tutorial_show_listener;
    TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
    TutorialBase.on_tutorial_complete_event += on_tutorial_complete_listener;
    TutorialStepBase.on_tutorial_step_dismiss_event += on_tutorial_step_dismiss_listener;
  }

  void remove_listeners()
  {
    Battle.on_battle_init_complete_event -= on_battle_init_complete_listener;
    Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
    BattleManager.on_match_making_end_event -= on_match_making_end_listener;
    BattleTutorial.on_battle_tutorial_force_move_complete_event -= on_battle_tutorial_force_move_complete_listener;
    TutorialBattleBase.on_tutorial_event_shown_event -= on_tutorial_event_shown_listener;
    TutorialBase.on_tutorial_show_event -= on_tutorial_show_listener;
    TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
    TutorialBase.on_tutorial_complete_event -= on_tutorial_complete_listener;
    TutorialStepBase.on_tutorial_step_dismiss_event -= on_tutorial_step_dismiss_listener;
  }

  /// <summary>
  /// For example, a step id "abc_turn1L_step2_X" gives
  /// "TutorialManager::abc_turn1L_step2_X::PreviouslyCompleted".
  /// </summary>
  string get_previously_complete_key(string key)
  {
    return string.Format("{0}{1}::{2}", SAVE_KEY_TUTORIAL_PREFIX, key, KEY_PREVIOUSLY_COMPLETE);
  }

  string get_tutorial_key<T>() where T : TutorialBase
  {
    string key = get_tutorial_key(typeof(T));
    return key;
  }

  /// <summary>
  /// Builds the key from the instance's ClassName, while the Type overload uses Type.ToString();
  /// the two agree only where those produce the same text.
  /// </summary>
  string get_tutorial_key(TutorialBase tutorial)
  {
    return SAVE_KEY_TUTORIAL_PREFIX + tutorial.ClassName;
  }

  /// <summary>
  /// Type.ToString() gives the full type name, so a type outside any namespace such as
  /// TutorialBattle01 yields "TutorialManager::TutorialBattle01".
  /// </summary>
  string get_tutorial_key(Type tutorial)
  {
    string key;
    if (m_tutorial_base_type_to_tutorial_key.ContainsKey(tutorial))
    {
      key = m_tutorial_base_type_to_tutorial_key[tutorial];
    }
    else
    {
      // this is a relatively slow method and it gets called a lot during
      // battle tutorials, so cache the keys
      key = SAVE_KEY_TUTORIAL_PREFIX + tutorial.ToString();
      m_tutorial_base_type_to_tutorial_key[tutorial] = key;
    }
    return key;
  }

  /// <summary>
  /// Looks for a public method named register and invokes it with no target and no arguments, which
  /// only works for a static parameterless method; if no such method exists, nothing happens.
  /// </summary>
  void register_tutorial(Type tutorial_type)
  {
    MethodInfo method = tutorial_type.GetMethod("register");
    if (method != null)
    {
      method.Invoke(null, null);
    }
  }

  /// <summary>
  /// Clears the stored handle after dismissing, so later dismiss_character calls do not try to stop
  /// a finished coroutine.
  /// </summary>
  IEnumerator auto_dismiss_character_coroutine(float delay)
  {
    yield return new WaitForSeconds(delay);
    dismiss_character();
    m_coroutine_dismiss_character = null;
    yield break;
  }

  // Just a helper poll function since we have no other poll update method.
  // Only does something if an on_tutorial_heartbeat_event subscriber exists.
  // Called all the time so don't burn clocks.
  IEnumerator heartbeat_coroutine()
  {
    // One WaitForSeconds is allocated once and reused each tick; the first event fires one second
    // after start and then about once per second until StopAllCoroutines in shutdown.
    WaitForSeconds wait = new WaitForSeconds(HEARTBEAT_POLL_RATE);
    yield return wait;
    while (true)
    {
      if (on_tutorial_heartbeat_event != null)
      {
        on_tutorial_heartbeat_event();
      }
      yield return wait;
    }
  }

  /// <summary>
  /// The listeners are notified before the flag is stored, and then the whole table is sent.
  /// </summary>
  public void set_previously_completed_step(string tutorial_key)
  {
    if (on_tutorial_set_previously_completed_step_event != null)
    {
      on_tutorial_set_previously_completed_step_event();
    }

    string key = get_previously_complete_key(tutorial_key);
    m_tutorial_complete_table[key] = true;

    Dictionary<string, object> dict = new Dictionary<string, object>();
    dict[KEY_ITEMS] = JSONUtility.encode_json(m_tutorial_complete_table);
    RESTfulServerCallManager.send(RESTfulActionType.FtueCompleted, dict, on_ftue_completed_result);
  }

  /// <summary>
  /// Stores a completion flag and its Skipped flag, then sends the whole table. It returns early
  /// only when both entries exist, the stored completion equals value and the stored Skipped flag
  /// differs from value; for example, stored true/false with value true sends nothing.
  /// </summary>
  void set_tutorial_complete(string key, bool value, bool skipped)
  {
    bool is_complete = false;
    bool is_skipped = false;
    if (m_tutorial_complete_table.TryGetValue(key, out is_complete) &&
      is_complete == value &&
      m_tutorial_complete_table.TryGetValue(key + SKIPPED_SUFFIX, out is_skipped) &&
      is_skipped != value
      )
    {
      return;
    }

    // TutorialManager::Tutorial06=true is getting set, but
    // TutorialManager::TutorialsCompleteAward remains false, so check for it
    if (value == true && key == get_tutorial_key<TutorialUnlockedMultiplayer>())
    {
      m_tutorial_complete_table[KEY_TUTORIALS_COMPLETE_AWARD] = true;
    }

    m_tutorial_complete_table[key] = value;
    m_tutorial_complete_table[key + SKIPPED_SUFFIX] = skipped;

    Dictionary<string, object> dict = new Dictionary<string, object>();
    dict[KEY_ITEMS] = JSONUtility.encode_json(m_tutorial_complete_table);
    RESTfulServerCallManager.send(RESTfulActionType.FtueCompleted, dict, on_ftue_completed_result);
  }

  /// <summary>
  /// Merges server flags into the table, converting each value with Convert.ToBoolean; existing
  /// local entries not in the reply are kept. It must run after BattleTutorialCount and the id map
  /// are set, since the startup count reads them.
  /// </summary>
  void setup_tutorial_complete_table(Dictionary<string, object> data)
  {
    IDictionary items = data[KEY_FTUE] as IDictionary;
    if (items == null)
    {
      return;
    }

    foreach (DictionaryEntry kvp in items)
    {
      m_tutorial_complete_table[kvp.Key as string] = Convert.ToBoolean(kvp.Value);
    }

    NumCompletedBattleTutorialsAtStartup = get_num_completed_battle_tutorials();
  }

  // if ALL the tutorials are complete, it doesn't mean these things are unlocked,
  // so refreshing at various times helps make sure they actually are
  void check_multiplayer_unlock_status()
  {
    if (has_completed_tutorial<TutorialUnlockedMultiplayer>())
    {
      MonoBehaviourSingleton<ProductManager>.Instance.refresh_products();
      Main.PlayerRankingManager.refresh_ranking();
      Main.PlayerProfileManager.refresh_profile();
      Main.AchievementManager.refresh_achievements();
      MonoBehaviourSingleton<ChestManager>.Instance.refresh_chests();
    }
  }

  /// <summary>
  /// Uses the bulk-skip reply handling, then registers tutorials again, because the toggle may have
  /// cleared some flags.
  /// </summary>
  void on_debug_toggle_all_tutorials_result(object obj)
  {
    on_skip_battle_tutorials_result(obj);
    MonoBehaviourSingleton<UIPrefabReferences>.Instance.register_tutorials();
    check_multiplayer_unlock_status();
  }

  /// <summary>
  /// On failure, a non-OK response is resent while SendAttempts is below
  /// MAX_COMPLETE_SEND_ATTEMPTS; otherwise server data is reloaded when it was already loaded. On
  /// success, currencies, cards and chests in the reply are applied when present, then ranking and
  /// profile are refreshed.
  /// </summary>
  void on_skip_battle_tutorials_result(object obj)
  {
    RESTfulServerCallBase response = obj as RESTfulServerCallBase;
    if (!RESTfulServerCallManager.validate_response(response))
    {
      if (response.ResponseErrorCode != RESTfulResponseCode.OK && response.SendAttempts < MAX_COMPLETE_SEND_ATTEMPTS)
      {
        RESTfulServerCallManager.resend(response);
      }
      else if (Main.IsServerDataLoaded)
      {
        Main.reload_server_data();
      }
      return;
    }

    if (response.ResponseData.ContainsKey("currencies"))
    {
      MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(response.ResponseData, PlayerResourceSource.DebugMenu);
    }

    if (response.ResponseData.ContainsKey("card_inventory"))
    {
      Main.CardManager.apply_inventory_data(response.ResponseData["card_inventory"] as IDictionary, CardInventorySource.Tutorial);
    }

    if (response.ResponseData.ContainsKey(KEY_CHESTS))
    {
      MonoBehaviourSingleton<ChestManager>.Instance.refresh_chests(response.ResponseData[KEY_CHESTS] as IDictionary);
    }

    Main.PlayerRankingManager.refresh_ranking();
    Main.PlayerProfileManager.refresh_profile();
  }

  /// <summary>
  /// Uses the same retry-then-reload rule as the skip reply; on success only the multiplayer unlock
  /// check runs.
  /// </summary>
  void on_ftue_completed_result(object obj)
  {
    RESTfulServerCallBase response = obj as RESTfulServerCallBase;
    if (!RESTfulServerCallManager.validate_response(response))
    {
      if (response.ResponseErrorCode != RESTfulResponseCode.OK && response.SendAttempts < MAX_COMPLETE_SEND_ATTEMPTS)
      {
        RESTfulServerCallManager.resend(response);
      }
      else if (Main.IsServerDataLoaded)
      {
        Main.reload_server_data();
      }
      return;
    }

    check_multiplayer_unlock_status();
  }

  /// <summary>
  /// Any failure raises on_loaded_event with false and leaves IsSetup false. This covers a failed
  /// response, a missing tutorial_scripts list and an empty list.
  /// </summary>
  void on_get_tutorial_complete_result(object obj)
  {
    RESTfulServerCallBase response = obj as RESTfulServerCallBase;
    if (!RESTfulServerCallManager.validate_response(response, KEY_FTUE))
    {
      if (on_loaded_event != null)
      {
        on_loaded_event(this, false);
      }
      return;
    }

    int coins = 0;
    IDictionary rewards_dictionary = null;
    // The award amount is read only while no reward is held, under rewards then the award key, and
    // is stored as a premium currency change.
    if (TutorialReward == null &&
      DictHelper.try_get_object(response.ResponseData, KEY_REWARDS, out rewards_dictionary, false) &&
      DictHelper.try_get_int(rewards_dictionary, TutorialManager.KEY_TUTORIALS_COMPLETE_AWARD, out coins, false)
      )
    {
      TutorialReward = new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, coins);
    }

    IList tutorial_scripts_list = null;
    if (!DictHelper.try_get_object(response.ResponseData, KEY_TUTORIAL_SCRIPTS, out tutorial_scripts_list, true))
    {
      if (on_loaded_event != null)
      {
        on_loaded_event(this, false);
      }
      return;
    }

    // For example, 8 server scripts give 6 (the array length) and 4 give 4; the value is assigned
    // before the empty check, so an empty list leaves it at 0.
    BattleTutorialCount = Mathf.Min(BATTLE_TUTORIALS.Length, tutorial_scripts_list.Count);
    if (tutorial_scripts_list.Count == 0)
    {
      if (on_loaded_event != null)
      {
        on_loaded_event(this, false);
      }
      return;
    }

    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      string tutorial_id = tutorial_scripts_list[i] as string;
      // A null or empty id leaves that slot without an entry, so the slot counts as having no id
      // in every lookup.
      if (string.IsNullOrEmpty(tutorial_id))
      {
        continue;
      }
      Type type = BATTLE_TUTORIALS[i];
      m_battle_tutorial_ids[get_tutorial_key(type)] = tutorial_id;
    }

    setup_tutorial_complete_table(response.ResponseData);

    // Tutorials are registered only after the completion flags are merged in, and IsSetup is set
    // just before listeners hear success.
    MonoBehaviourSingleton<UIPrefabReferences>.Instance.register_tutorials();
    StartCoroutine(heartbeat_coroutine());
    IsSetup = true;
    if (on_loaded_event != null)
    {
      on_loaded_event(this, true);
    }
  }

  void on_battle_init_complete_listener(Battle battle, bool is_reconnect)
  {
    m_tutorial_battle_step = 0;
  }

  void on_battle_turn_begin_listener(Battle battle, BattleEventTurnBegin turn_begin_event)
  {
    m_tutorial_battle_step = 0;
  }

  void on_match_making_end_listener(OnMatchMakingEndEventData on_match_making_end_event_data)
  {
    MatchMakingResult result = on_match_making_end_event_data.Result;
    // A successful match closes any open tutorial except battle tutorials and the battle intro.
    if (CurrentTutorial != null && !(CurrentTutorial is TutorialBattleBase) && !(CurrentTutorial is TutorialBattleIntro) && result == MatchMakingResult.Success)
    {
      CurrentTutorial.dismiss();
    }
  }

  /// <summary>
  /// Each completed forced move in a tutorial battle moves the step counter on first, so the first
  /// move of a turn is step 1, and that step id is then recorded as previously completed.
  /// </summary>
  void on_battle_tutorial_force_move_complete_listener(ForcedMove forced_move)
  {
    if (forced_move == null)
    {
      return;
    }

    BattleTutorial battle = Main.BattleManager.Battle as BattleTutorial;
    if (battle == null || !battle.HasForcedMove || battle.ForcedMove.MoveType == ForcedMoveType.Invalid)
    {
      return;
    }

    ++m_tutorial_battle_step;
    string key = build_battle_tutorial_step_id(battle);
    set_previously_completed_step(key);
  }

  /// <summary>
  /// Each shown event id is appended and the full list is saved locally as JSON.
  /// </summary>
  void on_tutorial_event_shown_listener(TutorialEvent tutorial_event)
  {
    m_tutorial_event_ids_shown.Add(tutorial_event.ID);
    SaveSystem.set_string(SAVE_KEY_TUTORIAL_EVENTS_SHOWN, m_tutorial_event_ids_shown.to_json());
  }

  void on_tutorial_show_listener(TutorialBase tutorial)
  {
  }

  /// <summary>
  /// Clears CurrentTutorial only when it is the one being dismissed, so a different current
  /// tutorial is kept. An incomplete tutorial has its register method called again.
  /// </summary>
  void on_tutorial_dismiss_listener(TutorialBase tutorial)
  {
    if (CurrentTutorial == tutorial)
    {
      CurrentTutorial = null;
    }
    if (m_arrow != null)
    {
      m_arrow.gameObject.SetActive(false);
      GameHelper.add_child_to_parent(m_arrow.transform, m_tutorials_root);
    }

    if (!has_completed_tutorial(tutorial))
    {
      register_tutorial(tutorial.GetType());
    }

    Main.collect_garbage();
  }

  /// <summary>
  /// Only the current tutorial can complete, and nothing is recorded in sandbox mode. Event flags
  /// are written before set_tutorial_complete so that the table it sends already contains them.
  /// </summary>
  void on_tutorial_complete_listener(TutorialBase tutorial, bool previously_completed)
  {
    if (tutorial == null || Bootstrapper.IsSandbox)
    {
      return;
    }

    if (CurrentTutorial != tutorial)
    {
      return;
    }

    if (tutorial is TutorialBattleBase)
    {
      update_tutorial_events(tutorial as TutorialBattleBase);
    }

    set_tutorial_complete(get_tutorial_key(tutorial), true, false);
  }

  /// <summary>
  /// Scripted and training battles record nothing. Otherwise, each once-only event that was shown
  /// (RoundShown of at least zero) is flagged complete in the table, but is sent only with the next
  /// full-table push.
  /// </summary>
  void update_tutorial_events(TutorialBattleBase tutorial_battle)
  {
    BattleTutorial battle = tutorial_battle.Battle;
    if (battle.TutorialMode == BattleTutorialMode.Scripted ||
      battle.IsTrainingTutorial ||
      battle.TutorialEvents == null)
    {
      return;
    }

    List<TutorialEvent> tutorial_events = battle.TutorialEvents;
    for (int i = 0; i < tutorial_events.Count; ++i)
    {
      TutorialEvent tutorial_event = tutorial_events[i];
      if (tutorial_event.RoundShown >= 0 &&
        tutorial_event.Trigger.DisplayLimit == TutorialEventDisplayLimit.Once)
      {
        m_tutorial_complete_table[SAVE_KEY_TUTORIAL_EVENT_PREFIX + tutorial_event.ID] = true;
      }
    }
  }

  /// <summary>
  /// Dismissing a long-press-unit step during a forced move counts as a step, the same way a
  /// completed forced move does.
  /// </summary>
  void on_tutorial_step_dismiss_listener(TutorialStepBase step)
  {
    if (!(step is TutorialStepBattleLongPressUnit))
    {
      return;
    }

    BattleTutorial battle = Main.BattleManager.Battle as BattleTutorial;
    if (battle == null || !battle.HasForcedMove || battle.ForcedMove.MoveType == ForcedMoveType.Invalid)
    {
      return;
    }

    ++m_tutorial_battle_step;
    string key = build_battle_tutorial_step_id(battle);
    set_previously_completed_step(key);
  }

  void Awake()
  {
    // Registers this component as the singleton instance before other scripts read the static
    // offset getters.
    Instance = this;
  }

  [Serializable]
  class CharacterVariant
  {
    [SerializeField] public TutorialCharacterVariant m_variant;
    [SerializeField] public Texture2D m_texture;
  }

  /// <summary>
  /// Named art set chosen by comparing m_name with the tutorial character A/B variable; it holds
  /// one texture per variant.
  /// </summary>
  [Serializable]
  class CharacterDefinition
  {
    [SerializeField] public CharacterVariant[] m_variants;
    [SerializeField] public string m_name = "Albonius";
  }

  /// <summary>
  /// Screen placement for one character position: the anchor and offset transforms are passed on to
  /// the character widget's populate.
  /// </summary>
  [Serializable]
  class CharacterPositionInfo
  {
    [SerializeField] public TutorialCharacterPosition m_position;
    [SerializeField] public Transform m_anchor;
    [SerializeField] public Transform m_offset;
  }
}
