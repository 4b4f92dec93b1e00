/*
 * Builds the debug menu's UI pages: each page method creates a FunctionMenu, fills it with
 * label-to-action entries read from current game state, and hands it to open_sub_menu. Every page
 * passes itself in as the menu's Populate callback, and some also set an auto-refresh interval, so
 * a page can be rebuilt from fresh state instead of keeping old labels. FunctionMenu names itself
 * after the method that constructed it, which it reads from the stack trace. A single static
 * StringBuilder serves both that naming and the loading ellipsis, so each user resets it before
 * writing. The tutorial listeners close the popup list and switch the skip button on or off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public partial class DebugMenu : MonoBehaviour
{
#region fields
	/// <summary>
	/// Ordered grid cells, each flagged as the opponent's or not. The path runs around the edge of
	/// columns 0–6 and rows 0–4, starting at column 0 row 2, then winds inward and covers 33 of the
	/// 35 cells.
	/// </summary>
	private static readonly BoneChainSpawnData[] BONE_CHAIN_SPAWN_DATA = new BoneChainSpawnData[]
	{
		new BoneChainSpawnData(){ Col = 0, Row = 2, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 0, Row = 1, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 0, Row = 0, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 1, Row = 0, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 2, Row = 0, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 3, Row = 0, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 4, Row = 0, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 5, Row = 0, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 6, Row = 0, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 6, Row = 1, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 6, Row = 2, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 6, Row = 3, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 6, Row = 4, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 5, Row = 4, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 4, Row = 4, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 3, Row = 4, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 2, Row = 4, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 1, Row = 4, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 0, Row = 4, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 0, Row = 3, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 1, Row = 3, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 2, Row = 3, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 3, Row = 3, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 4, Row = 3, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 5, Row = 3, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 4, Row = 2, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 3, Row = 2, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 2, Row = 2, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 1, Row = 1, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 2, Row = 1, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 3, Row = 1, IsOpponent = true },
		new BoneChainSpawnData(){ Col = 4, Row = 1, IsOpponent = false },
		new BoneChainSpawnData(){ Col = 5, Row = 1, IsOpponent = true }
	};
	private struct BoneChainSpawnData
	{
		public int Col;
		public int Row;
		public bool IsOpponent;
	}

	private enum XPOperation
	{
		Clear,
		Add1,
		Add5,
		Add10,
		Add25,
		Add100,
		Add500,
		Add1000,
		Add2500,
		Add10000,
		Add50000,
		Add100000,
		Add250000,
		Add1000000
	}

	/// <summary>
	/// Scratch buffer shared by the ellipsis builder and every FunctionMenu constructor. Each user
	/// sets Length to 0 before appending, so its contents hold only until the next FunctionMenu is
	/// created.
	/// </summary>
	private static StringBuilder s_string_builder = new StringBuilder();
#endregion
#region methods
	private void on_ui_menu()
	{
		// Passing on_ui_menu as Populate lets the page rebuild itself, with a 0.5 interval, so the
		// counter and toggle labels below can be refreshed from current state.
		FunctionMenu function_menu = new FunctionMenu(on_ui_menu, 0.5f);

		// Reshow entries appear only while the screen still holds cached data it can display
		// again.
		if(ScreenChestOpen.HasCachedData)
		{
			function_menu.insert_into_menu("Reshow Chest Open", () =>
			{
				MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenChestOpen>().show(UIShowSource.Untracked);
			});
		}
						    
		if(ScreenPlayerUpgrading.HasCachedData)
		{
			function_menu.insert_into_menu("Reshow Player Level Up", () =>
			{
				MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenPlayerUpgrading>().show(UIShowSource.Untracked);
			});
		}

		function_menu.insert_into_menu("Card Upgrade...", on_card_upgrade);
		function_menu.insert_into_menu("Change Debug Anchor", change_anchor);
						
		// The COLOR_ACTIVE prefix becomes part of the dictionary key, so the same item with and
		// without the highlight counts as two different labels.
		string active_force_delay = (PopupDisplayName.DebugForceDelay ? COLOR_ACTIVE : string.Empty);
		function_menu.insert_into_menu(active_force_delay + "Force Name Change Delay", () =>
		{
			// The action only ever sets the flag to true; no entry on this page sets it back to
			// false.
			PopupDisplayName.DebugForceDelay = true;
		});

		function_menu.insert_into_menu("Game Data Protect...", on_game_data_protect_menu);
		function_menu.insert_into_menu("Hide Widget", toggle_visibility);
		// The label holds the value from when the page was populated, so after a toggle it stays
		// stale until the page is built again.
		function_menu.insert_into_menu("Home Screen Debug: " + ScreenHome.ShouldShowDisplayDebug.ToString(), () =>
		{
			ScreenHome.ShouldShowDisplayDebug = !ScreenHome.ShouldShowDisplayDebug;
		});
		function_menu.insert_into_menu("Localization...", on_localization_menu);
		function_menu.insert_into_menu("Match Making Screens...", on_match_making_screens_menu);
		function_menu.insert_into_menu("Rate Us...", on_rate_us_menu);
		function_menu.insert_into_menu("Settings", () =>
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSettings>().show(UIShowSource.Untracked);
		});
		function_menu.insert_into_menu("Swipe Navigation...", on_swipe_navigation_menu);
		function_menu.insert_into_menu("Tutorials...", on_tutorials_menu);
		function_menu.insert_into_menu("No Internet...", on_no_internet_menu);
		function_menu.insert_into_menu("PopupWelcomeBackVideoOffer...", on_popup_welcome_back_video_offer_menu);
		function_menu.insert_into_menu("PopupUpgradesReady...", on_popup_upgrades_ready_menu);
		function_menu.insert_into_menu("CardUpgradeAvailable Notice...", on_notice_card_upgrade_available_menu);
		function_menu.insert_into_menu("CardNew Notice...", on_notice_card_new_menu);


		int pending_flyoffs = UIManager.HUDBottom.PendingChestCardFlyoffs;
		string pending_flyoffs_active = (pending_flyoffs > 0 ? COLOR_ACTIVE : string.Empty);
		// No action is given, so this row only displays a value and runs the no-op when chosen.
		function_menu.insert_into_menu("Pending Chest Card Flyoffs: " + pending_flyoffs_active + pending_flyoffs.ToString());

		function_menu.insert_into_menu("Screen Overlap...", on_screen_overlap_menu);
		function_menu.insert_into_menu("Tooltips...", on_tooltips_menu);
				
		open_sub_menu(function_menu, true);
	}

	private void on_localization_menu()
	{
		FunctionMenu function_menu = new FunctionMenu(on_localization_menu);

		List<string> languages = new List<string>()
		{
			"Chinese (Simplified)",
			"Chinese (Traditional)",
			"Dutch",
			"English",
			"French",
			"German",
			"Italian",
			"Japanese",
			"Korean",
			"Magenta",
			"Norwegian",
			"Portuguese",
			"Russian",
			"Spanish",
			"Swedish"
		};

		for(int i = 0; i < languages.Count; ++i)
		{
			// Copying into a loop-local variable gives each lambda its own language. If the
			// lambdas captured i, all of them would see its value after the loop ends, which is
			// past the last element.
			string language = languages[i];
			// The comparison is an exact string match, so the highlight needs UIManager.Language
			// to use this exact spelling, for example "Chinese (Simplified)".
			string active = (UIManager.Language == language ? COLOR_ACTIVE : string.Empty);
			function_menu.insert_into_menu(active + language, () =>
			{
				set_language(language);
			});
		}

		open_sub_menu(function_menu, true);
	}

	private void on_match_making_screens_menu()
	{
		FunctionMenu function_menu = new FunctionMenu(on_match_making_screens_menu);
		
		function_menu.insert_into_menu("ScreenMatchMakingArena", () =>
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenMatchMakingArena>().show(UIShowSource.Untracked);
		});

		function_menu.insert_into_menu("ScreenMatchMakingDeck", () =>
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenMatchMakingDeck>().show(UIShowSource.Untracked);
		});

		open_sub_menu(function_menu, true);
	}

	private void on_no_internet_menu()
	{
		FunctionMenu function_menu = new FunctionMenu(on_no_internet_menu);

		function_menu.insert_into_menu("Show", () =>
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show(null, UIShowSource.Untracked);
		});

		open_sub_menu(function_menu, true);
	}

	private void on_swipe_navigation_menu()
	{
		FunctionMenu function_menu = new FunctionMenu(on_swipe_navigation_menu);

		// The value is read once each time the page is populated. The buttons below change it
		// through change_drag_threshold.
		float drag_threshold = MonoBehaviourSingleton<ScreenManager>.Instance.SwipeDragBeginThreshold;
		function_menu.insert_into_menu(string.Format("Drag Threshold: {0}", drag_threshold));
		function_menu.insert_into_menu("-10", () => change_drag_threshold(-10f));
		function_menu.insert_into_menu("-1", () => change_drag_threshold(-1f));
		function_menu.insert_into_menu("+1", () => change_drag_threshold(1f));
		function_menu.insert_into_menu("+10", () => change_drag_threshold(10f));

		open_sub_menu(function_menu, true);
	}

	private void on_screen_overlap_menu()
	{
		// The 0.1 interval lets the loading dots and the IsDone checks be redone often while the
		// two screens load asynchronously.
		FunctionMenu function_menu = new FunctionMenu(on_screen_overlap_menu, 0.1f);
		ScreenManager screen_manager = MonoBehaviourSingleton<ScreenManager>.Instance;

		// get_async runs every time this page is populated. The lambdas below capture these
		// handles and are added only after IsDone was true, so they read Asset only once loading
		// has finished.
		AsyncResult<ScreenCardCollection> screen_card_collection_async = screen_manager.get_async<ScreenCardCollection>(null);
		AsyncResult<ScreenClans> screen_clans_async = screen_manager.get_async<ScreenClans>(null);

		// This must come after the FunctionMenu constructor above, which also clears and fills
		// this shared builder.
		s_string_builder.Length = 0;
		// The dot count cycles from 1 to 4 twice per second. At unscaledTime 1.7, (int)3.4 = 3,
		// then 3 % 4 = 3, and adding 1 gives four dots.
		for(int i = 0, cnt = 1 + ((int) (Time.unscaledTime * 2.0f) % 4); i < cnt; ++i)
		{ 
			s_string_builder.Append('.');
		}

		string ellipsis = s_string_builder.ToString();

		if(screen_card_collection_async.IsDone)
		{
			function_menu.insert_into_menu(COLOR_ACTIVE + "Show ScreenCardCollection", () => screen_card_collection_async.Asset.show(UIShowSource.Untracked));
		}
		else
		{
			function_menu.insert_into_menu("Loading ScreenCardCollection" + ellipsis);
		}

		if(screen_clans_async.IsDone)
		{
			function_menu.insert_into_menu(COLOR_ACTIVE + "Show ScreenClans", () => screen_clans_async.Asset.show(UIShowSource.Untracked));
		}
		else
		{
			function_menu.insert_into_menu("Loading ScreenClans" + ellipsis);
		}

		// These two entries show both screens one right after the other, in opposite orders.
		if(screen_card_collection_async.IsDone && screen_clans_async.IsDone)
		{
			function_menu.insert_into_menu(COLOR_ACTIVE + "Show ScreenClans then ScreenCardCollection", () =>
			{
				screen_clans_async.Asset.show(UIShowSource.Untracked);
				screen_card_collection_async.Asset.show(UIShowSource.Untracked);
			});
			function_menu.insert_into_menu(COLOR_ACTIVE + "Show ScreenCardCollection then ScreenClans", () =>
			{
				screen_card_collection_async.Asset.show(UIShowSource.Untracked);
				screen_clans_async.Asset.show(UIShowSource.Untracked);
			});
		}

		open_sub_menu(function_menu, true);
	}

	private void on_tooltips_menu()
	{
		FunctionMenu function_menu = new FunctionMenu(on_tooltips_menu, 0.1f);

		function_menu.insert_into_menu("Purge Memory", delegate ()
		{
			purge();
		});

		function_menu.insert_into_menu("Active Tooltips: " + MonoBehaviourSingleton<TooltipManager>.Instance.Tooltips.Count);

		open_sub_menu(function_menu, true);
	}

	private void purge()
	{
		ResourceManager.flush();
		ResourceManager.unload_unused_assets_next_frame();
	}

	private void change_drag_threshold(float delta)
	{
		// No clamp is applied, so a threshold of 5 changed by the -10 entry becomes -5.
		float drag_threshold = MonoBehaviourSingleton<ScreenManager>.Instance.SwipeDragBeginThreshold + delta;
		MonoBehaviourSingleton<ScreenManager>.Instance.debug_set_swipe_drag_begin_threshold(drag_threshold);
		// This is called after the setter, so the refresh sees the updated threshold.
		refresh_menu();
	}

	private void set_language(string language)
	{
		UIManager.Language = language;
	}

	private void show_popup<T>() where T : PopupBase
	{
		PopupBase popup = MonoBehaviourSingleton<PopupManager>.Instance.get<T>();
		// The popup list closes only when a popup of type T was found. Otherwise nothing happens
		// and the list stays open.
		if(popup != null)
		{
			popup.show(UIShowSource.Untracked);
			close_popup_list();
		}
	}

	private void on_tutorial_show_listener(TutorialBase tutorial)
	{
		// When a tutorial shows, an open popup list is closed. The skip button's visibility then
		// follows m_show_skip_buttons.
		if(m_popup_list.isOpen)
		{
			m_popup_list.Close();
		}

		NGUITools.SetActive(m_button_skip, m_show_skip_buttons);
	}

	private void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		NGUITools.SetActive(m_button_skip, false);
	}

	private void on_skip_tutorial_battle_rewards_listener(BattleRewards rewards)
	{
		// Unsubscribing first means the handler reacts to only one rewards event per subscription,
		// even when no tutorial battle is pending.
		BattleManager.on_battle_rewards_available_event -= on_skip_tutorial_battle_rewards_listener;

		if(m_skip_tutorial_battle != null)
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.skip_tutorial(m_skip_tutorial_battle);
			m_skip_tutorial_battle.dismiss();
			// The field is cleared after skipping and dismissing, so a later rewards event cannot
			// act on the same tutorial again.
			m_skip_tutorial_battle = null;
		}
	}
#endregion

	/// <summary>
	/// Holds one menu page: a dictionary from label to action, plus the Populate callback, refresh
	/// interval and click flags the page was created with.
	/// </summary>
	private class FunctionMenu
	{
		public Dictionary<string, System.Action> FunctionDictionary
		{
			get;
			private set;
		}

		public System.Action Populate
		{
			get;
			private set;
		}

		public float AutoRefreshInterval
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			private set;
		}

		public bool CanClickRepeat
		{
			get;
			private set;
		}

		public bool RefreshOnAction
		{
			get;
			private set;
		}
		
		public FunctionMenu(System.Action populate, float auto_refresh_interval = 0f, bool can_click_repeat = false)
		{
			Populate = populate;
			FunctionDictionary = new Dictionary<string, System.Action>();
			AutoRefreshInterval = auto_refresh_interval;
			CanClickRepeat = can_click_repeat;
			
			// Frame 1 is the method that called this constructor. A page made in on_ui_menu is
			// named "on_ui_menu", and one made in a method that takes a float gets a name like
			// "name:System.Single".
			MethodBase method = new StackTrace().GetFrame(1).GetMethod();
			DebugMenu.s_string_builder.Length = 0;
			DebugMenu.s_string_builder.Append(method.Name);
			ParameterInfo[] parameters = method.GetParameters();
			for(int i = 0; i < parameters.Length; ++i)
			{
				DebugMenu.s_string_builder.Append(':').Append(parameters[i].ParameterType);
			}
			Name = DebugMenu.s_string_builder.ToString();
		}

		public void insert_into_menu(string item_name)
		{
			insert_into_menu(item_name, no_op);
		}

		public void insert_into_menu(string item_name, System.Action action_to_execute, bool update_on_action = false)
		{
			// A null action is dropped entirely and also leaves RefreshOnAction unchanged.
			if(action_to_execute == null)
			{
				return;
			}

			// Only SEPARATOR labels are made unique, by appending dashes: the second becomes
			// SEPARATOR + "-" and the third SEPARATOR + "--".
			if(item_name == SEPARATOR)
			{
				while(FunctionDictionary.ContainsKey(item_name))
				{
					item_name += "-";
				}
			}

			// Any other repeated label keeps its first action, and later inserts with the same
			// text are ignored.
			if(!FunctionDictionary.ContainsKey(item_name))
			{
				FunctionDictionary.Add(item_name, action_to_execute);
			}

			// This is set on every call with a non-null action, including duplicate labels that
			// were not added. It therefore holds the flag from the most recent call rather than
			// one flag per item.
			RefreshOnAction = update_on_action;
		}

		private void no_op() { }
	}

	private class ABVariableData
	{
		public string LeanplumName { get; set; }
		public ABTestManager.ABVariableData LeanplumData { get; set; }
		public object RESTfulValue { get; set; }
	}
}
