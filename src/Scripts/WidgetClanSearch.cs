/*
 * Drives the clan search screen: it takes a name or tag phrase and the trophy, region,
 * member-count and joinable filters from the setting widgets, asks ClanManager for matching or
 * recommended clans, and shows the reply in a scrollable grid. Each request subscribes a listener
 * to a static ClanManager event just before the call, and that listener unsubscribes itself before
 * it fills the grid. Results go through a pooled list of row data objects, so repeated searches
 * reuse them. Enabling the screen clears the results and returns the search text and every filter
 * to its default.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

///
/// Searching for clans
/// 
public class WidgetClanSearch : ResourceBase
{
    #region FIELDS

    /// <summary>
    /// When true, enabling the screen or clearing the search text loads recommended clans instead
    /// of leaving the results grid empty.
    /// </summary>
    [SerializeField]
    private bool m_show_recommended_clans = false;
    
    /// 
    /// Reference to button for clearing search
    /// 
    [SerializeField]
    private UIButton m_button_clear_search = null;

    /// 
    /// Reference to clan name input field
    /// 
    [SerializeField]
    private UIInput m_input_clan_search_phrase = null;

    /// 
    /// Reference to label for no search results
    /// 
    [SerializeField]
    private UILabel m_label_no_results = null;

    /// 
    /// Reference to parent game object for advanced search menu
    /// 
    [SerializeField]
    private GameObject m_parent_advanced_search = null;

    /// 
    /// Reference to scrollable table for base search results
    /// 
    [SerializeField]
    private UIScrollableGrid m_scrollable_base_search_results = null;
    
    /// 
    /// Interactable widget for setting clan name filter argument
    /// 
    [SerializeField]
    private WidgetClanSettingRegion m_widget_setting_region = null;
    
    /// 
    /// Interactable widget for setting clan name filter argument
    /// 
    [SerializeField]
    private WidgetClanSettingTrophy m_widget_setting_trophy = null;
    
    /// 
    /// Interactable widget for setting clan name filter argument
    /// 
    [SerializeField]
    private WidgetClanSettingMemberCount m_widget_setting_member_count_min = null;
    
    /// 
    /// Interactable widget for setting clan name filter argument
    /// 
    [SerializeField]
    private WidgetClanSettingMemberCount m_widget_setting_member_count_max = null;
    
    /// 
    /// Interactable widget for setting clan name filter argument
    /// 
    [SerializeField]
    private WidgetClanSettingJoinableClans m_widget_setting_joinable_clans = null;

    /// <summary>
    /// Row data handed to the grid; entry i is filled from clans[i] of the latest result.
    /// </summary>
    private List<WidgetScrollableClan.WidgetData> m_data = new List<WidgetScrollableClan.WidgetData>(64);

    /// <summary>
    /// Spare row data objects taken out of m_data when a result shrank, reused before any new ones
    /// are allocated.
    /// </summary>
    private List<WidgetScrollableClan.WidgetData> m_data_pool = new List<WidgetScrollableClan.WidgetData>(64);

    #endregion
    #region METHODS

    public override void localize_strings()
    {
        base.localize_strings();

        m_input_clan_search_phrase.defaultText = Localization.Get("PHRASE_TYPE_CLAN_NAME_OR_CLAN_TAG");
        m_input_clan_search_phrase.apply_inactive_color();
    }

    ///
    /// Button 'Search' in the base search menu OnClick() handler
    /// 
    public void on_search_click()
    {
        search();
    }

    private void search()
    {
        // The advanced filter panel closes on every search, which is why the handler that hides it
        // also starts a search.
        NGUITools.SetActive(m_parent_advanced_search, false);

        // Subscribed right before the request; on_clans_search_finished_listener removes itself on
        // the first result, so it handles exactly one reply.
        ClanManager.on_clans_search_finished_event += on_clans_search_finished_listener;
        // The region filter is sent as null until ClanManager reports its region data as loaded.
        MonoBehaviourSingleton<ClanManager>.Instance.search_clan(m_input_clan_search_phrase.value,
                                                                 m_widget_setting_trophy.Value, 
                                                                 MonoBehaviourSingleton<ClanManager>.Instance.IsClanRegionDataLoaded ? m_widget_setting_region.Value : null, 
                                                                 m_widget_setting_member_count_min.Value, 
                                                                 m_widget_setting_member_count_max.Value, 
                                                                 m_widget_setting_joinable_clans.Value);
    }

    public void on_hide_advanced_search_click()
    {
        search();
    }

    public void on_show_advanced_search_click()
    {
        NGUITools.SetActive(m_parent_advanced_search, true);
    }

    public void on_search_phrase_change()
    {
        // The clear button is visible only while the phrase has at least one character.
        var show_clear_search_button = m_input_clan_search_phrase.value.Length > 0;
        NGUITools.SetActive(m_button_clear_search, show_clear_search_button);
    }

    public void on_search_phrase_submit()
    {
        search();
    }

    public void on_clear_search_click()
    {
        m_input_clan_search_phrase.value = string.Empty;

        if (m_show_recommended_clans)
        {
            // One-shot subscription, matched by the unsubscribe in
            // on_clans_recommended_finished_listener.
            ClanManager.on_clans_recommended_finished_event += on_clans_recommended_finished_listener;
            MonoBehaviourSingleton<ClanManager>.Instance.get_recommended_clans();
        }
        else
        {
            m_scrollable_base_search_results.rebuild(null);
        }
    }

    private void on_clans_recommended_finished_listener(Clan[] clans)
    {
        ClanManager.on_clans_recommended_finished_event -= on_clans_recommended_finished_listener;

        populate_results(clans);
    }

    private void on_clans_search_finished_listener(Clan[] clans)
    {
        ClanManager.on_clans_search_finished_event -= on_clans_search_finished_listener;

        populate_results(clans);
    }

    private void populate_results(Clan[] clans)
    {
        // A null result counts as zero clans, so the loops below simply move every entry into the
        // pool.
        int clan_count = (clans == null) ? 0 : clans.Length;
        
        // release excess data into pool
        while (m_data.Count > clan_count)
        {
            // Entries are taken from the tail so that no others shift. Example: with 5 entries
            // shown and 3 clans returned, entries 4 and then 3 move into the pool.
            m_data_pool.Add(m_data[m_data.Count - 1]);
            m_data.RemoveAt(m_data.Count - 1);
        }

        // pull data from pool to meet demand if possible
        while (m_data.Count < clan_count)
        {
            // Pooled objects are used first, and new ones are allocated only when the pool is
            // empty. Example: with 3 entries, 6 clans and 2 pooled objects, 2 are reused and 1 is
            // created.
            if (m_data_pool.Count > 0)
            {
                m_data.Add(m_data_pool[m_data_pool.Count - 1]);
                m_data_pool.RemoveAt(m_data_pool.Count - 1);
            }
            else
            {
                m_data.Add(new WidgetScrollableClan.WidgetData());
            }
        }

        // populate data with clans
        for (int i = 0; i < clan_count; ++i)
        {
            // Each entry gets its clan and its position, so row order matches the order
            // ClanManager returned.
            m_data[i].populate(clans[i], i);
        }

        // The grid gets a new array on each call, though the row objects inside it are the reused
        // ones.
        m_scrollable_base_search_results.rebuild(m_data.ToArray());
        // The no-results label appears for both a null and an empty result.
        NGUITools.SetActive(m_label_no_results, clans == null || clans.Length == 0);
    }
    
    private void OnEnable()
    {
        m_scrollable_base_search_results.rebuild(null);
        
        NGUITools.SetActive(m_parent_advanced_search, false);
        NGUITools.SetActive(m_label_no_results, false);

        if (m_show_recommended_clans)
        {
            ClanManager.on_clans_recommended_finished_event += on_clans_recommended_finished_listener;
            MonoBehaviourSingleton<ClanManager>.Instance.get_recommended_clans();
        }

        m_input_clan_search_phrase.value = string.Empty;
        NGUITools.SetActive(m_button_clear_search, false);

        // Every filter widget returns to its own configured default; the region widget may instead
        // wait for region data to finish loading.
        m_widget_setting_region.reset();
        m_widget_setting_trophy.reset();
        m_widget_setting_member_count_min.reset();
        m_widget_setting_member_count_max.reset();
        m_widget_setting_joinable_clans.reset();
    }

    private void Awake()
    {
        // Unity runs Awake before the first OnEnable, so the grid is set up before OnEnable first
        // rebuilds it.
        m_scrollable_base_search_results.setup();
    }

    #endregion
}
