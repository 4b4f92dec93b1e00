/*
 * Drives a paged NGUI popup-list debug menu and builds its resource, player-setting, quest and
 * shop sub-menus. Each builder creates a FunctionMenu, passing itself (or a closure that re-calls
 * it with the same argument) as the first argument, adds rows, and calls open_sub_menu.
 * open_sub_menu pushes the menu onto m_menu_stack and set_current_menu copies one page of keys,
 * starting at m_function_index, into the popup. refresh_buttons then places the paging arrows.
 * refresh_menu calls Populate on the current menu to rebuild it, either from a row's action or
 * from Update's auto-refresh timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class DebugMenu : MonoBehaviour
{
    /// <summary>
    /// Flips the menu between the left and right screen sides, keeping the info anchor's corner on
    /// the same side, and saves the choice.
    /// </summary>
    private void change_anchor()
    {
        if (m_anchor_primary.side == UIAnchor.Side.Left)
        {
            m_anchor_primary.side = UIAnchor.Side.Right;
            m_anchor_secondary.side = UIAnchor.Side.BottomRight;
        }
        else
        {
            m_anchor_primary.side = UIAnchor.Side.Left;
            m_anchor_secondary.side = UIAnchor.Side.BottomLeft;
        }
        m_popup_list.Close();
        // Negating x mirrors the list around its parent's origin, so a list at x = 150 moves to x
        // = -150 on the other side.
        m_popup_list.transform.localPosition = new Vector3(-m_popup_list.transform.localPosition.x, m_popup_list.transform.localPosition.y, 0f);
        reposition_info();

        // Only the primary side is stored, because the secondary side always follows from it in
        // the branches above.
        SaveSystem.set_enum(SAVE_KEY_ANCHOR, m_anchor_primary.side);
    }

    /// <summary>
    /// Hides both paging arrows and closes the list after a 0.1 second delay rather than
    /// immediately.
    /// </summary>
    private void close_popup_list()
    {
        GameHelper.wait_to_call(this, () =>
        {
            NGUITools.SetActive(m_button_up.gameObject, false);
            NGUITools.SetActive(m_button_down.gameObject, false);
            m_popup_list.Close();
        }, 0.1f, false);
    }

    /// <summary>
    /// Pops the current menu and reopens the one beneath it, starting from its first page. Example:
    /// with a stack of [main, resources, gold], gold is popped and resources is shown. With one
    /// menu or fewer on the stack, nothing is popped and the list is only closed.
    /// </summary>
    private void go_back_a_menu()
    {
        m_function_index = 0;
        if (m_menu_stack.Count > 1)
        {
            m_menu_stack.Pop();
            // Passing false stops the menu being pushed again, since it is already the top of the
            // stack.
            open_sub_menu(m_menu_stack.Peek(), false);
        }
        else
        {
            m_popup_list.Close();
        }
    }

    /// <summary>
    /// Shows a menu, pushing it onto the navigation stack unless add_to_stack is false or the top
    /// of the stack has the same Name. Only a push resets m_function_index. When refresh_menu
    /// rebuilds the displayed menu under the same name, the current page is kept and the stack does
    /// not grow.
    /// </summary>
    private void open_sub_menu(FunctionMenu menu, bool add_to_stack = true)
    {
        m_popup_list.Close();

        // Don't add the last menu twice to the stack. This happens when going from one menu to another and then back.
        if (m_menu_stack.Count > 0 && m_menu_stack.Peek().Name == menu.Name)
        {
            add_to_stack = false;
        }

        if (add_to_stack)
        {
            m_function_index = 0;
            m_menu_stack.Push(menu);
        }

        // The items must be set before the list is clicked open, so the drop-down is built from
        // the new page.
        set_current_menu(menu);
        m_popup_list.OnClick();
        refresh_buttons();

        // When the menu allows repeated clicks, each drop-down row gets an OnClickRepeater.
        // Holding a row then keeps sending "OnPress" at m_repeater_click_rate after
        // m_repeater_delay. The null check covers a list that produced no drop-down.
        if (menu.CanClickRepeat && m_popup_list.DropDownList != null)
        {
            foreach (Transform child in m_popup_list.DropDownList.transform)
            {
                OnClickRepeater c = child.gameObject.AddComponent<OnClickRepeater>();
                c.Message = "OnPress";
                c.ClickRate = m_repeater_click_rate;
                c.Delay = m_repeater_delay;
            }
        }
    }

    /// <summary>
    /// Shows or hides the up and down paging arrows and moves them beside the first row and the
    /// second-to-last row of the list. They are always hidden while the list is closed.
    /// </summary>
    private void refresh_buttons()
    {
        if (!m_popup_list.isOpen)
        {
            NGUITools.SetActive(m_button_up.gameObject, false);
            NGUITools.SetActive(m_button_down.gameObject, false);
            return;
        }

        NGUITools.SetActive(m_button_up.gameObject, m_function_index > 0);
        // Down stays visible while keys remain past the current window, and the count includes the
        // Back entry. Example: with a window of 10, an index of 10 and 25 keys, 25 > 20, so Down
        // is shown.
        NGUITools.SetActive(m_button_down.gameObject, m_current_menu.FunctionDictionary.Keys.Count > (m_function_index + MAX_NUM_ITEMS));

        // On the left side the arrows are pushed right by the list's background width, so they sit
        // past its outer edge. The -4 and 5 are small fixed nudges.
        var offset = new Vector3((m_anchor_primary.side == UIAnchor.Side.Left ? m_popup_list.background_width : 0f) - 4f, 5f, 0f);

        m_button_up.transform.position = m_popup_list.get_label_position(0);
        // Count - 2 targets the row before the last one, which is the Back row on every menu
        // except the main menu.
        m_button_down.transform.position = m_popup_list.get_label_position(m_popup_list.items.Count - 2);

        m_button_up.transform.localPosition += offset;
        m_button_down.transform.localPosition += offset;

        m_button_up.pivot = m_button_down.pivot = m_anchor_primary.side == UIAnchor.Side.Left ? UIWidget.Pivot.TopLeft : UIWidget.Pivot.TopRight;

        // The colliders are resized after moving and re-pivoting, so the clickable area matches
        // where the arrows now are.
        m_button_up.ResizeCollider();
        m_button_down.ResizeCollider();
    }

    /// <summary>
    /// Rebuilds the current menu through its Populate delegate and records the time, which Update
    /// uses to schedule the next auto-refresh. It does nothing before any menu has been set.
    /// </summary>
    private void refresh_menu()
    {
        if (m_current_menu == null)
        {
            return;
        }

        m_current_menu.Populate();
        m_last_refresh_time = Time.time;
    }

    private void reposition_info()
    {
        // When the info panel is anchored bottom-right, the label shifts left by the background's
        // width plus its x offset, so the text starts at the background's left edge. Example:
        // width 300 and x 10 give x = -310. Otherwise the label stays at 0.
        m_label_info.transform.localPosition = new Vector3((m_anchor_secondary.side == UIAnchor.Side.BottomRight) ? (-m_background_info.width - m_background_info.transform.localPosition.x) : 0f, 0f, 0f);
    }

    /// <summary>
    /// Adds display-only rows to a menu. A string becomes one row per '\n'-separated line, an
    /// object[] becomes one row per element's ToString, and anything else becomes a single row.
    /// Every row starts with prefix. Example: "a\nb" with prefix "  " gives the rows "  a" and "
    /// b".
    /// </summary>
    private void print_data(FunctionMenu menu, object raw_data, string prefix = "")
    {
        if (raw_data is string) // handles strings, might be multiline
        {
            var lines = (raw_data as string).Split(new[] { '\n' });
            for (int i = 0; i < lines.Length; i++)
            {
                menu.insert_into_menu(prefix + lines[i]);
            }
        }
        else if (raw_data is object[]) // deal with subdata
        {
            var objects = raw_data as object[];
            for (int i = 0; i < objects.Length; i++)
            {
                menu.insert_into_menu(prefix + objects[i].ToString());
            }
        }
        else // handles everything else
        {
            menu.insert_into_menu(prefix + raw_data.ToString());
        }
    }

    /// <summary>
    /// Makes menu current and fills the popup with one window of its keys, starting at
    /// m_function_index.
    /// </summary>
    private void set_current_menu(FunctionMenu menu)
    {
        // This local copy shadows the class constant, so taking one slot for Back below changes
        // only this call's window size.
        int MAX_NUM_ITEMS = DebugMenu.MAX_NUM_ITEMS;

        m_current_menu = menu;

        // Back is added to the dictionary once per menu instance, and only for menus whose
        // Populate is not create_main_menu. Delegate equality compares both the target and the
        // method. Only the call that inserts Back shrinks the window by one. On later calls the
        // key is already present, and the full window is used.
        if (!(m_current_menu.FunctionDictionary.ContainsKey(BACK_SELECTION)))
        {
            if (menu.Populate != create_main_menu)
            {
                m_current_menu.insert_into_menu(BACK_SELECTION, go_back_a_menu, false);
                --MAX_NUM_ITEMS;
            }
        }

        m_popup_list.items = new List<string>();

        // The window walks the dictionary's key order, which includes Back wherever it was
        // inserted.
        var all_keys = new List<string>(m_current_menu.FunctionDictionary.Keys);

        // determine starting point
        for (int i = m_function_index; i < all_keys.Count && m_popup_list.items.Count < MAX_NUM_ITEMS; ++i)
        {
            m_popup_list.items.Add(all_keys[i]);
        }

        // make sure all menus have go back except for main menu
        if (m_popup_list.items.last() != BACK_SELECTION && menu.Populate != create_main_menu)
        {
            m_popup_list.items.Add(BACK_SELECTION);
        }
    }

    /// <summary>
    /// Updates the arrows first. While any tutorial is active, only the skip button's visibility is
    /// set, from m_show_skip_buttons, and the panel is left as it is. Otherwise the panel is
    /// activated, and an open list is refreshed so its rows are current.
    /// </summary>
    private void show_if_available()
    {
        refresh_buttons();
        
        if (TutorialManager.Instance.is_any_active())
        {
            NGUITools.SetActive(m_button_skip, m_show_skip_buttons);
            return;
        }
        
        NGUITools.SetActive(m_panel.gameObject, true);

        if (m_popup_list.isOpen)
        {
            refresh_menu();
        }
    }

    /// <summary>
    /// Deactivating and then reactivating the active object makes Unity run OnDisable and OnEnable
    /// on its components, re-initialising the menu's layout. An inactive object is left untouched.
    /// </summary>
    private void toggle_game_object()
    {
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);

            if (m_popup_list.isOpen)
            {
                refresh_menu();
            }
        }
    }

    private void on_screen_resize_listener()
    {
        toggle_game_object();
    }

    private void on_socket_ping_listener(PingInfo ping_info)
    {
        // Keeps only the most recent ping info, replacing any earlier value.
        m_last_socket_ping_info = ping_info;
    }

    /// <summary>
    /// Drops the cached variables and clears the flag on every logout, whatever the success
    /// argument says.
    /// </summary>
    private void on_player_logout_listener(bool success)
    {
        m_has_restful_ab_variables = false;
        if (m_ab_variables != null)
        {
            m_ab_variables.Clear();
        }
    }

    /// <summary>
    /// Closes the list when another popup appears. Calling refresh_buttons after Close hides the
    /// paging arrows along with it.
    /// </summary>
    private void on_popup_show_listener(PopupBase popup)
    {
        if (m_popup_list.isOpen)
        {
            m_popup_list.Close();
            refresh_buttons();
        }
    }

    // === Helper Methods ======================================================

    private string color_wrap(string text, string color)
    {
        // Wraps text in an NGUI colour tag followed by COLOR_END. A null or empty color returns
        // the text unchanged.
        return string.IsNullOrEmpty(color) ? text : color + text + COLOR_END;
    }

    /// <summary>
    /// Picks true_color or false_color from value and wraps text in it.
    /// </summary>
    private string color_wrap_bool(string text, bool value, string true_color = "[92CD00]", string false_color = "[515151]")
    {
        string color = value ? true_color : false_color;
        return color_wrap(text, color);
    }

    /// <summary>
    /// Prints the bool itself ("True" or "False") in the colour that matches it.
    /// </summary>
    private string color_wrap_bool(bool value, string true_color = "[92CD00]", string false_color = "[515151]")
    {
        return color_wrap_bool(value.ToString(), value, true_color, false_color);
    }

    /// <summary>
    /// Runs each frame. While the info label is visible, it calls every info function and joins the
    /// results with newlines, so functions returning "A" and "B" give "A\nB". While the list is
    /// open, scrolling pages the list. Otherwise, the menu rebuilds once its AutoRefreshInterval
    /// has passed.
    /// </summary>
    private void Update()
    {
        if (m_label_info.gameObject.activeSelf && m_info_functions.Count > 0)
        {
            var builder = m_info_functions[0]();

            for (int x = 1; x < m_info_functions.Count; x++)
            {
                builder += "\n" + m_info_functions[x]();
            }

            m_label_info.text = builder;
            reposition_info();
        }

        if (!m_popup_list.isOpen)
        {
            return;
        }

        var val = Input.GetAxis("Mouse ScrollWheel");

        if (val > 0f)
        {
            on_up_click();
        }
        else if (val < 0f)
        {
            on_down_click();
        }
        else if (m_current_menu.AutoRefreshInterval > 0.0f && (Time.time - m_last_refresh_time) >= m_current_menu.AutoRefreshInterval)
        {
            refresh_menu();
        }
    }

    // === Debug Functions =====================================================

    // --- Resource Functions ---

    private void change_resource_amount(PlayerResourceType resource_type, int delta)
    {
        if (delta > 0)
        {
            PlayerResourceManager.Instance.add_amount(resource_type, delta, PlayerResourceSource.DebugMenu);
        }
        else
        {
            PlayerResourceManager.Instance.remove_amount(resource_type, Mathf.Min(PlayerResourceManager.Instance.get_amount(resource_type), Mathf.Abs(delta)), PlayerResourceSource.DebugMenu);
        }
        PopupManager.Instance.show_pending_popups();
    }
    
    /// <summary>
    /// Sets trophies to the first value in the next arena's range. Example: with a range starting
    /// at 400 and 350 trophies held, 50 are added. The arena list is indexed by ArenaID + 1, which
    /// on_resource_add_menu only offers while a later arena exists.
    /// </summary>
    private void go_to_next_arena()
    {
        Arena next_arena = ArenaManager.Instance.Arenas[Main.PlayerProfileManager.LocalProfile.ArenaID + 1];
        int delta = next_arena.TrophyRangeStart - PlayerResourceManager.Instance.get_amount(PlayerResourceType.Trophy);
        change_resource_amount(PlayerResourceType.Trophy, delta);
    }
    
    /// <summary>
    /// Sets trophies to the last value of the previous arena's range. Example: with 420 trophies
    /// and a range ending at 399, delta is 21 and -21 is passed, leaving 399.
    /// </summary>
    private void go_to_previous_arena()
    {
        Arena previous_arena = ArenaManager.Instance.Arenas[Main.PlayerProfileManager.LocalProfile.ArenaID - 1];
        int delta = PlayerResourceManager.Instance.get_amount(PlayerResourceType.Trophy) - previous_arena.TrophyRangeEnd;
        change_resource_amount(PlayerResourceType.Trophy, -delta);
    }

    // --- Menus ---

    private void on_resource_menu()
    {
        var menu = new FunctionMenu(on_resource_menu, 0.0f, false);
        menu.insert_into_menu("Gems...", () => on_resource_sub_menu(PlayerResourceType.CurrencyPremium), false);
        menu.insert_into_menu("Gold...", () => on_resource_sub_menu(PlayerResourceType.CurrencySoft), false);
        menu.insert_into_menu("Trophies...", () => on_resource_sub_menu(PlayerResourceType.Trophy), false);
        menu.insert_into_menu("XP...",  () => on_resource_sub_menu(PlayerResourceType.XP), false);
        menu.insert_into_menu("Reset All", () => { }, false);
        open_sub_menu(menu);
    }
    
    /// <summary>
    /// Rows for adding fixed amounts of one resource. The first row is a title with no action.
    /// </summary>
    private void on_resource_add_menu(PlayerResourceType resource_type)
    {
        var menu = new FunctionMenu(() => on_resource_add_menu(resource_type), 0.0f, false);
        string name = StringDefinitions.debug_get_english_name(resource_type);
        menu.insert_into_menu(name);
        menu.insert_into_menu("+1", () => change_resource_amount(resource_type, 1), false);
        menu.insert_into_menu("+10", () => change_resource_amount(resource_type, 10), false);
        menu.insert_into_menu("+100", () => change_resource_amount(resource_type, 100), false);
        menu.insert_into_menu("+1,000", () => change_resource_amount(resource_type, 1000), false);
        menu.insert_into_menu("+10,000", () => change_resource_amount(resource_type, 10000), false);
        menu.insert_into_menu("+100,000", () => change_resource_amount(resource_type, 100000), false);
        menu.insert_into_menu("+1,000,000", () => change_resource_amount(resource_type, 1000000), false);
        // Next Arena is only offered for trophies while the current arena is not the last one,
        // which keeps the index in go_to_next_arena in range.
        if (resource_type == PlayerResourceType.Trophy && Main.PlayerProfileManager.LocalProfile.ArenaID < ArenaManager.Instance.Arenas.Count - 1)
        {
            menu.insert_into_menu("Next Arena", go_to_next_arena, false);
        }
        open_sub_menu(menu);
    }

    /// <summary>
    /// Shows the resource name and its current amount as display rows, plus links to the add and
    /// subtract menus. The amount is read when the menu is built, so it updates only when the menu
    /// is rebuilt.
    /// </summary>
    private void on_resource_sub_menu(PlayerResourceType resource_type)
    {
        var menu = new FunctionMenu(() => on_resource_sub_menu(resource_type), 0.0f, false);
        string name = StringDefinitions.debug_get_english_name(resource_type);
        int amount = PlayerResourceManager.Instance.get_amount(resource_type);
        menu.insert_into_menu(name);
        menu.insert_into_menu(amount.ToString());
        menu.insert_into_menu("Add...", () => on_resource_add_menu(resource_type), false);
        menu.insert_into_menu("Subtract...", () => on_resource_subtract_menu(resource_type), false);

        if (resource_type == PlayerResourceType.XP)
        {
            menu.insert_into_menu("[BB0000]Clear " + name, () => { }, false);
        }

        open_sub_menu(menu);
    }
    
    /// <summary>
    /// Mirrors the add menu with negative deltas. change_resource_amount caps each removal at the
    /// current balance.
    /// </summary>
    private void on_resource_subtract_menu(PlayerResourceType resource_type)
    {
        var menu = new FunctionMenu(() => on_resource_subtract_menu(resource_type), 0.0f, false);
        string name = StringDefinitions.debug_get_english_name(resource_type);
        menu.insert_into_menu(name);
        menu.insert_into_menu("-1", () => change_resource_amount(resource_type, -1), false);
        menu.insert_into_menu("-10", () => change_resource_amount(resource_type, -10), false);
        menu.insert_into_menu("-100", () => change_resource_amount(resource_type, -100), false);
        menu.insert_into_menu("-1,000", () => change_resource_amount(resource_type, -1000), false);
        menu.insert_into_menu("-10,000", () => change_resource_amount(resource_type, -10000), false);
        menu.insert_into_menu("-100,000", () => change_resource_amount(resource_type, -100000), false);
        menu.insert_into_menu("-1,000,000", () => change_resource_amount(resource_type, -1000000), false);
        // Previous Arena is only offered for trophies while ArenaID is above 1.
        if (resource_type == PlayerResourceType.Trophy && Main.PlayerProfileManager.LocalProfile.ArenaID > 1)
        {
            menu.insert_into_menu("Previous Arena", go_to_previous_arena, false);
        }
        open_sub_menu(menu);
    }

    // --- Player Settings ---

    private void on_player_settings_menu()
    {
        var menu = new FunctionMenu(on_player_settings_menu, 0.0f, false);

        m_player_settings_keys = new Dictionary<string, List<string>>();
        char[] trim_chars = new char[] { ':' };
        foreach (var kvp in Main.PlayerSettingsManager.Settings)
        {
            string[] key_parts = kvp.Key.Split(trim_chars, 2);
            string prefix = key_parts.Length >= 1 ? key_parts[0] : kvp.Key;
            List<string> suffixes;    
            if (!m_player_settings_keys.TryGetValue(prefix, out suffixes))
            {
                suffixes = new List<string>();
                m_player_settings_keys[prefix] = suffixes;
            }
            suffixes.Add(kvp.Key);
        }
        foreach (string prefix in m_player_settings_keys.Keys.OrderBy(x => x))
        {
            // Each iteration's closure captures its own prefix, so every row opens its own group.
            menu.insert_into_menu(prefix, () => on_player_settings_prefix_menu(prefix), false);
        }

        open_sub_menu(menu);
    }
    
    /// <summary>
    /// Lists the full keys in one group, sorted. An unknown or empty group opens a menu with only
    /// the Back row.
    /// </summary>
    private void on_player_settings_prefix_menu(string prefix)
    {
        var menu = new FunctionMenu(() => on_player_settings_prefix_menu(prefix), 0.0f, false);
        
        List<string> suffixes;
        if (!m_player_settings_keys.TryGetValue(prefix, out suffixes)
            || suffixes == null
            || suffixes.Count == 0)
        {
            open_sub_menu(menu);
            return;
        }
        
        // Sorting happens in place, so the list stored in m_player_settings_keys also stays
        // sorted.
        suffixes.Sort();
        for (int i = 0; i < suffixes.Count; i++)
        {
            // Copying into key, declared inside the loop, gives each closure its own value instead
            // of the shared loop index.
            string key = suffixes[i];
            menu.insert_into_menu(key, () => on_player_settings_value_menu(key), false);
        }
        open_sub_menu(menu);
    }
    
    /// <summary>
    /// Shows one setting and step buttons suited to its type. The type is tested in the order bool,
    /// int, float, double, and the first match wins. Each button writes the value captured at build
    /// time plus its step, then calls refresh_menu, which rebuilds this menu with the new value as
    /// the next base.
    /// </summary>
    private void on_player_settings_value_menu(string key)
    {
        var menu = new FunctionMenu(() => on_player_settings_value_menu(key), 0.0f, false);
        
        menu.insert_into_menu(key);
        
        PlayerSetting setting;
        if (!Main.PlayerSettingsManager.Settings.TryGetValue(key, out setting))
        {
            open_sub_menu(menu);
            return;
        }
        
        bool value_bool;
        int value_int;
        float value_float;
        double value_double;
        
        if (ObjectHelper.try_get_bool(setting.Value, out value_bool))
        {
            // A bool gets a single row that toggles it.
            menu.insert_into_menu($"Value: {value_bool.ToString()}", () =>
            {
                Main.PlayerSettingsManager.set_bool(key, !value_bool);
                refresh_menu();
            }, false);
        }
        else if (ObjectHelper.try_get_int(setting.Value, out value_int))
        {
            menu.insert_into_menu($"Value: {value_int.ToString("N0")}");
            menu.insert_into_menu("+1", () =>
            {
                Main.PlayerSettingsManager.set_int(key, value_int + 1);
                refresh_menu();
            }, false);
            menu.insert_into_menu("+10", () =>
            {
                Main.PlayerSettingsManager.set_int(key, value_int + 10);
                refresh_menu();
            }, false);
            menu.insert_into_menu("+1000", () =>
            {
                Main.PlayerSettingsManager.set_int(key, value_int + 1000);
                refresh_menu();
            }, false);
            menu.insert_into_menu("-1", () =>
            {
                Main.PlayerSettingsManager.set_int(key, value_int - 1);
                refresh_menu();
            }, false);
            menu.insert_into_menu("-10", () =>
            {
                Main.PlayerSettingsManager.set_int(key, value_int - 10);
                refresh_menu();
            }, false);
            menu.insert_into_menu("-10000", () =>
            {
                Main.PlayerSettingsManager.set_int(key, value_int - 10000);
                refresh_menu();
            }, false);
        }
        else if (ObjectHelper.try_get_float(setting.Value, out value_float))
        {
            menu.insert_into_menu($"Value: {value_float.ToString()}");
            menu.insert_into_menu("+0.1", () =>
            {
                Main.PlayerSettingsManager.set_float(key, value_float + 0.1f);
                refresh_menu();
            }, false);
            menu.insert_into_menu("+1.0", () =>
            {
                Main.PlayerSettingsManager.set_float(key, value_float + 1.0f);
                refresh_menu();
            }, false);
            menu.insert_into_menu("+10.0", () =>
            {
                Main.PlayerSettingsManager.set_float(key, value_float + 10.0f);
                refresh_menu();
            }, false);
            menu.insert_into_menu("-0.1", () =>
            {
                Main.PlayerSettingsManager.set_float(key, value_float - 0.1f);
                refresh_menu();
            }, false);
            menu.insert_into_menu("-1.0", () =>
            {
                Main.PlayerSettingsManager.set_float(key, value_float - 1.0f);
                refresh_menu();
            }, false);
            menu.insert_into_menu("-10.0", () =>
            {
                Main.PlayerSettingsManager.set_float(key, value_float - 10.0f);
                refresh_menu();
            }, false);
        }
        else if (ObjectHelper.try_get_double(setting.Value, out value_double))
        {
            menu.insert_into_menu($"Value: {value_double.ToString()}");
            menu.insert_into_menu("+0.1", () =>
            {
                Main.PlayerSettingsManager.set_double(key, value_double + 0.1);
                refresh_menu();
            }, false);
            menu.insert_into_menu("+1.0", () =>
            {
                Main.PlayerSettingsManager.set_double(key, value_double + 1.0);
                refresh_menu();
            }, false);
            menu.insert_into_menu("+10.0", () =>
            {
                Main.PlayerSettingsManager.set_double(key, value_double + 10.0);
                refresh_menu();
            }, false);
            menu.insert_into_menu("-0.1", () =>
            {
                Main.PlayerSettingsManager.set_double(key, value_double - 0.1);
                refresh_menu();
            }, false);
            menu.insert_into_menu("-1.0", () =>
            {
                Main.PlayerSettingsManager.set_double(key, value_double - 1.0);
                refresh_menu();
            }, false);
            menu.insert_into_menu("-10.0", () =>
            {
                Main.PlayerSettingsManager.set_double(key, value_double - 10.0);
                refresh_menu();
            }, false);
        }
        else
        {
            // Values of any other type are shown read-only.
            menu.insert_into_menu($"Value: {setting.Value.ToString()}");
        }
        
        open_sub_menu(menu);
    }

    // --- Quests ---

    private void on_quest_menu()
    {
        var menu = new FunctionMenu(on_quest_menu, 1.0f, false);

        menu.insert_into_menu($"Quest Count: {ChestManager.Instance.DebugQuestCount}");
        menu.insert_into_menu("Reset", () => { }, false);
        
        ChestQuest chest = ChestManager.Instance.QuestChest;
        if (chest == null)
        {
            open_sub_menu(menu);
            return;
        }
        
        menu.insert_into_menu(SEPARATOR);
        
        QuestObjective objective = chest.Objectives.first();
        if (objective != null)
        {
            menu.insert_into_menu($"{objective.EnglishName}: {objective.Current} / {objective.Target}");
        }

        // Progress rows appear while the quest is in progress, and unlock rows with the remaining
        // time while it is unlocking.
        if (chest.IsInProgress)
        {
            menu.insert_into_menu("+1", () => { }, false);
            menu.insert_into_menu("+10", () => { }, false);
            menu.insert_into_menu("Complete", () => { }, false);
        }
        else if (chest.IsUnlocking)
        {
            menu.insert_into_menu($"Unlocking: {StringDefinitions.build_timer(chest.UnlockSecondsRemaining, 3)}");
            menu.insert_into_menu($"Unlock in 30 seconds", () => { }, false);
            menu.insert_into_menu($"Unlock in 5 seconds", () => { }, false);
            menu.insert_into_menu($"Unlock now", () => { }, false);
        }
        
        menu.insert_into_menu("Change Objective...", on_quest_objective_menu, false);
        menu.insert_into_menu("Override Timer Duration...", () => on_override_chest_type_timer_duration(ChestType.Quest), false);

        open_sub_menu(menu);
    }

    /// <summary>
    /// Lists the objective types only when a quest chest exists. Otherwise it opens with just Back.
    /// </summary>
    private void on_quest_objective_menu()
    {
        var menu = new FunctionMenu(on_quest_objective_menu, 0.0f, false);
        
        ChestQuest chest = ChestManager.Instance.QuestChest;
        if (chest == null)
        {
            open_sub_menu(menu);
            return;
        }

        menu.insert_into_menu("Unit Kills", () => { }, false);
        menu.insert_into_menu("Tower Damage", () => { }, false);
        menu.insert_into_menu("Battles Won", () => { }, false);
        menu.insert_into_menu("Unit Damage", () => { }, false);
        menu.insert_into_menu("Unit Spawns", () => { }, false);
        menu.insert_into_menu("Mana Spent", () => { }, false);
        menu.insert_into_menu("Battles Completed", () => { }, false);

        open_sub_menu(menu);
    }

    // --- Shop ---

    private void on_shop_menu()
    {
        var menu = new FunctionMenu(on_shop_menu, 0.0f, false);

        menu.insert_into_menu("Card Weights", on_shop_card_weights_menu, false);
        menu.insert_into_menu("Refresh Products", () => { }, false);
        menu.insert_into_menu("IAP...", on_iap_menu, false);
        menu.insert_into_menu("Packs...", on_packs_menu, false);

        open_sub_menu(menu);
    }

    /// <summary>
    /// Shows "Loading" until the card weight data is available. After that, each category gets a
    /// header row, then one row per card with its base ID, name and weight. Each card row opens
    /// that card's formula values.
    /// </summary>
    private void on_shop_card_weights_menu()
    {
        var menu = new FunctionMenu(on_shop_card_weights_menu, 0.0f, false);

        if (ProductManager.Instance.DebugCardWeights == null)
        {
            menu.insert_into_menu("Loading");
            open_sub_menu(menu);
            return;
        }

        foreach (var categories in ProductManager.Instance.DebugCardWeights)
        {
            menu.insert_into_menu($"-- {categories.Key} --");

            foreach (var card in categories.Value)
            {
                var definition = Main.CardManager.get_definition_external(card.Key);
                menu.insert_into_menu($"[{definition.BaseID}] {definition.EnglishName}: {card.Value}", () => on_shop_card_formula_values_menu(card.Key), false);
            }
        }

        menu.insert_into_menu("Refresh", () => { }, false);
        menu.insert_into_menu("Force Update", () => { }, false);
        open_sub_menu(menu);
    }

    /// <summary>
    /// Shows "Loading" until the formula data exists. After that, it shows the card ID and one row
    /// per formula entry. An ID with no entry shows only the ID.
    /// </summary>
    private void on_shop_card_formula_values_menu(string card_base_id)
    {
        var menu = new FunctionMenu(() => on_shop_card_formula_values_menu(card_base_id), 0.0f, false);

        if (ProductManager.Instance.DebugCardFormulaValues == null)
        {
            menu.insert_into_menu("Loading");
            open_sub_menu(menu);
            return;
        }

        menu.insert_into_menu(card_base_id);

        Dictionary<string, object> values;
        if (ProductManager.Instance.DebugCardFormulaValues.TryGetValue(card_base_id, out values))
        {
            foreach (var kvp in values)
            {
                menu.insert_into_menu($"{kvp.Key}: {kvp.Value}");
            }
        }

        open_sub_menu(menu);
    }

    /// <summary>
    /// Sums the pending, valid unconsumed and invalid unconsumed receipts into one count. It then
    /// links to the receipt lists and a delete-all action.
    /// </summary>
    private void on_iap_menu()
    {
        var menu = new FunctionMenu(on_iap_menu, 0.1f, false);

        int receipts = Singleton<IAPReceiptManager>.Instance.all_pending_receipts.Count()
            + Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts.Count()
            + Singleton<IAPReceiptManager>.Instance.all_invalid_unconsumed_receipts.Count();
        menu.insert_into_menu($"Receipts ({receipts})...", () => on_receipts_menu(), false);
        menu.insert_into_menu($"Timed Out Receipts ({PopupProcessing.TimedOutReceiptIDs.Length})...", () => on_timed_out_receipts_menu(), false);
        // Deletes the receipts whose IDs come from get_all_receipts, then rebuilds the menu so the
        // counts shown above update.
        menu.insert_into_menu("Delete All Receipts", () =>
        {
            Singleton<IAPReceiptManager>.Instance.delete_receipts(get_all_receipts().Select(r => r.receipt_id));
            refresh_menu();
        }, false);
        menu.insert_into_menu($"Seconds Until Consume Retry: {ProductManager.Instance.SecondsUntilConsumeRetry}");

        open_sub_menu(menu);
    }
}
