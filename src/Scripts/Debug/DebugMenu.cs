/*
 * Builds the debug menu's pages for external offers, A/B variables, logging and loot drops, and
 * drives the popup list that shows them. Each page method creates a FunctionMenu, adds labelled
 * entries with optional actions and hands the menu to open_sub_menu. Selecting an entry runs the
 * action looked up by its label in FunctionDictionary. Labels are formatted from live manager
 * state when a page is built, so they show new values only after the page is rebuilt through
 * refresh_menu. The A/B variable pages share m_ab_variables and m_has_restful_ab_variables, which
 * are filled first from local data and later merged with a server response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;
using UnityEngine;

public partial class DebugMenu : MonoBehaviour
{
	#region Menu Items

	#region External Offers

	/// <summary>
	/// Root
	/// </summary>
	void on_external_offers_menu()
	{
		var menu = new FunctionMenu(on_external_offers_menu, 0.5f);
		
		// The label is formatted once while the page is built, so it shows the cached state at
		// that moment.
		menu.insert_into_menu($"Video Cached: {MonoBehaviourSingleton<ExternalOfferManager>.Instance.IsVideoChestUpgradeCached}");
		menu.insert_into_menu("Get Rewards", () => MonoBehaviourSingleton<ExternalOfferManager>.Instance.get_rewards());

		// The response override page is offered only in debug builds.
		if (Debug.isDebugBuild)
		{
			menu.insert_into_menu($"Response Override...", on_external_offers_editor_menu);
		}

		// This entry appears only while at least one offer is Pending.
		if (MonoBehaviourSingleton<ExternalOfferManager>.Instance.Offers.Any(x => x.Status == ExternalOfferStatus.Pending))
		{
			menu.insert_into_menu("Force All to ReadyToConsume", () =>
			{
				MonoBehaviourSingleton<ExternalOfferManager>.Instance.Offers.ForEach(x => { });
			});
		}

		// The label carries the offer count read when the page is built.
		menu.insert_into_menu($"Offers({MonoBehaviourSingleton<ExternalOfferManager>.Instance.Offers.Count})...", on_external_offers_info_menu);
		menu.insert_into_menu("Offerwall Event...", on_external_offers_offer_wall_event_menu);

		menu.insert_into_menu("Reset...", on_external_offers_reset_menu);
		
		open_sub_menu(menu);
	}

	/// <summary>
	/// Editor
	/// </summary>
	void on_external_offers_editor_menu()
	{
		var menu = new FunctionMenu(on_external_offers_editor_menu, 0.5f);

		// Offerwall
		{
			var setting = MonoBehaviourSingleton<ExternalOfferManager>.Instance.DebugOfferWallShowSetting;
			// Each click calls increment on the manager's setting object. The label shows the new
			// Response only once the page is rebuilt.
			menu.insert_into_menu($"Offerwall Show: {setting.Response}", () => setting.increment());

			// The S2S entry is listed only while the show setting is not Disabled, so moving the
			// show setting to Disabled hides it on the next rebuild.
			if (setting.Response != ExternalOfferManager.EditorAutoResponseType.Disabled)
			{
				var s2s = MonoBehaviourSingleton<ExternalOfferManager>.Instance.DebugOfferWallS2SSetting;
				menu.insert_into_menu($"Offerwall S2S: {s2s.Response}", () => s2s.increment());
			}
		}

		// Video
		{
			var setting = MonoBehaviourSingleton<ExternalOfferManager>.Instance.DebugVideoShowSetting;
			menu.insert_into_menu($"Video Show: {setting.Response}", () => setting.increment());

			// Same rule as the offerwall block: the video S2S entry is hidden while video show is
			// Disabled.
			if (setting.Response != ExternalOfferManager.EditorAutoResponseType.Disabled)
			{
				var s2s = MonoBehaviourSingleton<ExternalOfferManager>.Instance.DebugVideoS2SSetting;
				menu.insert_into_menu($"Video S2S: {s2s.Response}", () => s2s.increment());
			}
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Offerwall Event
	/// </summary>
	void on_external_offers_offer_wall_event_menu()
	{
		var menu = new FunctionMenu(on_external_offers_offer_wall_event_menu, 0f);

		menu.insert_into_menu("Closed in 60 sec", () => { });
		menu.insert_into_menu("Closed in 30 sec", () => { });
		menu.insert_into_menu("Gone in 60 sec", () => { });
		menu.insert_into_menu("Gone in 30 sec", () => { });
		menu.insert_into_menu("Start Now", () => { });

		// Reset View Time
		menu.insert_into_menu("Reset Last Popup View Time", () =>
		{
			// Writing 0.0 under this player setting key resets the stored last popup view time.
			Main.PlayerSettingsManager.set_double("OfferWall::PopupEventStartedViewed", 0.0);
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Reset
	/// </summary>
	void on_external_offers_reset_menu()
	{
		var menu = new FunctionMenu(on_external_offers_reset_menu);

		// Shop
		{
			menu.insert_into_menu("Reroll Shop...", on_external_offers_reroll_shop_video_reward_menu);
		}

		menu.insert_into_menu("Reset All", () => { });

		menu.insert_into_menu("Eliminate Daily Limit Cooldown", () => { });

		menu.insert_into_menu($"Reset Video Chest ({MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumVideosAvailableChestUpgrade})", () => { });

		menu.insert_into_menu($"Reset Video Shop ({MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumVideosAvailableShop})", () => { });

		menu.insert_into_menu($"Reset Offerwall ({MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumOfferWallPremiumOffersReadyToConsume})", () => { });

		open_sub_menu(menu);
	}

	/// <summary>
	/// Reset - Shop
	/// </summary>
	void on_external_offers_reroll_shop_video_reward_menu()
	{
		var menu = new FunctionMenu(on_external_offers_reroll_shop_video_reward_menu);

		// Adds one entry per ExternalOfferRewardType value, in the order Enum.GetValues returns
		// them (sorted by value), and leaves out Invalid.
		var types = Enum.GetValues(typeof(ExternalOfferRewardType));
		for (int i = 0; i < types.Length; ++i)
		{
			var item_type = (ExternalOfferRewardType)types.GetValue(i);
			if (item_type == ExternalOfferRewardType.Invalid)
			{
				continue;
			}

			menu.insert_into_menu(item_type.ToString(), () => { });
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// List (Server Debug)
	/// </summary>
	void on_external_offers_info_menu()
	{
		var menu = new FunctionMenu(on_external_offers_info_menu, 0.5f);

		// The offer list is read on every iteration. Each offer gets its own loop-scoped variable,
		// so every entry's lambda opens the action page for its own offer.
		for (int i = 0; i < MonoBehaviourSingleton<ExternalOfferManager>.Instance.Offers.Count; ++i)
		{
			var offer = MonoBehaviourSingleton<ExternalOfferManager>.Instance.Offers[i];
			// Shortens the ID to its first three characters plus the three characters that end one
			// before the last, so "abcdefgh" becomes "abc...efg". A null or empty ID shows "NULL".
			// A non-empty ID shorter than four characters makes Substring throw.
			string id = string.IsNullOrEmpty(offer.ID) ? "NULL" : offer.ID.Substring(0, 3) + "..." + offer.ID.Substring(offer.ID.Length - 4, 3);
			menu.insert_into_menu($"{offer.ItemType.ToString()},{offer.Status.ToString()},{id}", () => on_external_offers_action_menu(offer));
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Actions (Server Debug)
	/// </summary>
	/// <param name="offer"></param>
	void on_external_offers_action_menu(ExternalOfferBase offer)
	{
		// The first argument is a lambda that captures the offer, so invoking it rebuilds this
		// page for the same offer object with its current Status.
		var menu = new FunctionMenu(() => on_external_offers_action_menu(offer), 0.5f);
		// Uses the same shortening as the list page. The header entry is added without an action.
		string id = string.IsNullOrEmpty(offer.ID) ? "NULL" : offer.ID.Substring(0, 3) + "..." + offer.ID.Substring(offer.ID.Length - 4, 3);
		menu.insert_into_menu($"{offer.ItemType.ToString()},{offer.Status.ToString()},{id}");

		// The actions depend on Status. Pending offers can be cancelled or forced, ReadyToConsume
		// offers can be consumed, and any other status shows only the header.
		if (offer.Status == ExternalOfferStatus.Pending)
		{
			menu.insert_into_menu($"Cancel", () =>
			{
				offer.cancel();
			});

			menu.insert_into_menu($"Force to ReadyToConsume", () => { });

			// Compares the offer's age in seconds with the A/B threshold. An offer created 30
			// seconds ago under a threshold of 60 still gets this entry; once its age reaches the
			// threshold, the entry is omitted.
			if ((Main.Date - offer.DateCreated).TotalSeconds < ABVariables.VIDEO_AUTO_AWARD_THRESHOLD.Value)
			{
				menu.insert_into_menu($"Force Auto Reward Time", () => { });
			}
		}
		else if (offer.Status == ExternalOfferStatus.ReadyToConsume)
		{
			menu.insert_into_menu($"Consume", () =>
			{
				offer.consume();
			});
		}

		open_sub_menu(menu);
	}

	#endregion

	/// <summary>
	/// Leanplum
	/// </summary>
	private void on_leanplum_menu()
	{
		var menu = new FunctionMenu(on_leanplum_menu);

		menu.insert_into_menu("Variables...", on_leanplum_variables_menu);
		// The label shows the attribute EnvironmentManager currently reports.
		menu.insert_into_menu("Environment Attribute: " + EnvironmentManager.get_leanplum_attribute(), on_environment_attribute_menu);

		// Both exports pass an empty string as the first argument and differ only in the value
		// type they export.
		menu.insert_into_menu("Export Dashboard", () => { Singleton<ABVariableFileOverrides>.Instance.export_variable_state(string.Empty, ABTestManager.VariableValueType.Dashboard); });
		menu.insert_into_menu("Export Current", () => { Singleton<ABVariableFileOverrides>.Instance.export_variable_state(string.Empty, ABTestManager.VariableValueType.Current); });

		open_sub_menu(menu);
	}

	void on_environment_attribute_menu()
	{
		var menu = new FunctionMenu(on_environment_attribute_menu);
		var names = EnvironmentManager.EnvironmentNames;

		// DEFAULT is highlighted with COLOR_ACTIVE when the out flag is true. Each named
		// environment is highlighted when it equals the returned attribute.
		string actual_attribute = EnvironmentManager.get_leanplum_attribute(out bool setting_explicitly);
		string default_prefix = setting_explicitly ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu($"{default_prefix}DEFAULT", () => set_environment_attribute_and_quit(EnvironmentManager.DEFAULT_LEANPLUM_ATTRIBUTE));

		for (int i = 0; i < names.Count; ++i)
		{
			string environment_name = names[i];

			string prefix = actual_attribute == environment_name ? COLOR_ACTIVE : string.Empty;
			// environment_name is declared inside the loop, so each lambda keeps its own name.
			menu.insert_into_menu($"{prefix}{environment_name}", () => set_environment_attribute_and_quit(environment_name));
		}

		open_sub_menu(menu);
	}

	void set_environment_attribute_and_quit(string environment_name)
	{
		EnvironmentManager.set_leanplum_attribute(environment_name);
		// The application quits right after the attribute is stored.
		Application.Quit();
	}

	void on_leanplum_list_menu(List<ABVariableData> list)
	{
		// The second argument switches between 0 and 1 depending on whether the server variables
		// have already arrived.
		var menu = new FunctionMenu(() => on_leanplum_list_menu(list), (m_has_restful_ab_variables ? 0f : 1f));

		for (int i = 0; i < list.Count; ++i)
		{
			var element = list[i];
			// Drops everything up to and including the first period, so
			// "responses.shared.segment.hits_until_distracted" becomes
			// "shared.segment.hits_until_distracted". A name without a period gives IndexOf -1, so
			// the whole name is kept.
			var trimmed = element.LeanplumName.Substring(element.LeanplumName.IndexOf('.') + 1);

			menu.insert_into_menu(trimmed, () => on_leanplum_variable_menu(element));
		}

		open_sub_menu(menu);
	}

	void on_leanplum_variable_menu(ABVariableData variable_data)
	{
		var menu = new FunctionMenu(() => on_leanplum_variable_menu(variable_data), (m_has_restful_ab_variables ? 0f : 1f));
		menu.insert_into_menu(variable_data.LeanplumName);

		// Entries created only from the REST response carry a RESTfulValue but no LeanplumData.
		// They stop right after this line, showing just the name and the server value.
		if (variable_data.RESTfulValue != null)
		{
			print_data(menu, variable_data.RESTfulValue, "RESTfulValue: ");
		}

		if (variable_data.LeanplumData == null)
		{
			open_sub_menu(menu);
			return;
		}

		menu.insert_into_menu(variable_data.LeanplumData.LocalName);

		print_data(menu, variable_data.LeanplumData.RawValue, "DashboardValue: ");

		// find looks the variable up by its full name. When found, its current value is shown,
		// prefixed with COLOR_ACTIVE while an override is enabled.
		var found = ABVariableBase.find(variable_data.LeanplumName);
		if (found != null)
		{
			menu.insert_into_menu(SEPARATOR);

			// The type checks run in the order string, bool, int, float. A found variable of any
			// other type adds only the separator.
			if (found is ABVariableString)
			{
				ABVariableString ab_string = found as ABVariableString;
				menu.insert_into_menu($"Value: {(ab_string.OverrideEnabled ? COLOR_ACTIVE : string.Empty)}{ab_string.Value.ToString()}");
			}
			else if (found is ABVariableBool)
			{
				ABVariableBool ab_bool = found as ABVariableBool;
				menu.insert_into_menu($"Value: {(ab_bool.OverrideEnabled ? COLOR_ACTIVE : string.Empty)}{ab_bool.Value.ToString()}", () => refresh_menu());
			}
			else if (found is ABVariableInt)
			{
				ABVariableInt ab_int = found as ABVariableInt;
				// "N0" formats with group separators and no decimals, so 12345 shows as 12,345
				// under an en-US culture.
				menu.insert_into_menu($"Value: {(ab_int.OverrideEnabled ? COLOR_ACTIVE : string.Empty)}{ab_int.Value.ToString("N0")}");
				menu.insert_into_menu("+1", () => refresh_menu());
				menu.insert_into_menu("+10", () => refresh_menu());
				menu.insert_into_menu("+1000", () => refresh_menu());
				menu.insert_into_menu("-1", () => refresh_menu());
				menu.insert_into_menu("-10", () => refresh_menu());
				menu.insert_into_menu("-10000", () => refresh_menu());
				menu.insert_into_menu("[BB0000]Clear", () => refresh_menu());
			}
			else if (found is ABVariableFloat)
			{
				ABVariableFloat ab_float = found as ABVariableFloat;
				menu.insert_into_menu($"Value: {(ab_float.OverrideEnabled ? COLOR_ACTIVE : string.Empty)}{ab_float.Value.ToString()}");
				menu.insert_into_menu("+0.1", () => refresh_menu());
				menu.insert_into_menu("+1.0", () => refresh_menu());
				menu.insert_into_menu("+10.0", () => refresh_menu());
				menu.insert_into_menu("-0.1", () => refresh_menu());
				menu.insert_into_menu("-1.0", () => refresh_menu());
				menu.insert_into_menu("-10.0", () => refresh_menu());
				menu.insert_into_menu("[BB0000]Clear", () => refresh_menu());
			}
		}

		open_sub_menu(menu);
	}

	void on_leanplum_variables_menu()
	{
		var menu = new FunctionMenu(on_leanplum_variables_menu, (m_has_restful_ab_variables ? 0f : 1f));


		// Build up the tree
		if (m_ab_variables == null)
		{
			// The tree is built only on the first opening and then reused. Later REST results
			// merge into the same dictionary.
			m_ab_variables = new Dictionary<string, List<ABVariableData>>(100);

			var data_list = ABTestManager.all_ab_variable_data;
			// Sorting by full name first keeps every category list in name order as entries are
			// appended.
			data_list.Sort((ABTestManager.ABVariableData x, ABTestManager.ABVariableData y) => x.LeanplumName.CompareTo(y.LeanplumName));

			for (int i = 0; i < data_list.Count; ++i)
			{
				string leanplum_name = data_list[i].LeanplumName;

				// Break up leanplum_name by '.'
				// eg: responses.shared.segment.hits_until_distracted = { "responses", "shared", "segment", "hits_until_distracted" }

				// Grab just the category for our key
				string keyname = leanplum_name;

				// The key is the text before the first period, so "responses.shared.x" goes under
				// "responses". A name with no period, or one starting with a period (index 0), is
				// used whole.
				int period_index = keyname.IndexOf('.');
				if (period_index > 0)
				{
					keyname = keyname.Substring(0, period_index);
				}

				// Create new list if necessary
				List<ABVariableData> list = null;
				// The out value is not used here; the indexer below fetches the list again after
				// it is created.
				if (!m_ab_variables.TryGetValue(keyname, out list))
				{
					m_ab_variables[keyname] = new List<ABVariableData>(5);
				}

				// There should only ever be one entry per Leanplum name
				m_ab_variables[keyname].Add(new ABVariableData
				{
					LeanplumName = leanplum_name,
					LeanplumData = data_list[i]
				});
			}
		}


		// Build up server ab variables
		if (!m_has_restful_ab_variables)
		{
			// Until a result sets m_has_restful_ab_variables, each opening of this page sends
			// another request. The page built now shows only what is already in the dictionary.
			RESTfulServerCallManager.send(RESTfulActionType.DebugABGetABVariables, on_debug_get_ab_variables_result);
		}


		// Setup menu
		foreach (var pair in m_ab_variables)
		{
			var list = pair.Value;
			// A category with one entry opens that variable directly. Larger categories open a
			// list page, marked by the trailing "...".
			if (list.Count == 1)
			{
				menu.insert_into_menu(pair.Key, () => on_leanplum_variable_menu(list[0]));
			}
			else
			{
				menu.insert_into_menu(pair.Key + "...", () => on_leanplum_list_menu(list));
			}
		}

		open_sub_menu(menu);
	}

	void on_debug_get_ab_variables_result(object obj)
	{
		RESTfulServerCallBase api = obj as RESTfulServerCallBase;

		// A failed validation returns before the flag is set, so the next opening of the variables
		// page sends the request again. A missing or non-dictionary payload below does the same.
		if (!RESTfulServerCallManager.validate_response(api, new[] { KEY_AB_VARIABLES }))
		{
			return;
		}

		// There are 3 possibilities when parsing data:
		// 1) We can find the Leanplum entry
		// 2) We can find parts of the Leanplum entry
		// 3) We can't find a Leanplum entry we need to create a new one

		// Goal is to update our existing list

		var variable_server = api.ResponseData[KEY_AB_VARIABLES] as IDictionary;
		if (variable_server == null)
		{
			return;
		}

		// Each top-level key is a category. Categories unknown locally get a new list, so
		// server-only variables still appear in the menu.
		foreach (DictionaryEntry category_iter in variable_server)
		{
			string category_name = category_iter.Key as string;
			if (category_name == null)
			{
				// uhh, this should absolutely not be possible...
				continue;
			}

			// Make sure category exists
			List<ABVariableData> category_list = null;
			if (!m_ab_variables.TryGetValue(category_name, out category_list))
			{
				category_list = new List<ABVariableData>(5);
				m_ab_variables[category_name] = category_list;
			}

			// Figure out individual items
			update_restful_ab_variables(category_iter.Value as IDictionary, category_list, category_name);

			// Sort when done
			category_list.Sort((ABVariableData x, ABVariableData y) => x.LeanplumName.CompareTo(y.LeanplumName));
		}

		// The flag is set only after the whole response is merged, and it stops further requests
		// from the variables page.
		m_has_restful_ab_variables = true;
	}

	/// <summary>
	/// Walks one category of the response recursively, building dotted names from name_prefix. For
	/// example, {"shared": {"x": 5}} under "responses" yields "responses.shared.x" with
	/// RESTfulValue 5. Every nested level is folded into the same top-level category list, and keys
	/// that are not strings are skipped.
	/// </summary>
	void update_restful_ab_variables(IDictionary server_data, List<ABVariableData> category_variables, string name_prefix)
	{
		if (server_data == null || category_variables == null)
		{
			return;
		}

		foreach (DictionaryEntry element in server_data)
		{
			string element_name = element.Key as string;
			if (element_name == null)
			{
				continue;
			}

			var leanplum_name = $"{name_prefix}.{element_name}";

			// If we have a IDictionary then we have a category and not a value
			if (element.Value is IDictionary)
			{
				update_restful_ab_variables(element.Value as IDictionary, category_variables, leanplum_name);
				continue;
			}

			// Lets assume it's a value for now
			var found = category_variables.Find(x => x.LeanplumName == leanplum_name);
			if (found == null)
			{
				found = new ABVariableData
				{
					LeanplumName = leanplum_name
				};
				category_variables.Add(found);
			}

			// A later value for the same name overwrites the earlier one.
			found.RESTfulValue = element.Value;
		}
	}

	private void on_logging_menu()
	{
		var menu = new FunctionMenu(on_logging_menu);

		menu.insert_into_menu("Clear Log File", () => { });

		var file_logging_prefix = FileLogger.IsEnabled ? COLOR_ACTIVE : string.Empty;
		// Each click flips FileLogger.IsEnabled, and the prefix marks it while it is on.
		menu.insert_into_menu(file_logging_prefix + "Enable File Logger", () => FileLogger.IsEnabled = !FileLogger.IsEnabled);
		menu.insert_into_menu(SEPARATOR);

		insert_toggle_logging(menu, "ActionQueue");
		insert_toggle_logging(menu, "GameMetrics");
		insert_toggle_logging(menu, "SocketIO");

		open_sub_menu(menu);
	}

	/// <summary>
	/// Each system's label is highlighted while its logging is enabled, and a click flips its state
	/// through toggle_logging.
	/// </summary>
	private void insert_toggle_logging(FunctionMenu menu, string system_id)
	{
		var file_logging_prefix = DebugManager.is_system_enabled(system_id) ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(file_logging_prefix + system_id, () => toggle_logging(system_id));
	}

	private void toggle_logging(string system_id)
	{
		if (DebugManager.is_system_enabled(system_id))
		{
			DebugManager.disable_system_logging(system_id);
		}
		else
		{
			DebugManager.enable_system_logging(system_id);
		}
	}

	void on_loot_drop_menu()
	{
		var menu = new FunctionMenu(on_loot_drop_menu, 1f);

		menu.insert_into_menu($"Available: {MonoBehaviourSingleton<LootDropManager>.Instance.DebugDropped} / {MonoBehaviourSingleton<LootDropManager>.Instance.DebugLimit}", () => { });
		string last_reset;
		// A stored reset time of 0 is shown as "never".
		if (MonoBehaviourSingleton<LootDropManager>.Instance.DebugLastReset == 0)
		{
			last_reset = "never";
		}
		else
		{
			// Converts the difference in seconds to hours with two decimals, so 5400 seconds gives
			// "1.50 hours ago".
			last_reset = TimeSpan.FromSeconds(Main.CurrentTime - MonoBehaviourSingleton<LootDropManager>.Instance.DebugLastReset).TotalHours.ToString("0.00") + " hours ago";
		}
		menu.insert_into_menu($"Last Reset: {last_reset}");

		// Each pending label opens a page that raises that counter by 1, 10, 100 or 1000.
		menu.insert_into_menu($"Pending Cards: {MonoBehaviourSingleton<LootDropManager>.Instance.PendingCards}...", on_loot_drop_rewards_add_cards_menu);
		menu.insert_into_menu($"Pending Premium: {MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencyPremium}...", on_loot_drop_rewards_add_currency_premium_menu);
		menu.insert_into_menu($"Pending Soft: {MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencySoft}...", on_loot_drop_rewards_add_currency_soft_menu);
		menu.insert_into_menu("Refresh Values", () => { });
		menu.insert_into_menu("Set Values...", on_loot_drop_set_values_menu);

		open_sub_menu(menu);
	}

	void on_loot_drop_rewards_add_cards_menu()
	{
		var menu = new FunctionMenu(on_loot_drop_rewards_add_cards_menu);

		// Each step adds to PendingCards directly on the manager instance.
		menu.insert_into_menu("+1", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCards++; });
		menu.insert_into_menu("+10", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCards += 10; });
		menu.insert_into_menu("+100", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCards += 100; });
		menu.insert_into_menu("+1000", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCards += 1000; });

		open_sub_menu(menu);
	}

	void on_loot_drop_rewards_add_currency_premium_menu()
	{
		var menu = new FunctionMenu(on_loot_drop_rewards_add_currency_premium_menu);

		menu.insert_into_menu("+1", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencyPremium++; });
		menu.insert_into_menu("+10", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencyPremium += 10; });
		menu.insert_into_menu("+100", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencyPremium += 100; });
		menu.insert_into_menu("+1000", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencyPremium += 1000; });

		open_sub_menu(menu);
	}

	void on_loot_drop_rewards_add_currency_soft_menu()
	{
		var menu = new FunctionMenu(on_loot_drop_rewards_add_currency_soft_menu);

		menu.insert_into_menu("+1", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencySoft++; });
		menu.insert_into_menu("+10", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencySoft += 10; });
		menu.insert_into_menu("+100", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencySoft += 100; });
		menu.insert_into_menu("+1000", () => { MonoBehaviourSingleton<LootDropManager>.Instance.PendingCurrencySoft += 1000; });

		open_sub_menu(menu);
	}

	void on_loot_drop_set_values_menu()
	{
		var menu = new FunctionMenu(on_loot_drop_set_values_menu);

		menu.insert_into_menu("Reset", () => { });

		menu.insert_into_menu("1 under limit", () => { });
		menu.insert_into_menu("2 under limit", () => { });
		menu.insert_into_menu("3 under limit", () => { });

		open_sub_menu(menu);
	}
	#endregion

	#region ACCESSORS

	public bool IsShowing
	{
		get
		{
			// Visibility follows the panel's own active flag, not that of its parents.
			return m_panel.gameObject.activeSelf;
		}
	}

	#endregion

	#region METHODS

	public void init()
	{
		// In sandbox, the menu deactivates itself and returns before subscribing to any events.
		if (Bootstrapper.IsSandbox)
		{
			NGUITools.SetActive(this, false);
			return;
		}

		// Popup list
		m_popup_list.value = "Debug";

		// Info
		m_background_info = m_label_info.GetComponentInChildren<UISprite>();
		// The info label starts hidden.
		NGUITools.SetActive(m_label_info, false);

		// Set our anchor
		var side = SaveSystem.get_enum(SAVE_KEY_ANCHOR, m_anchor_primary.side);
		// The saved anchor side defaults to the primary anchor's current side. When it is
		// BottomRight, the secondary anchor moves to TopLeft and the popup list's x position is
		// mirrored.
		if (side == UIAnchor.Side.BottomRight)
		{
			m_anchor_primary.side = UIAnchor.Side.BottomRight;
			m_anchor_secondary.side = UIAnchor.Side.TopLeft;
			m_popup_list.transform.localPosition = new Vector3(-m_popup_list.transform.localPosition.x, m_popup_list.transform.localPosition.y);
		}
		// These calls run after the anchor sides have been applied.
		reposition_info();
		refresh_buttons();

		// Subscribe
		MetaGamePlayer.on_player_logout_event += on_player_logout_listener;
		PopupBase.on_popup_show_event += on_popup_show_listener;
		SocketIOAdapterBase.on_socket_ping_event += on_socket_ping_listener;
		TutorialBase.on_tutorial_show_event += on_tutorial_show_listener;
		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		UICamera.onScreenResize += on_screen_resize_listener;

		// Covers both orders: if the card manager is already set up, the listener runs now with
		// true; otherwise it runs when the loaded event fires.
		if (Main.CardManager.IsSetup)
		{
			on_card_manager_loaded_listener(Main.CardManager, true);
		}
		else
		{
			Main.CardManager.on_loaded_event += on_card_manager_loaded_listener;
		}
	}

	public void toggle_visibility()
	{
		if (IsShowing)
		{
			// Hiding also deactivates the skip button, while showing goes through
			// show_if_available.
			NGUITools.SetActive(m_panel, false);
			NGUITools.SetActive(m_button_skip, false);
		}
		else
		{
			show_if_available();
		}
	}

	public void on_debug_click()
	{
		// The button isn't tagged with "ignore", so a click can still arrive while in sandbox
		// Just check if in sandbox and ignore it if so
		if (Bootstrapper.IsSandbox)
		{
			return;
		}

		// A click first closes an open popup. Otherwise it builds the main menu on first use or
		// rebuilds the current one.
		if (m_popup_list.isOpen)
		{
			m_popup_list.Close();
			refresh_buttons();
		}
		else if (m_current_menu == null)
		{
			create_main_menu();
		}
		else
		{
			refresh_menu();
		}
	}

	public void on_menu_item_selected()
	{
		if (m_current_menu == null)
		{
			return;
		}

		// Lookup our method
		Action method = null;
		// The popup's selected label is the key. A label with no match, or with a null action,
		// leads straight to the selection being cleared.
		if (m_current_menu.FunctionDictionary.TryGetValue(m_popup_list.value, out method) && method != null)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.ButtonAccept01);
			method();

			// The page is rebuilt after the action unless the menu allows repeated clicks.
			// RefreshOnAction forces the rebuild either way.
			if (!m_current_menu.CanClickRepeat || m_current_menu.RefreshOnAction)
			{
				refresh_menu();
			}
		}

		// Reset
		m_popup_list.value = null;
	}

	public void on_up_click()
	{
		// The click is ignored while the button is hidden.
		if (!m_button_up.gameObject.activeSelf)
		{
			return;
		}

		// With a back entry present, the page moves back by MAX_NUM_ITEMS - 1. If MAX_NUM_ITEMS
		// were 10 and the index 20, the new index would be 11, and the result never drops below 0.
		int skip = m_current_menu.FunctionDictionary.ContainsKey(BACK_SELECTION) ? (1) : 0;

		m_function_index = Math.Max(0, m_function_index - MAX_NUM_ITEMS + skip);
		refresh_menu();
	}

	public void on_down_click()
	{
		if (!m_button_down.gameObject.activeSelf)
		{
			return;
		}

		// With a back entry, the forward step is MAX_NUM_ITEMS - 1, and the index is capped so the
		// last page starts at Count - MAX_NUM_ITEMS. With 25 entries, a page size of 10 and a back
		// entry, index 0 moves to 9, then 9 moves to min(15, 18) = 15. With 5 entries, the cap is
		// 0.
		int skip = m_current_menu.FunctionDictionary.ContainsKey(BACK_SELECTION) ? (-1) : 0;

		m_function_index = Math.Min(Mathf.Max(0, m_current_menu.FunctionDictionary.Keys.Count - MAX_NUM_ITEMS), m_function_index + MAX_NUM_ITEMS + skip);
		refresh_menu();
	}

	#endregion
}
