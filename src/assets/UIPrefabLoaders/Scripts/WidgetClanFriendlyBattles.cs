/*
 * Friendly battles tab of the clan screen: a scrollable table over
 * FriendlyBattleManager.FriendlyBattles. While the feature is available, it keeps its own row list
 * in step with the manager on each battles update. When the feature is coming soon, it switches to
 * the coming-soon display and builds no rows. It also shows how many clan members are online, and
 * it resets the table when disabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class WidgetClanFriendlyBattles : UIScrollableTable {
    [SerializeField] private UIButton m_button_create_battle;
    [SerializeField] private GameObject[] m_display_available;
    [SerializeField] private GameObject[] m_display_coming_soon;
    [SerializeField] private UILabel m_label_no_battles;
	[SerializeField] private UILabel m_label_members_online;

    private List<ISortable> m_data = new List<ISortable>();

    public override IList<ISortable> Data {
        get {
            return m_data;
        }
    }

    public void on_friendly_battle_clicked() {
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanFriendlyBattleCreate>().show(UIShowSource.Untracked);
    }

    protected override WidgetTableLoader create_loader() {
        return UIPrefabReferences.instantiate<WidgetFriendlyBattleLoader>(m_table.transform);
    }

    /// <summary>
    /// Merges rather than rebuilds: stale entries are dropped and their loaders expired, surviving
    /// loaders are repopulated, and new battles are appended. The player's own battle then moves to
    /// the front before the table coroutine runs.
    /// </summary>
    protected override void refresh_data() {
        if (MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsComingSoon) {
            return;
        }

        List<FriendlyBattleData> battles = MonoBehaviourSingleton<FriendlyBattleManager>.Instance.FriendlyBattles;
        NGUITools.SetActive(m_label_no_battles, battles.Count == 0);
        // The create button is unavailable while the player is waiting for a battle.
        m_button_create_battle.IsAvailable = !MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsWaitingForBattle;

        // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
        for (int i = m_data.Count - 1; i >= 0; i--) {
            FriendlyBattleData battle_data = m_data[i] as FriendlyBattleData;
            FriendlyBattleData battle_data_exists = battles.FirstOrDefault(x => x == battle_data);
            WidgetTableLoader table_widget_exists = m_table_loaders.FirstOrDefault(x => x.Data == m_data[i]);
            if (battle_data_exists == null) {
                if (table_widget_exists != null) {
                    table_widget_exists.expire();
                }
                m_data.RemoveAt(i);
            } else if (table_widget_exists != null) {
                table_widget_exists.populate(m_data[i]);
            }
        }

        foreach (FriendlyBattleData new_battle in battles) {
            if (!m_data.Contains(new_battle)) {
                m_data.Add(new_battle);
            }
        }

        // Example: rows [A, B, C] with C created by the player become [C, A, B]; with a single row
        // there is nothing to move.
        if (m_data.Count > 1) {
            ISortable creator_battle = m_data.FirstOrDefault(x => (x as FriendlyBattleData).IsCreator);
            if (creator_battle != null) {
                m_data.Remove(creator_battle);
                m_data.Insert(0, creator_battle);
            }
        }

        StartCoroutine(update_table_coroutine());
    }

    protected override void OnEnable() {
        if (MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan == null) {
            return;
        }
        
        base.OnEnable();
        // Asks the manager for battles, then clears m_data so the next refresh_data appends every
        // battle anew.
        MonoBehaviourSingleton<FriendlyBattleManager>.Instance.get_battles();
        m_data.Clear();
        bool coming_soon = MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsComingSoon;
        NGUITools.SetActive(m_display_available, !coming_soon);
        NGUITools.SetActive(m_display_coming_soon, coming_soon);
        if (coming_soon) {
            NGUITools.SetActive(m_label_no_battles, false);
        } else {
            refresh_data();
        }
        refresh_members_online();
        FriendlyBattleManager.on_battles_updated_event += on_battles_updated_listener;
        FriendlyBattleManager.on_members_online_updated_event += on_members_online_updated_listener;
    }

    protected override void OnDisable() {
        base.OnDisable();
        reset();
        FriendlyBattleManager.on_battles_updated_event -= on_battles_updated_listener;
        FriendlyBattleManager.on_members_online_updated_event -= on_members_online_updated_listener;
    }

    private void on_battles_updated_listener() {
        refresh_data();
    }

    private void on_members_online_updated_listener() {        
        refresh_members_online();
    }

    /// <summary>
    /// Fills the label with the number of members online and the total member count.
    /// </summary>
    private void refresh_members_online() {
		m_label_members_online.text = Localization.Format("PHRASE_CLAN_MEMBERS_ONLINE", MonoBehaviourSingleton<FriendlyBattleManager>.Instance.MembersOnline, MonoBehaviourSingleton<FriendlyBattleManager>.Instance.MemberCount);
    }
}
