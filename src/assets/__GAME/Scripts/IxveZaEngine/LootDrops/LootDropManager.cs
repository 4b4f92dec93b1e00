#define UNITY_ASSERTIONS

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
#if UNITY_5_5_OR_NEWER
using UnityEngine.Profiling;
#endif

public class LootDropManager : MonoBehaviourSingleton<LootDropManager>
{
  public const string SAVE_KEY_PENDING_BATTLE_TOKEN = "LootDropManager::PendingBattleToken";
  public const string SAVE_KEY_PENDING_CARDS = "LootDropManager::PendingCards";
  public const string SAVE_KEY_PENDING_CURRENCY_PREMIUM = "LootDropManager::PendingCurrencyPremium";
  public const string SAVE_KEY_PENDING_CURRENCY_SOFT = "LootDropManager::PendingCurrencySoft";
  public const string SAVE_KEY_PENDING_LOOT_DROPS = "LootDropManager::PendingLootDrops";

  private const string GAME_OBJECT_NAME = "Loot";

  private const string KEY_DAILY_LOOT_DROPPED = "daily_loot_dropped";
  private const string KEY_DROP_COUNT = "drop_count";
  private const string KEY_LAST_RESET = "last_reset";
  private const string KEY_LOOT = "loot";
  private const string KEY_LOOT_DROP_LIMIT = "loot_drop_limit";
  private const string KEY_LOOT_DROP_SETTINGS = "loot_drops_settings";

  [SerializeField] private ResourceID m_resource_id_projectile;
  [SerializeField] private ResourceID m_resource_id_box;

  public int DebugDropped { get; private set; }
  public double DebugLastReset { get; private set; }
  public int DebugLimit { get; private set; }

  public ResourceID ResourceIDProjectile { get { return m_resource_id_projectile; } }

  public string PendingBattleToken
  {
    get { return Main.PlayerSettingsManager.get_string(SAVE_KEY_PENDING_BATTLE_TOKEN); }
    set { Main.PlayerSettingsManager.set_string(SAVE_KEY_PENDING_BATTLE_TOKEN, value); }
  }
  public int PendingCards
  {
    get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_PENDING_CARDS); }
    set { Main.PlayerSettingsManager.set_int(SAVE_KEY_PENDING_CARDS, value); }
  }
  public int PendingCurrencyPremium
  {
    get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_PENDING_CURRENCY_PREMIUM); }
    set { Main.PlayerSettingsManager.set_int(SAVE_KEY_PENDING_CURRENCY_PREMIUM, value); }
  }
  public int PendingCurrencySoft
  {
    get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_PENDING_CURRENCY_SOFT); }
    set { Main.PlayerSettingsManager.set_int(SAVE_KEY_PENDING_CURRENCY_SOFT, value); }
  }
  public int PendingLootDrops
  {
    get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_PENDING_LOOT_DROPS); }
    set { Main.PlayerSettingsManager.set_int(SAVE_KEY_PENDING_LOOT_DROPS, value); }
  }

  [System.Diagnostics.Conditional("DEBUG")]
  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  public void debug_do_loot_drop()
  {
    RESTfulServerCallManager.send(RESTfulActionType.DebugLootDropDoLootDrop, null, on_debug_do_loot_drop_result);
  }

  [System.Diagnostics.Conditional("DEBUG")]
  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  public void debug_refresh_values()
  {
    RESTfulServerCallManager.send(RESTfulActionType.DebugLootDropSetDailyLimit, null, on_debug_refresh_values_result);

    Main.PlayerSettingsManager.refresh(new string[]
    {
      SAVE_KEY_PENDING_CARDS,
      SAVE_KEY_PENDING_CURRENCY_PREMIUM,
      SAVE_KEY_PENDING_CURRENCY_SOFT
    });
  }

  [System.Diagnostics.Conditional("DEBUG")]
  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  public void debug_set_values(int value)
  {
    Dictionary<string, object> data = new Dictionary<string, object>();
    data[KEY_DROP_COUNT] = value;
    RESTfulServerCallManager.send(RESTfulActionType.DebugLootDropSetDailyLimit, data, on_debug_refresh_values_result);
  }

  public void setup()
  {
    BattleManager.on_battle_rewards_available_event += on_on_battle_rewards_available_listener;
    UnitActionLootDrop.on_loot_drop_action_created_event += on_loot_drop_action_created_listener;
    UnitActionLootDrop.on_loot_drop_event += on_loot_drop_listener;
    WorldObjectProjectile.on_projectile_target_reached_event += on_projectile_target_reached_listener;
  }

  public List<LootDropRewardBase> create_rewards(IDictionary data)
  {
    return LootDropRewardBase.create_rewards(data);
  }

  public LootDropBox create_box(Transform anchor)
  {
    GameObject box_go = ResourceManager.create(m_resource_id_box, anchor);
    box_go.name = GAME_OBJECT_NAME;

    LootDropBox box = box_go.GetComponent<LootDropBox>();
    return box;
  }

  private IEnumerator loot_drop_coroutine(UnitActionLootDrop action, LootDropBox box)
  {
    NGUITools.SetActive(box, true);
    box.show();

    WorldObjectUnit tower = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_tower(BattlePlayerType.Local);
    IntVector2 tower_position = action.Position;
    if (tower != null)
    {
      tower_position = tower.BoardPosition;
    }

    yield return (new WaitWhile(() => box.IsBusy));

    WorldObjectProjectileLootDrop projectile = MonoBehaviourSingleton<WorldObjectManager>.Instance.spawn_projectile<WorldObjectProjectileLootDrop>(MonoBehaviourSingleton<LootDropManager>.Instance.ResourceIDProjectile);
    Transform anchor = MonoBehaviourSingleton<BoardManager>.Instance.get_loot_drop_anchor_from_index(action.Position);
    projectile.launch(anchor.position, tower_position);

    box.return_to_pool();

    if (action.IsActive)
    {
      action.complete();
    }
  }

  private void on_loot_drop_action_created_listener(UnitActionLootDrop action)
  {
    if (PendingBattleToken != Main.BattleManager.Battle.BattleToken)
    {
      PendingBattleToken = Main.BattleManager.Battle.BattleToken;
      PendingLootDrops = 1;
    }
    else
    {
      ++PendingLootDrops;
    }
  }

  private void on_loot_drop_listener(UnitActionLootDrop action)
  {
    Transform loot_anchor = MonoBehaviourSingleton<BoardManager>.Instance.get_loot_drop_anchor_from_index(action.Position);
    LootDropBox box = create_box(loot_anchor);

    NGUITools.SetLayer(box.gameObject, LayerDefinitions.Units);
    StartCoroutine(loot_drop_coroutine(action, box));
  }

  private void on_on_battle_rewards_available_listener(BattleRewards rewards)
  {
    Main.PlayerSettingsManager.refresh(new string[]
    {
      SAVE_KEY_PENDING_CARDS,
      SAVE_KEY_PENDING_CURRENCY_PREMIUM,
      SAVE_KEY_PENDING_CURRENCY_SOFT
    });
  }

  private void on_projectile_target_reached_listener(WorldObjectProjectile projectile)
  {
    if (projectile.ResourceID == m_resource_id_projectile)
    {
      Transform loot_anchor = MonoBehaviourSingleton<BoardManager>.Instance.get_loot_drop_anchor_from_index(projectile.Target);
      MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUp>(Localization.Get("PHRASE_COLLECTED"), loot_anchor, 0.0f);
    }
  }

  private void on_debug_do_loot_drop_result(object obj)
  {
    RESTfulServerCallBase request = obj as RESTfulServerCallBase;
    if (!RESTfulServerCallManager.validate_response(request, new string[]
    {
      KEY_LOOT
    }))
    {
      return;
    }
  }

  private void on_debug_refresh_values_result(object obj)
  {
    RESTfulServerCallBase request = obj as RESTfulServerCallBase;
    if (!RESTfulServerCallManager.validate_response(request, new string[]
    {
      KEY_LOOT_DROP_SETTINGS
    }))
    {
      return;
    }

    IDictionary data = request.ResponseData[KEY_LOOT_DROP_SETTINGS] as IDictionary;
    if (data == null)
    {
      return;
    }

    if (!DictHelper.contains_all_keys(data, new string[] {
      KEY_DAILY_LOOT_DROPPED,
      KEY_LAST_RESET,
      KEY_LOOT_DROP_LIMIT
    }))
    {
      return;
    }

    DebugDropped = Convert.ToInt32(data[KEY_DAILY_LOOT_DROPPED]);
    DebugLastReset = Convert.ToDouble(data[KEY_LAST_RESET]);
    DebugLimit = Convert.ToInt32(data[KEY_LOOT_DROP_LIMIT]);
  }

  private void Awake()
  {
    Instance = this;
  }
}
