/*
 * Chat tab of the clan screen: a scrollable table whose rows are the ChatManager messages in
 * reverse order. The table is refreshed and rebuilt whenever messages are added, and the matching
 * row is expired when a message is removed. It only activates while the player has a clan. While
 * active it also keeps the clan trophy label and the clan summary widget up to date and listens to
 * clan and join-request events. Clicking an emote slot posts that emote's ID as a chat message.
 */
using System.Collections.Generic;
using UnityEngine;

public class WidgetClanChat : UIScrollableTable {
    /// <summary>
    /// Used here only in the input hint label.
    /// </summary>
    const int MAX_CHARACTERS = 250;

    [SerializeField] private GameObject m_emote_slots_parent;
    [SerializeField] private UILabel m_label_input_message;
    [SerializeField] private UILabel m_label_clan_trophies;
    [SerializeField] private GameObject m_widget_emote;
    [SerializeField] private WidgetScrollableClan m_widget_scrollable_clan;
    
    private WidgetEmoteSlot[] m_emote_slots;
    /// <summary>
    /// Rows for the table, rebuilt by refresh_data and exposed through Data.
    /// </summary>
    private List<ISortable> m_data_chat = new List<ISortable>();
    private WidgetScrollableClan.WidgetData m_data_clan_search = new WidgetScrollableClan.WidgetData();
    public override IList<ISortable> Data {
        get {
            return m_data_chat;
        }
    }

    public override void localize_strings() {
        base.localize_strings();

        m_label_input_message.text = Localization.Format("PHRASE_MAX_CHARACTERS", MAX_CHARACTERS);
    }    

    public void on_chat_input_clicked() {
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanChatMessage>().show(UIShowSource.Untracked);
    }

    public void on_chat_emote_input_clicked() {
        // Only opens: the tweens play only when the emote widget is not already active.
        if (!m_widget_emote.activeInHierarchy) {
            m_widget_emote.SetActive(true);
            UIHelper.play_tweens(m_widget_emote, true, true);
        }
    }

    protected override WidgetTableLoader create_loader() {
        return UIPrefabReferences.instantiate<WidgetChatMessageLoader>(m_table.transform);
    }

    /// <summary>
    /// Friendly battle messages are dropped while that feature is coming soon, and the filtered
    /// list is then reversed. Any row loader whose data is null or no longer listed is expired
    /// unless it is already expiring, so stale messages leave the table.
    /// </summary>
    protected override void refresh_data() {
        List<ChatMessageBase> chat_messages = MonoBehaviourSingleton<ChatManager>.Instance.ChatMessages;

        m_data_chat.Clear();
        
        for (int i = 0; i < chat_messages.Count; i++) {
            ChatMessageBase message = chat_messages[i];

            if (MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsComingSoon && message.MessageType == ChatMessageType.BattleFriendly) {
                continue;
            }

            m_data_chat.Add(message);
        }
        
        m_data_chat.Reverse();

        if (MonoBehaviourSingleton<ClanManager>.Instance.HasClan) {
            m_label_clan_trophies.text = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan.ClanTrophyCount.ToString();
        }

        for (int i = 0; i < m_table_loaders.Count; i++) {
            WidgetTableLoader widget = m_table_loaders[i];
            ISortable data = widget.Data;

            if (data == null || !Data.Contains(data)) {
                if (!widget.IsExpiring) {
                    widget.expire();
                }
            }
        }
    }

    protected override void OnEnable() {
        // Without a clan, nothing is set up or subscribed, not even base.OnEnable; removing
        // handlers in OnDisable that were never added does nothing.
        if (MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan == null) {
            return;
        }
        base.OnEnable();
        // Data is refreshed before reset and the table coroutine, so the table builds from the
        // current messages.
        refresh_data();
        reset();
        StartCoroutine(update_table_coroutine());
        // Fills the clan summary widget from the current clan.
        m_data_clan_search.populate(MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan, 0);
        m_widget_scrollable_clan.populate(m_data_clan_search);
        ChatManager.on_chat_messages_added_event += on_chat_messages_added_listener;
        ChatManager.on_chat_message_removed_event += on_chat_message_removeed_listener;
        ClanManager.on_clan_joined_event += on_clan_joined_listener;
        ClanManager.on_clan_left_event += on_clan_left_listener;
        ChatMessageJoinRequestPending.on_chat_message_join_request_accept_finished_event += on_chat_message_join_request_accept_finished_listener;
        WidgetEmoteSlot.on_emote_click_event += on_emote_click_listener;
    }

    protected override void OnDisable() {
        base.OnDisable();
        ChatManager.on_chat_messages_added_event -= on_chat_messages_added_listener;
        ChatManager.on_chat_message_removed_event -= on_chat_message_removeed_listener;
        ClanManager.on_clan_joined_event -= on_clan_joined_listener;
        ClanManager.on_clan_left_event -= on_clan_left_listener;
        ChatMessageJoinRequestPending.on_chat_message_join_request_accept_finished_event -= on_chat_message_join_request_accept_finished_listener;
        WidgetEmoteSlot.on_emote_click_event -= on_emote_click_listener;
    }

    private void on_chat_messages_added_listener(int new_messages) {
        refresh_data();
        StartCoroutine(update_table_coroutine());
    }

    private void on_chat_message_removeed_listener(ChatMessageBase message) {
        // Messages that have no loader row are ignored.
        WidgetTableLoader widget_table_loader = m_table_loaders.Find(x => x.Data == message);
        if (widget_table_loader == null) {
            return;
        }
        widget_table_loader.expire();
    }

    private void on_chat_message_join_request_accept_finished_listener(ChatMessageJoinRequestPending message, RESTfulServerCallBase.ErrorCode error_code) {
        // Only the ALREADY_IN_CLAN outcome shows feedback from this widget.
        if (error_code == RESTfulServerCallBase.ErrorCode.ALREADY_IN_CLAN) {
            MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("ERROR_PLAYER_JOINED_ANOTHER_CLAN"));
        }
    }

    private void on_clan_joined_listener(Clan clan) {
        m_label_clan_trophies.text = clan.ClanTrophyCount.ToString();
    }

    /// <summary>
    /// Resets the table only when leaving the clan succeeded.
    /// </summary>
    private void on_clan_left_listener(bool success) {
        if (success) {
            reset();
        }
    }

    private void on_emote_click_listener(EmoteBase emote) {
        MonoBehaviourSingleton<ChatManager>.Instance.post_message(emote.ID);
    }

    /// <summary>
    /// Emote slots are filled by index, and slots beyond the end of the EmoteManager list get null.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        m_emote_slots = m_emote_slots_parent.GetComponentsInChildren<WidgetEmoteSlot>();
        List<EmoteImage> emotes = MonoBehaviourSingleton<EmoteManager>.Instance.EmotesImage;

        for (int i = 0; i < m_emote_slots.Length; i++) {
            m_emote_slots[i].populate(emotes.is_index_valid(i) ? emotes[i] : null);
        }
    }
}
