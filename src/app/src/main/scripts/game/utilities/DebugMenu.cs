/*
 * Builds the debug menu's pages for packs, receipts, social accounts, statistics, errors, IDs,
 * network, session and system tools, and manages the live info overlay. Each page method creates a
 * FunctionMenu that is given the page method itself, fills it with label-only rows or rows bound
 * to an action, and then calls open_sub_menu. Rows ending in "..." usually open a deeper page
 * through another page method. The info overlay relies on the shared m_info_functions list of
 * string getters: the add and remove helpers show m_label_info while the list is non-empty and
 * hide it once the list is empty. The FPS rows also depend on an FPSCounter component that is
 * added and destroyed on demand.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class DebugMenu : MonoBehaviour
{
  private void on_packs_menu()
  {
    // The menu is given this method, so the page can be built again from current values.
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_packs_menu, 0.5f);

    main_menu.insert_into_menu(string.Format("Preset Cooldown: {0}", StringDefinitions.build_timer(MonoBehaviourSingleton<ProductManager>.Instance.DebugPackPresetCooldownSecondsRemaining, 2)));
    main_menu.insert_into_menu("Reset Preset Cooldown", () =>
    {
    });

    main_menu.insert_into_menu(string.Format("Random Cooldown: {0}", StringDefinitions.build_timer(MonoBehaviourSingleton<ProductManager>.Instance.DebugPackRandomCooldownSecondsRemaining, 2)));
    main_menu.insert_into_menu("Reset Random Cooldown", () =>
    {
    });

    // The loop index i is the pack's position in the full list, not among the shown packs. If pack
    // 1 is unavailable, the rows read "0: ..." and then "2: ...".
    List<ProductIAPPack> packs = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_iap_pack();
    for (int i = 0; i < packs.Count; ++i)
    {
      ProductIAPPack pack = packs[i];
      // Packs that are not available get no rows at all, including no separator.
      if(!pack.IsAvailable)
      {
        continue;
      }

      main_menu.insert_into_menu(pack.DisplayName);
      main_menu.insert_into_menu(string.Format("{0}: Expires in: {1}", i, StringDefinitions.build_timer(pack.SecondsUntilExpiration, 3)));
      main_menu.insert_into_menu(string.Format("{0}: Expire in 5 minutes", i), () =>
      {
      });
      main_menu.insert_into_menu(string.Format("{0}: Expire in 60 seconds", i), () =>
      {
      });
      main_menu.insert_into_menu(string.Format("{0}: Expire in 30 seconds", i), () =>
      {
      });
      main_menu.insert_into_menu(string.Format("{0}: Expire in 5 seconds", i), () =>
      {
      });
      main_menu.insert_into_menu(string.Format("{0}: Expire now", i), () =>
      {
      });
      // A separator closes each pack's block so that the next pack's rows are visually apart.
      main_menu.insert_into_menu(SEPARATOR);
    }

    {
      main_menu.insert_into_menu("Force New Random Pack", () =>
      {
      });
    }

    open_sub_menu(main_menu);
  }

  /// <summary>
  /// Steps a validation status through a fixed cycle: NOT_VALIDATED becomes VALID, VALID becomes
  /// INVALID, and INVALID or any other value falls through to NOT_VALIDATED.
  /// </summary>
  private IAPReceiptValidator.ValidationStatus cycle_validation_status(IAPReceiptValidator.ValidationStatus status)
  {
    switch (status)
    {
      case IAPReceiptValidator.ValidationStatus.NOT_VALIDATED:
      {
        return IAPReceiptValidator.ValidationStatus.VALID;
      }
      case IAPReceiptValidator.ValidationStatus.VALID:
      {
        return IAPReceiptValidator.ValidationStatus.INVALID;
      }
    }
    return IAPReceiptValidator.ValidationStatus.NOT_VALIDATED;
  }

  /// <summary>
  /// Steps a consume status through a fixed cycle: Consumed, then Bad, then Error, then
  /// AlreadyConsumed. AlreadyConsumed and any other value return to Consumed through the
  /// fallthrough return.
  /// </summary>
  private IAPConsumeStatus cycle_consume_status(IAPConsumeStatus status)
  {
    switch (status)
    {
      case IAPConsumeStatus.Consumed:
      {
        return IAPConsumeStatus.Bad;
      }
      case IAPConsumeStatus.Bad:
      {
        return IAPConsumeStatus.Error;
      }
      case IAPConsumeStatus.Error:
      {
        return IAPConsumeStatus.AlreadyConsumed;
      }
    }
    return IAPConsumeStatus.Consumed;
  }

  private void on_receipts_menu()
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_receipts_menu, 0.1f);

    // get_all_receipts returns a new list, so sorting here reorders only this local list and not
    // the manager's collections.
    var receipts = get_all_receipts();
    // Receipts are ordered by ascending receipt_id, so pending, valid and invalid receipts are
    // interleaved rather than grouped by state.
    receipts.Sort((r1, r2) => r1.receipt_id.CompareTo(r2.receipt_id));

    foreach (IAPReceipt receipt in receipts)
    {
      // Each row reads "(send count) id: status". For example, a receipt sent 3 times shows "(3)
      // <id>: VALID".
      main_menu.insert_into_menu(string.Format("({0}) {1}: {2}", receipt.send_count, receipt.receipt_id, receipt.validation_status));
    }

    open_sub_menu(main_menu);
  }

  private void on_timed_out_receipts_menu()
  {
    FunctionMenu main_menu = new FunctionMenu(on_timed_out_receipts_menu, 0.1f);

    var ids = PopupProcessing.TimedOutReceiptIDs;
    // Array.Sort sorts the array in place with the default string comparer before the IDs are
    // listed.
    Array.Sort(ids);

    foreach (var id in ids)
    {
      main_menu.insert_into_menu(id);
    }

    open_sub_menu(main_menu);
  }

  /// <summary>
  /// Concatenates the manager's pending, valid-unconsumed and invalid-unconsumed receipts in that
  /// order. Sorting is left to the caller.
  /// </summary>
  private List<IAPReceipt> get_all_receipts()
  {
    var all_receipts = new List<IAPReceipt>();
    all_receipts.AddRange(Singleton<IAPReceiptManager>.Instance.all_pending_receipts);
    all_receipts.AddRange(Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts);
    all_receipts.AddRange(Singleton<IAPReceiptManager>.Instance.all_invalid_unconsumed_receipts);
    return all_receipts;
  }

  private void on_facebook_menu()
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_facebook_menu, 1f);

    build_social_menu(main_menu, AccountServiceType.FACEBOOK);

    open_sub_menu(main_menu);
  }

  private void on_platform_social_menu()
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_platform_social_menu, 0f);

    // Picks Game Center on iOS and Google Play Games on every other platform.
    AccountServiceType service_type = Platforms.IsiOS ? AccountServiceType.GAME_CENTER : AccountServiceType.GOOGLE_PLAY_GAMES;
    build_social_menu(main_menu, service_type);

    open_sub_menu(main_menu);
  }
  
  /// <summary>
  /// Fills the given menu with rows for one account service. If the service has no adapter, the
  /// method returns early and the menu stays empty.
  /// </summary>
  private void build_social_menu(FunctionMenu menu, AccountServiceType service_type)
  {
    AccountAdapterBase account = Singleton<AccountsManager>.Instance.get_account_adapter(service_type);
    if (account == null)
    {
      return;
    }

    // A logged-in adapter shows its identity along with detach and logout actions. Otherwise only
    // a Login action is offered.
    if (account.IsLoggedIn)
    {
      menu.insert_into_menu("User ID: " + account.UserID);
      menu.insert_into_menu("User: " + account.Username);
      menu.insert_into_menu("Detach From All Accounts", () =>
      {
        Singleton<AccountsManager>.Instance.debug_erase_service_id_from_all_accounts(service_type);
      });
      menu.insert_into_menu("Logout", () =>
      {
        SocialManager.logout(service_type);
      });
    }
    else
    {
      menu.insert_into_menu("Login", () =>
      {
        SocialManager.login(service_type);
      });
    }

    // Attach is offered whenever the overall account is logged in and this service is not yet
    // attached, whether or not the service adapter itself is logged in.
    if (Singleton<AccountsManager>.Instance.IsLoggedIn && !Singleton<AccountsManager>.Instance.current_attached_services.Contains(service_type))
    {
      menu.insert_into_menu("Attach", () => 
      {
        SocialManager.attach_account(service_type);
      });
    }
  }

  private void on_statistics_menu()
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_statistics_menu, 0f);
    main_menu.insert_into_menu("Player Level: " + Main.MetaGamePlayer.Level);
    main_menu.insert_into_menu("Total Play Time: " + StringDefinitions.build_timer(Main.PlayTimeSeconds, 2));

    main_menu.insert_into_menu("Battles...", on_statistics_battle_menu);
    main_menu.insert_into_menu("Cards...", on_statistics_cards_menu);
    main_menu.insert_into_menu("Chests...", on_statistics_chests_menu);
    main_menu.insert_into_menu("Resources...", on_statistics_resources_menu);

    open_sub_menu(main_menu);
  }

  private void on_statistics_battle_menu()
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_statistics_battle_menu, 0f);

    // Each count row opens a per-type page. The lambda captures the BattleStatType so that the
    // shared page method knows which stat to show.
    main_menu.insert_into_menu(string.Format("Battles Won: {0}...", Main.PlayerRankingManager.BattlesWon), () => { on_statistics_battle_stat_type_menu(BattleStatType.Win); });
    main_menu.insert_into_menu(string.Format("Battles Tied: {0}...", Main.PlayerRankingManager.BattlesTied), () => { on_statistics_battle_stat_type_menu(BattleStatType.Tie); });
    main_menu.insert_into_menu(string.Format("Battles Lost: {0}...", Main.PlayerRankingManager.BattlesLost), () => { on_statistics_battle_stat_type_menu(BattleStatType.Loss); });
    main_menu.insert_into_menu(string.Format("Battles Won This Lvl: {0}", Statistics.NumBattlesWonThisLevel));
    main_menu.insert_into_menu(string.Format("Battles Played This Lvl: {0}", Statistics.NumBattlesPlayedThisLevel));
    main_menu.insert_into_menu(string.Format("Towers Destroyed: {0}...", Statistics.NumTowersDestroyed), on_statistics_towers_destroyed_menu);

    open_sub_menu(main_menu);
  }

  private void on_statistics_battle_stat_type_menu(BattleStatType stat_type)
  {
    // The builder lambda captures stat_type, so rebuilding this page keeps showing the same stat.
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(() => { on_statistics_battle_stat_type_menu(stat_type); }, 0.5f);

    main_menu.insert_into_menu(string.Format("{0}: {1}", stat_type, Main.PlayerRankingManager.get_battle_stat(stat_type)));
    main_menu.insert_into_menu("Reset", () => 
    { 
    });
    main_menu.insert_into_menu("+1", () => 
    {
    });
    main_menu.insert_into_menu("+10", () => 
    {
    });
    main_menu.insert_into_menu("+100", () => 
    {
    });

    open_sub_menu(main_menu);
  }

  private void on_statistics_towers_destroyed_menu()
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_statistics_towers_destroyed_menu, 0f);

    main_menu.insert_into_menu(string.Format("Towers Destroyed: {0}", Statistics.NumTowersDestroyed));
    main_menu.insert_into_menu("Reset", () =>
    {
    });
    main_menu.insert_into_menu("+1", () =>
    {
    });
    main_menu.insert_into_menu("+10", () =>
    {
    });
    main_menu.insert_into_menu("+100", () =>
    {
    });
    main_menu.insert_into_menu("+1000", () =>
    {
    });

    open_sub_menu(main_menu);
  }

  private void on_statistics_cards_menu()
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_statistics_cards_menu, 0f);

    main_menu.insert_into_menu(string.Format("Cards Unlocked: {0}", Main.CardManager.InventoryCount));
    main_menu.insert_into_menu(string.Format("Cards Unlocked This Lvl: {0}", Statistics.NumCardsUnlockedThisLevel));
    main_menu.insert_into_menu(string.Format("Cards Upgraded: {0}", Statistics.NumCardsUpgraded));
    main_menu.insert_into_menu(string.Format("Cards Upgraded This Lvl: {0}", Statistics.NumCardsUpgradedThisLevel));
    main_menu.insert_into_menu(string.Format("Starting Epic: {0}", Main.CardManager.StartingEpicID));

    open_sub_menu(main_menu);
  }

  private void on_statistics_chests_menu()
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_statistics_chests_menu, 0f);
    
    // The Free and Quest rows pass their own chest types to the per-type page.
    main_menu.insert_into_menu(string.Format("Free Opened: {0}...", Statistics.NumChestsOpenedFree), () => { on_statistics_chest_type_menu(ChestType.Free); });
    main_menu.insert_into_menu(string.Format("Quest Opened: {0}...", Statistics.NumChestsOpenedQuest), () => { on_statistics_chest_type_menu(ChestType.Quest); });
    // The Ranked row passes ChestType.Silver, which has no case of its own in
    // on_statistics_chest_type_menu and lands in the default "Ranked" branch.
    main_menu.insert_into_menu(string.Format("Ranked Opened: {0}...", Statistics.NumChestsOpenedRanked), () => { on_statistics_chest_type_menu(ChestType.Silver); });
    main_menu.insert_into_menu(string.Format("Total Opened: {0}", Statistics.NumChestsOpened));

    open_sub_menu(main_menu);
  }

  private void on_statistics_chest_type_menu(ChestType chest_type)
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(() => { on_statistics_chest_type_menu(chest_type); }, 0f);

    string label;
    int count;

    // Picks the label and count for the page. Free and FreeDelta share the Free counter, Quest has
    // its own, and every other type, such as Silver, is reported as Ranked.
    switch (chest_type)
    {
      case ChestType.Free:
      case ChestType.FreeDelta:
      {
        label = "Free";
        count = Statistics.NumChestsOpenedFree;
        break;
      }
      case ChestType.Quest:
      {
        label = "Quest";
        count = Statistics.NumChestsOpenedQuest;
        break;
      }
      default:
      {
        label = "Ranked";
        count = Statistics.NumChestsOpenedRanked;
        break;
      }
    }

    main_menu.insert_into_menu(string.Format("{0}: {1}", label, count));
    main_menu.insert_into_menu("Reset", () =>
    {
    });
    main_menu.insert_into_menu("+1", () =>
    {
    });
    main_menu.insert_into_menu("+10", () =>
    {
    });
    main_menu.insert_into_menu("+100", () =>
    {
    });
    main_menu.insert_into_menu("+1000", () =>
    {
    });

    open_sub_menu(main_menu);
  }

  private void on_statistics_resources_menu()
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_statistics_resources_menu, 0f);

    // Gems and gold show both acquired and spent totals, each overall and for the current level.
    // Trophies and XP below show acquired totals only.
    main_menu.insert_into_menu(string.Format("Gems Acquired: {0}...", Statistics.get_num_acquired(PlayerResourceType.CurrencyPremium)));
    main_menu.insert_into_menu(string.Format("Gems Acquired This Lvl: {0}...", Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencyPremium)));
    main_menu.insert_into_menu(string.Format("Gems Spent: {0}...", Statistics.get_num_spent(PlayerResourceType.CurrencyPremium)));
    main_menu.insert_into_menu(string.Format("Gems Spent This Lvl: {0}...", Statistics.get_num_spent_this_level(PlayerResourceType.CurrencyPremium)));

    main_menu.insert_into_menu(SEPARATOR);

    main_menu.insert_into_menu(string.Format("Gold Acquired: {0}...", Statistics.get_num_acquired(PlayerResourceType.CurrencySoft)));
    main_menu.insert_into_menu(string.Format("Gold Acquired This Lvl: {0}...", Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencySoft)));
    main_menu.insert_into_menu(string.Format("Gold Spent: {0}...", Statistics.get_num_spent(PlayerResourceType.CurrencySoft)));
    main_menu.insert_into_menu(string.Format("Gold Spent This Lvl: {0}...", Statistics.get_num_spent_this_level(PlayerResourceType.CurrencySoft)));

    main_menu.insert_into_menu(SEPARATOR);

    main_menu.insert_into_menu(string.Format("Trophies Acquired: {0}...", Statistics.get_num_acquired(PlayerResourceType.Trophy)));
    main_menu.insert_into_menu(string.Format("Trophies Acquired This Lvl: {0}...", Statistics.get_num_acquired_this_level(PlayerResourceType.Trophy)));
    
    main_menu.insert_into_menu(SEPARATOR);

    main_menu.insert_into_menu(string.Format("XP Acquired: {0}...", Statistics.get_num_acquired(PlayerResourceType.XP)));
    main_menu.insert_into_menu(string.Format("XP Acquired This Lvl: {0}...", Statistics.get_num_acquired_this_level(PlayerResourceType.XP)));

    open_sub_menu(main_menu);
  }

  /// <summary>
  /// Registers a getter for the overlay. The first getter also activates m_label_info. Later
  /// getters are skipped when the list already contains an equal delegate; delegates compare equal
  /// when they have the same target and method, so a fresh method-group conversion still matches.
  /// </summary>
  private void add_info_tracking(Func<string> info_func)
  {
    if(this.m_info_functions.Count == 0)
    {
      NGUITools.SetActive(m_label_info, true);
    }
    else if(this.m_info_functions.Contains(info_func))
    {
      return;
    }

    this.m_info_functions.Add(info_func);
  }

  /// <summary>
  /// Empties every tracked getter at once and hides the label. The FPSCounter component is left in
  /// place.
  /// </summary>
  private void clear_info()
  {
    this.m_info_functions.Clear();
    NGUITools.SetActive(m_label_info, false);
  }

  private string get_average_fps_info()
  {
    // Formats with "f2", giving two decimals, for example 59.5 becomes "59.50".
    return "Avg: " + this.m_fps_counter.AverageFPS.ToString("f2");
  }

  private string get_date_time_info()
  {
    // Main.Date is converted to local time before being split into a short date and a long time.
    // CurrentTime is printed with three decimals.
    var current_date = Main.Date.ToLocalTime();
    return string.Format("Current Date:\n{0} {1}\nCurrent Time:\n{2}", current_date.ToShortDateString(), current_date.ToLongTimeString(), Main.CurrentTime.ToString("N3"));
  }

  private string get_fps_info()
  {
    return "Fps: " + this.m_fps_counter.FPS.ToString("f2");
  }

  private string get_lowest_fps_info()
  {
    // LowestFPS still equal to float.MaxValue means no low value has been recorded yet, so a
    // placeholder is shown instead of an enormous number.
    if(this.m_fps_counter.LowestFPS == float.MaxValue)
    {
      return "Low: Waiting";
    }

    return "Low: " + this.m_fps_counter.LowestFPS.ToString("f2");
  }

  private string get_battle_ping_info()
  {
    // Before any ping info exists, dashes keep the three-line layout stable.
    if(this.m_last_socket_ping_info == null)
    {
      return "Battle Ping: -\nAvg: -\nMax: -";
    }

    // Latency values are multiplied by 1000 to get milliseconds, and N0 rounds them to whole
    // numbers, so a latency of 0.0456 shows as "46ms".
    return string.Format("Battle Ping: {0:N0}ms\nAvg: {1:N0}ms\nMax: {2:N0}ms", this.m_last_socket_ping_info.Latency * 1000d, this.m_last_socket_ping_info.LatencyAvg * 1000d, this.m_last_socket_ping_info.LatencyMax * 1000d);
  }

  private string get_memory_info()
  {
    // GC.GetTotalMemory(false) reports the managed heap size without forcing a collection, so
    // reading it does not stall the frame.
    return "Mem: " + StringDefinitions.mem_size_to_string(GC.GetTotalMemory(false), 2);
  }

  private void on_errors_and_warnings_menu()
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_errors_and_warnings_menu, 0f);
    // LogType.Log serves as the "All" filter: the submenu skips its type check when given Log.
    main_menu.insert_into_menu("All...", () => { on_errors_and_warnings_submenu(LogType.Log); });
    main_menu.insert_into_menu("Errors...", () => { on_errors_and_warnings_submenu(LogType.Error); });
    main_menu.insert_into_menu("Exceptions...", () => { on_errors_and_warnings_submenu(LogType.Exception); });
    main_menu.insert_into_menu("Warnings...", () => { on_errors_and_warnings_submenu(LogType.Warning); });
    open_sub_menu(main_menu);
  }

  private void on_errors_and_warnings_submenu(LogType log_type)
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(() => { on_errors_and_warnings_submenu(log_type); }, 0f);

    int error_number = 0;
    // The loop walks ErrorManager.ErrorsViewed in order and skips null entries and, unless the
    // filter is Log, any entry of another type.
    for (int i = 0; i < ErrorManager.ErrorsViewed.Count; ++i)
    {
      ErrorManager.Error error = ErrorManager.ErrorsViewed[i];

      if (error == null || (log_type != LogType.Log && error.LogType != log_type))
      {
        continue;
      }

      // error_number increases only for shown entries, so numbering is dense within the filtered
      // list. The message is cut to at most 30 characters, for example a 100-character message
      // keeps its first 30.
      string label = string.Format("{0}|{1}|: {2}", error.LogType.ToString().ToUpper(), error_number++, error.Message.Substring(0, Math.Min(error.Message.Length, 30)));
      // TrimEnd with an empty char array trims trailing whitespace. Newlines are then removed so
      // that the label stays on one row.
      label = label.TrimEnd(new char[0]).Replace("\n", string.Empty);
      // The lambda captures this iteration's error local, so each row opens its own error after
      // the popup list closes.
      main_menu.insert_into_menu(label, () => 
      { 
        this.close_popup_list(); 
        MonoBehaviourSingleton<UIManager>.Instance.debug_display_error(error); 
      });
    }

    open_sub_menu(main_menu);
  }

  private void on_ids_menu()
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_ids_menu, 0f);
    string build_type = "PRODUCTION";
    main_menu.insert_into_menu("Clear Account", () =>
    {
    });
    main_menu.insert_into_menu("Expire Session", () =>
    {
    });
    // build_type is the fixed string "PRODUCTION" here.
    main_menu.insert_into_menu(string.Format("Build: {0}", build_type));
    main_menu.insert_into_menu(string.Format("Server: {0}", EnvironmentManager.EnvironmentName), on_server_menu);
    main_menu.insert_into_menu(StringDefinitions.build_version_number("English"));
    // Clear Override appears only while a version override is set. Choosing it sets the override
    // to an empty string.
    if(!string.IsNullOrEmpty(EnvironmentManager.VersionOverride))
    {
      main_menu.insert_into_menu("Clear Override", () => 
      { 
        EnvironmentManager.VersionOverride = string.Empty; 
      });
    }
    main_menu.insert_into_menu("Advertiser ID: " + Main.AdvertiserID);
    // Tapping the GC ID row copies the ID to the clipboard through NGUI.
    main_menu.insert_into_menu("GC ID: " + Singleton<AccountsManager>.Instance.GCID, () => 
    { 
      NGUITools.clipboard = Singleton<AccountsManager>.Instance.GCID; 
    });
    string token = Singleton<AccountsManager>.Instance.SessionToken;
    if(!string.IsNullOrEmpty(token))
    {
      // Only the first four and last four characters of the token are shown, so a 12-character
      // token appears as its first four characters, "...", and its last four.
      token = string.Format("{0}...{1}", token.Substring(0, 4), token.Substring(token.Length - 4, 4));
    }
    main_menu.insert_into_menu("Session Token: " + token);
    main_menu.insert_into_menu("Clear Session Token", () =>
    {
    });
    main_menu.insert_into_menu("User GUID: " + UserIDs.get_user_id(UserIDType.GUID));
    main_menu.insert_into_menu("Vendor ID: " + DeviceUtilities.vendor_id);
    main_menu.insert_into_menu("FB App ID: " + Facebook.Unity.FB.AppId);
    // The row appears only when a Facebook user exists. The ID also requires the manager to be
    // initialized and falls back to an empty string otherwise.
    if(GCFacebookManager.Instance.CurrentUser != null)
    {
      string fb_id = GCFacebookManager.Instance.IsInitialized && GCFacebookManager.Instance.CurrentUser != null ? GCFacebookManager.Instance.CurrentUser.Id : string.Empty;
      main_menu.insert_into_menu("FB User ID: " + fb_id);
    }
    if(Platforms.IsiOS)
    {
      main_menu.insert_into_menu("GameCenter ID: " + GCGameCenterManager.UserID);
    }
    else
    {
      // The ID is empty unless Google Play Games is initialized and has a current user.
      string play_id = GCGooglePlayGamesManager.Instance.IsInitialized && GCGooglePlayGamesManager.Instance.CurrentUser != null ? GCGooglePlayGamesManager.Instance.CurrentUser.Id : string.Empty;
      main_menu.insert_into_menu("GooglePlay ID: " + play_id);
    }

    open_sub_menu(main_menu);
  }

  private void on_info_menu()
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_info_menu, 0f);
    main_menu.insert_into_menu("Clear Info", clear_info);
    // Each entry is prefixed with COLOR_ACTIVE while its getter is tracked. The prefix is judged
    // by delegate equality, as in add_info_tracking.
    main_menu.insert_into_menu((this.m_info_functions.Contains(get_battle_ping_info) ? COLOR_ACTIVE : string.Empty) + "Battle Ping", toggle_battle_ping_info);
    main_menu.insert_into_menu((this.m_info_functions.Contains(get_date_time_info) ? COLOR_ACTIVE : string.Empty) + "DateTime", toggle_date_time_info);
    // FPS is marked active by get_fps_info alone, because toggle_fps_info adds and removes it
    // together with the average and lowest getters.
    main_menu.insert_into_menu((this.m_info_functions.Contains(get_fps_info) ? COLOR_ACTIVE : string.Empty) + "FPS", toggle_fps_info);
    main_menu.insert_into_menu((this.m_info_functions.Contains(get_memory_info) ? COLOR_ACTIVE : string.Empty) + "Memory", toggle_memory_info);

    open_sub_menu(main_menu);
  }

  private void on_metrics_menu()
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_metrics_menu, 1f);
    main_menu.insert_into_menu("Approx Data Sent");
    main_menu.insert_into_menu("Bytes: " + GameMetrics.NumBytesSent.ToString("N0"));
    // Dividing by 1024.0 twice converts bytes to mebibytes in floating point, avoiding integer
    // truncation. For example, 5,242,880 bytes shows "5.000".
    main_menu.insert_into_menu("MB: " + (GameMetrics.NumBytesSent / 1024.0 / 1024.0).ToString("N3"));

    open_sub_menu(main_menu);
  }

  private void on_network_menu()
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_network_menu, 0f);
    main_menu.insert_into_menu("Connected: " + NetworkStateManager.isConnected.ToString());
    main_menu.insert_into_menu("Force Disconnect", () =>
    {
    });
    main_menu.insert_into_menu("Fake Latency...", on_fake_latency_menu);

    open_sub_menu(main_menu);
  }

  private void on_fake_latency_menu()
  {
    FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_fake_latency_menu, 0f);

    // Each step adds to the current latency, so choosing +1s twice from 0 gives 2. Disable resets
    // it to 0.
    main_menu.insert_into_menu("Latency: " + RESTfulServerCallLaggy.Latency);
    main_menu.insert_into_menu("Disable", () => 
    {
      RESTfulServerCallLaggy.Latency = 0;
      // refresh_menu follows each change so that the page can be redrawn with the new latency.
      refresh_menu();
    });
    main_menu.insert_into_menu("+0.5s", () => 
    {
      RESTfulServerCallLaggy.Latency += 0.5f;
      refresh_menu();
    });
    main_menu.insert_into_menu("+1s", () => 
    {
      RESTfulServerCallLaggy.Latency += 1f;
      refresh_menu();
    });
    main_menu.insert_into_menu("+10s", () => 
    {
      RESTfulServerCallLaggy.Latency += 10f;
      refresh_menu();    
    });

    open_sub_menu(main_menu);
  }

  private void on_session_menu()
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_session_menu, 0f);

    main_menu.insert_into_menu("Session: " + Main.Session);
    main_menu.insert_into_menu("Add...", () => { on_session_add_menu(); } );
    main_menu.insert_into_menu("Subtract...", () => { on_session_subtract_menu(); } );
    // The leading bracketed hex code is NGUI color markup that tints the Clear label.
    main_menu.insert_into_menu("[BB0000]Clear", () => 
     {
    });

    open_sub_menu(main_menu);
  }

  private void on_session_add_menu()
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_session_add_menu, 0f);

    main_menu.insert_into_menu("Session: " + Main.Session);
    main_menu.insert_into_menu("+1", () => 
    {
    });
    main_menu.insert_into_menu("+10", () => 
    {
    });
    main_menu.insert_into_menu("+100", () => 
    {
    });
    main_menu.insert_into_menu("+1,000", () => 
    {
    });
    main_menu.insert_into_menu("+10,000", () => 
    {
    });

    open_sub_menu(main_menu);
  }

  private void on_session_subtract_menu()
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_session_subtract_menu, 0f);

    main_menu.insert_into_menu("Session: " + Main.Session);
    main_menu.insert_into_menu("-1", () =>
    {
    });
    main_menu.insert_into_menu("-10", () =>
    {
    });
    main_menu.insert_into_menu("-100", () =>
    {
    });
    main_menu.insert_into_menu("-1,000", () =>
    {
    });

    open_sub_menu(main_menu);
  }

  private void on_system_menu()
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_system_menu, 0f);

    main_menu.insert_into_menu("Errors and Warnings...", on_errors_and_warnings_menu);
    // The row is bound directly to ResourceManager.flush, with no wrapping lambda.
    main_menu.insert_into_menu("Flush Now!", ResourceManager.flush);
    main_menu.insert_into_menu("IDs...", on_ids_menu);
    main_menu.insert_into_menu("Info...", on_info_menu);
    main_menu.insert_into_menu("Metrics...", on_metrics_menu);
    main_menu.insert_into_menu("Network...", on_network_menu);
    main_menu.insert_into_menu("Save Seed", () =>
    {
    });
    main_menu.insert_into_menu("Session...", on_session_menu);
    main_menu.insert_into_menu("Delete Data & Quit", () =>
    {
      DebugDataWipe.activate();
    });

    open_sub_menu(main_menu);
  }

  private void on_server_menu()
  {
    DebugMenu.FunctionMenu main_menu = new DebugMenu.FunctionMenu(on_server_menu, 0f);

    List<string> server_names = EnvironmentManager.EnvironmentNames;
    for (int i = 0; i < server_names.Count; ++i)
    {
      string server_name = server_names[i];
      // The current environment is found by exact string comparison and prefixed with
      // COLOR_ACTIVE.
      bool selected = server_name == EnvironmentManager.EnvironmentName;

      // server_name is declared inside the loop, so each lambda captures its own name rather than
      // the last one.
      main_menu.insert_into_menu(string.Format("{0}{1}", selected ? COLOR_ACTIVE : string.Empty, server_name), () => { this.set_environment_and_quit(server_name); });
    }
    open_sub_menu(main_menu);
  }

  /// <summary>
  /// Removing a getter that is not in the list leaves the list unchanged. Once the list becomes
  /// empty, the info label is hidden.
  /// </summary>
  private void remove_info_tracking(Func<string> info_func)
  {
    this.m_info_functions.Remove(info_func);

    if(this.m_info_functions.Count == 0)
    {
      NGUITools.SetActive(m_label_info, false);
    }
  }

  /// <summary>
  /// Wipes saved data and PlayerPrefs, then switches the environment and quits. If either wipe
  /// throws, the method returns early, so the environment stays unchanged and the app keeps
  /// running.
  /// </summary>
  private void set_environment_and_quit(string name)
  {
    try
    {
      SaveSystem.delete_all("TacticzSave");
      PlayerPrefs.DeleteAll();
    }
    catch (Exception)
    {
      return;
    }
    EnvironmentManager.EnvironmentName = name;
    Application.Quit();
  }

  /// <summary>
  /// Uses membership in m_info_functions as the on/off state, like the battle ping and memory
  /// toggles.
  /// </summary>
  private void toggle_date_time_info()
  {
    if(this.m_info_functions.Contains(get_date_time_info))
    {
      remove_info_tracking(get_date_time_info);
    }
    else
    {
      add_info_tracking(get_date_time_info);
    }
  }

  /// <summary>
  /// Uses the FPSCounter component itself as the toggle state, rather than the info list. Turning
  /// on adds the component and all three FPS getters; turning off removes the getters and destroys
  /// the component.
  /// </summary>
  private void toggle_fps_info()
  {
    if(this.m_fps_counter == null)
    {
      this.m_fps_counter = this.gameObject.AddComponent<FPSCounter>();

      add_info_tracking(get_fps_info);
      add_info_tracking(get_average_fps_info);
      add_info_tracking(get_lowest_fps_info);
    }
    else
    {
      remove_info_tracking(get_fps_info);
      remove_info_tracking(get_average_fps_info);
      remove_info_tracking(get_lowest_fps_info);

      // Once Unity has destroyed the component, its overloaded null check makes m_fps_counter
      // compare equal to null, so the next toggle creates a new counter.
      Destroy(this.m_fps_counter);
    }
  }

  /// <summary>
  /// Adds the battle ping getter if it is absent and removes it otherwise.
  /// </summary>
  private void toggle_battle_ping_info()
  {
    if(this.m_info_functions.Contains(get_battle_ping_info))
    {
      remove_info_tracking(get_battle_ping_info);
    }
    else
    {
      add_info_tracking(get_battle_ping_info);
    }
  }

  /// <summary>
  /// Adds the memory getter if it is absent and removes it otherwise.
  /// </summary>
  private void toggle_memory_info()
  {
    if(this.m_info_functions.Contains(get_memory_info))
    {
      remove_info_tracking(get_memory_info);
    }
    else
    {
      add_info_tracking(get_memory_info);
    }
  }
}
