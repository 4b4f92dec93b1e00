/*
 * Displays another player's profile: stats, clan info, deck, arena preview, and the
 * clan-management and copy-deck actions the local player is allowed to use. show fills every
 * field, and refresh_clan_buttons sets the clan labels and button visibility from the local
 * player's permissions. Demote, promote and kick go through a shared confirmation popup whose
 * "yes" button is the decline action. That action disables input and asks the ClanManager to act.
 * When the response event arrives, a success refreshes the profile and ends in
 * refresh_clan_buttons, which re-enables input, while a failure re-enables input directly. The
 * three popup settings are static and shared, with callbacks rebound in Awake and texts rewritten
 * in localize_strings.
 */
using System;
using System.Linq;
using UnityEngine;

public class WidgetPlayerProfile : ResourceBase
{
    #region Fields

    [SerializeField]
    private Transform m_anchor_clan_icon = null;
    [SerializeField]
    private Transform m_arena_anchor = null;
    [SerializeField]
    private UIButton m_button_clan = null;
    [SerializeField]
    private UIButton m_button_clan_demote = null;
    [SerializeField]
    private UIButton m_button_clan_invite = null;
    [SerializeField]
    private UIButton m_button_clan_kick = null;
    [SerializeField]
    private UIButton m_button_clan_promote = null;
    [SerializeField]
    private UIButton m_button_copy_deck = null;
    [SerializeField]
    private UIButton[] m_buttons_copy_deck_target = null;
    [SerializeField]
    private GameObject m_display_copy_deck_targets = null;
    [SerializeField]
    private UIGrid m_grid_clan_buttons = null;
    [SerializeField]
    private UILabel m_label_cards_found = null;
    [SerializeField]
    private UILabel m_label_clan_name = null;
    [SerializeField]
    private UILabel m_label_clan_role = null;
    [SerializeField]
    private UILabel m_label_highest_trophies = null;
    [SerializeField]
    private UILabel m_label_player_level = null;
    [SerializeField]
    private UILabel m_label_player_name = null;
    [SerializeField]
    private UILabel m_label_player_tag = null;
    [SerializeField]
    private UILabel m_label_total_donations = null;
    [SerializeField]
    private UILabel m_label_tower_hp = null;
    [SerializeField]
    private UILabel m_label_tower_wins = null;
    [SerializeField]
    private UILabel m_label_trophy_count = null;
    [SerializeField]
    private UILabel m_label_wins = null;
    [SerializeField]
    private UILabel m_label_arena = null;
    [SerializeField]
    private UISprite m_sprite_clan_emblem = null;
    [SerializeField]
    private UITweener[] m_show_tweens = null;
    [SerializeField]
    private WidgetDeck m_widget_deck = null;

    private PlayerProfile m_profile = null;
    /// <summary>
    /// Count of deck cards the local player does not own. It starts at -1 and is only recounted
    /// when the copy-deck button is visible.
    /// </summary>
    private int m_num_missing_cards  = -1;
    private UITweener m_tween_copy_deck_targets = null;
    private UIBase m_ui_parent = null;
    private WidgetArenaPreview m_widget_arena_preview = null;

    /// <summary>
    /// Static, so every instance writes into the same three settings. Awake binds OnDecline to the
    /// instance running it, and localize_strings fills in titles and button texts.
    /// </summary>
    private static PopupConfirmationSettings POPUP_SETTINGS_DEMOTE = PopupConfirmation.DEFAULT_SETTINGS;
    private static PopupConfirmationSettings POPUP_SETTINGS_KICK = PopupConfirmation.DEFAULT_SETTINGS;
    private static PopupConfirmationSettings POPUP_SETTINGS_PROMOTE = PopupConfirmation.DEFAULT_SETTINGS;

    #endregion

    #region Properties

    /// <summary>
    /// Looked up lazily on first use, then cached. It is used as the owner for error flyoffs.
    /// </summary>
    private UIBase UIParent {
        get {
            if ( m_ui_parent == null ) {
                m_ui_parent = GetComponentInParent<UIBase>();
            }
            return m_ui_parent;
        }
    }

    #endregion

    #region Localization

    /// <summary>
    /// The confirm button gets the cancel text and the decline button gets the yes text. This
    /// matches Awake, which binds each action to OnDecline, so choosing "yes" performs the demote,
    /// kick or promote.
    /// </summary>
    public override void localize_strings()
    {
        base.localize_strings();
        string text_yes = Localization.Get( "LABEL_YES" );
        string text_cancel = Localization.Get( "LABEL_CANCEL" );

        POPUP_SETTINGS_DEMOTE.Title = Localization.Get( "LABEL_DEMOTE" );
        POPUP_SETTINGS_DEMOTE.TextConfirm = text_cancel;
        POPUP_SETTINGS_DEMOTE.TextDecline = text_yes;

        POPUP_SETTINGS_KICK.Title = Localization.Get( "LABEL_KICK" );
        POPUP_SETTINGS_KICK.TextConfirm = text_cancel;
        POPUP_SETTINGS_KICK.TextDecline = text_yes;

        POPUP_SETTINGS_PROMOTE.Title = Localization.Get( "LABEL_PROMOTE" );
        POPUP_SETTINGS_PROMOTE.TextConfirm = text_cancel;
        POPUP_SETTINGS_PROMOTE.TextDecline = text_yes;
    }

    #endregion

    #region Unity

    private void Awake()
    {
        // The tweener on the copy-deck targets panel. show_copy_deck_targets plays it forwards and
        // backwards.
        m_tween_copy_deck_targets = m_display_copy_deck_targets.GetComponent<UITweener>();

        POPUP_SETTINGS_DEMOTE.SpriteConfirm = ButtonSpriteType.Red;
        POPUP_SETTINGS_DEMOTE.SpriteDecline = ButtonSpriteType.Yellow;
        POPUP_SETTINGS_DEMOTE.OnDecline = demote;

        POPUP_SETTINGS_KICK.SpriteConfirm = ButtonSpriteType.Red;
        POPUP_SETTINGS_KICK.SpriteDecline = ButtonSpriteType.Yellow;
        POPUP_SETTINGS_KICK.OnDecline = kick;

        POPUP_SETTINGS_PROMOTE.SpriteConfirm = ButtonSpriteType.Red;
        POPUP_SETTINGS_PROMOTE.SpriteDecline = ButtonSpriteType.Yellow;
        POPUP_SETTINGS_PROMOTE.OnDecline = promote;
    }
    private void OnEnable()
    {
        ClanManager.on_clan_demote_response_event += on_clan_demote_response_listener;
        ClanManager.on_clan_promote_response_event += on_clan_promote_response_listener;
        ClanManager.on_clan_kick_response_event += on_clan_kick_response_listener;
        ClanManager.on_clan_invite_response_event += on_clan_invite_response_listener;
        WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_clicked_listener;
        UIManager.on_localize_strings_event += on_localize_strings_listener;

        // Runs on every enable, so the popup texts are set before any clan button can be pressed.
        localize_strings();
    }
    private void OnDisable()
    {
        ClanManager.on_clan_demote_response_event -= on_clan_demote_response_listener;
        ClanManager.on_clan_promote_response_event -= on_clan_promote_response_listener;
        ClanManager.on_clan_kick_response_event -= on_clan_kick_response_listener;
        ClanManager.on_clan_invite_response_event -= on_clan_invite_response_listener;
        WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_clicked_listener;
        UIManager.on_localize_strings_event -= on_localize_strings_listener;
    }

    #endregion

    #region Callbacks

    public void on_clan_click()
    {
        PlayerClanInfo clan_info = m_profile.ClanInfo;
        if ( clan_info == null )
        {
            return;
        }

        // The clan is fetched by tag, using the viewed profile's battle token. The clan info popup
        // opens only inside the callback, once the clan has arrived.
        MonoBehaviourSingleton<ClanManager>.Instance.get_clan( delegate( Clan clan ) {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanInfo>().show( clan );
        }, clan_info.Tag, m_profile.BattleToken );
    }
    public void on_clan_demote_click()
    {
        PlayerClanInfo clan_info = m_profile.ClanInfo;
        if ( clan_info == null )
        {
            return;
        }

        // Builds the confirmation message from the role the member would have after demotion, not
        // their current role.
        string new_role = StringDefinitions.DISPLAY_NAMES_CLAN_ROLE[ClanMember.get_role_after_demotion( clan_info.Role )];
        POPUP_SETTINGS_DEMOTE.Message = Localization.Format( "DESCRIPTION_CONFIRM_DEMOTE", m_profile.PlayerName, new_role );
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmation>().show( POPUP_SETTINGS_DEMOTE );
    }
    public void on_clan_invite_click()
    {
        // Input stays disabled until on_clan_invite_response_listener runs. That listener
        // re-enables it for every error code.
        disable_input();

        MonoBehaviourSingleton<ClanManager>.Instance.invite( m_profile.Tag );
    }
    public void on_clan_kick_click()
    {
        PlayerClanInfo local_player_clan_info = Main.PlayerProfileManager.LocalProfile.ClanInfo;
        PlayerClanInfo target_clan_info = m_profile.ClanInfo;
        if ( target_clan_info == null || local_player_clan_info == null )
        {
            return;
        }

        // A positive cooldown blocks the kick. The remaining time is shown as a timer in an error
        // flyoff, and no confirmation popup opens.
        if ( local_player_clan_info.CooldownKick > 0f )
        {
            UIBase.show_error_flyoff( UIParent, Localization.Format( "DESCRIPTION_CLAN_KICK_COOLDOWN", StringDefinitions.build_timer( local_player_clan_info.CooldownKick ) ) );
            return;
        }

        POPUP_SETTINGS_KICK.Message = Localization.Format( "DESCRIPTION_CONFIRM_KICK", m_profile.PlayerName );
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmation>().show( POPUP_SETTINGS_KICK );
    }
    public void on_clan_promote_click()
    {
        PlayerClanInfo clan_info = m_profile.ClanInfo;
        if ( clan_info == null )
        {
            return;
        }

        string new_role = StringDefinitions.DISPLAY_NAMES_CLAN_ROLE[ClanMember.get_role_after_promotion( clan_info.Role )];
        POPUP_SETTINGS_PROMOTE.Message = Localization.Format( "DESCRIPTION_CONFIRM_PROMOTE", m_profile.PlayerName, new_role );
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmation>().show( POPUP_SETTINGS_PROMOTE );
    }
    public void on_copy_deck_click()
    {
        show_copy_deck_targets( !m_display_copy_deck_targets.activeSelf );
    }
    public void on_copy_deck_unavailable_click()
    {
        string error_text = null;
        // Only counts above one use the plural message. A count of one, or the initial -1, gets
        // the singular text.
        if ( m_num_missing_cards > 1 )
        {
            error_text = Localization.Format( "DESCRIPTION_CANNOT_COPY_DECK_PLURAL", m_num_missing_cards );
        }
        else
        {
            error_text = Localization.Get( "DESCRIPTION_CANNOT_COPY_DECK_SINGULAR" );
        }

        UIBase.show_error_flyoff( UIParent, error_text );
    }
    public void on_copy_deck_target_click()
    {
        // The deck slot is the index of the tapped button within the targets array. A button not
        // in the array gives -1, which is_index_valid is expected to reject.
        int slot = System.Array.IndexOf( m_buttons_copy_deck_target, UIButton.current );
        if ( !Main.DeckManager.Decks.is_index_valid( slot ) )
        {
            return;
        }

        Deck deck = Main.DeckManager.Decks[ slot ];
        if ( deck == null )
        {
            return;
        }

        show_copy_deck_targets( false );
        // The local deck at that slot is overwritten with the viewed player's deck.
        deck.copy( m_profile.Deck );

        MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>( Localization.Get( "PHRASE_DECK_COPIED" ) );
    }

    #endregion

    #region Public

    /// <summary>
    /// A null profile hides the widget and returns before anything else is touched. The clan
    /// buttons are refreshed first, and that refresh also re-enables input.
    /// </summary>
    public void show( PlayerProfile profile )
    {
        m_profile = profile;
        NGUITools.SetActive( this, ( m_profile != null ) );
        if ( m_profile == null )
        {
            return;
        }

        PlayerProfile local_player = Main.PlayerProfileManager.LocalProfile;
        refresh_clan_buttons( local_player );

        m_label_player_level.text = m_profile.Level.ToString();
        m_label_player_name.text = m_profile.PlayerName;
        m_label_player_tag.text = string.Format( "#{0}", m_profile.Tag );

        m_label_tower_hp.text = m_profile.BaseTowerHP.ToString();
        m_label_trophy_count.text = m_profile.Trophies.ToString();

        m_label_total_donations.text = m_profile.StatsClan.CardsGiftedAllTime.ToString();
        m_label_cards_found.text = m_profile.StatsStandard.CardsFound.ToString();
        // Shows whichever is larger, the recorded best or the current count. For example, a best
        // of 3800 with a current 4000 displays 4000.
        m_label_highest_trophies.text = Mathf.Max( m_profile.StatsStandard.HighestTrophyCount, m_profile.Trophies ).ToString();
        m_label_tower_wins.text = m_profile.StatsStandard.TowersDestoyed.ToString();
        m_label_wins.text = m_profile.StatsStandard.BattlesWon.ToString();

        m_widget_deck.populate( m_profile.Deck );

        NGUITools.SetActive( m_display_copy_deck_targets, false );
        // Copying is hidden when viewing the local player's own profile. The targets panel is
        // always closed when a new profile is shown.
        NGUITools.SetActive( m_button_copy_deck, ( m_profile.Tag != local_player.Tag ) );
        if ( m_button_copy_deck.gameObject.activeSelf )
        {
            m_num_missing_cards = 0;
            for ( int i = 0; i < m_profile.Deck.Cards.Count; i++ )
            {
                CardReferenceBase card_ref = m_profile.Deck.Cards[i];
                if ( !Main.CardManager.Inventory.ContainsKey( card_ref.BaseID ) )
                {
                    m_num_missing_cards++;
                }
            }

            // The button stays visible when cards are missing but is marked unavailable. For
            // example, two unowned cards give a count of 2, so IsAvailable is false and the plural
            // message is used.
            m_button_copy_deck.IsAvailable = ( m_num_missing_cards == 0 );
        }

        // Any preview from an earlier profile goes back to its pool before a new one is created.
        // The arena label is cleared, so an unknown arena ID leaves it empty with no preview.
        pool_arena_preview();
        m_label_arena.text = string.Empty;

        Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault( x => x.ID == m_profile.ArenaID );
        if ( arena != null )
        {
            m_label_arena.text = arena.DisplayArenaLevel;
            ResourceID arena_preview_resource_id = ResourceRecords.Instance.get_resource_id( arena.ArenaPreviewResourcePath );
            m_widget_arena_preview = ResourceManager.create<WidgetArenaPreview>( arena_preview_resource_id, m_arena_anchor );
            m_widget_arena_preview.gameObject.SetActive( true );
        }

        UIHelper.play_tweens( m_show_tweens, true, true );
    }

    #endregion

    #region Private

    #region Input

    private void enable_input()
    {
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().enable_input( this );
    }
    private void disable_input()
    {
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().disable_input( this );
    }

    #endregion

    private void pool_arena_preview()
    {
        if ( m_widget_arena_preview != null )
        {
            m_widget_arena_preview.return_to_pool();
            m_widget_arena_preview = null;
        }
    }
    private void show_copy_deck_targets( bool show )
    {
        // Stops every coroutine on this component before the panel changes state, so earlier
        // pending work on this component cannot run after the new state is applied.
        StopAllCoroutines();

        if ( show )
        {
            NGUITools.SetActive( m_display_copy_deck_targets, true );
            UIHelper.play_tween( m_tween_copy_deck_targets, true, true );
        }
        else
        {
            // Hiding plays the tween in reverse and deactivates the panel only after the returned
            // wait, so the closing animation stays visible.
            float wait = UIHelper.play_tween( m_tween_copy_deck_targets, false, true );
            GameHelper.wait_to_call( this, delegate
            {
                NGUITools.SetActive( m_display_copy_deck_targets, false );
            }, wait );
        }
    }

    #region Listeners

    #region Cards

    private void on_card_slot_clicked_listener( WidgetCardSlot slot )
    {
        if ( slot != null && slot.CardReference != null )
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>().show( slot.CardReference );
        }
    }

    #endregion

    #region Clan

    /// <summary>
    /// On success the viewed profile is reloaded and the buttons are rebuilt, which re-enables
    /// input at the end. On failure input is re-enabled directly.
    /// </summary>
    private void on_clan_demote_response_listener( bool success )
    {
        if ( success )
        {
            Main.PlayerProfileManager.refresh_profile( m_profile, delegate( PlayerProfile profile ) {
                finish_role_change( profile );
            } );
        }
        else
        {
            enable_input();
        }
    }
    private void on_clan_promote_response_listener( bool success )
    {
        if ( success )
        {
            Main.PlayerProfileManager.refresh_profile( m_profile, delegate( PlayerProfile profile ) {
                finish_role_change( profile );
            } );
        }
        else
        {
            enable_input();
        }
    }
    private void on_clan_kick_response_listener( bool success, DateTime? cooldown_end )
    {
        if ( success )
        {
            MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>( Localization.Get( "PHRASE_MEMBER_HAS_BEEN_KICKED" ) );

            Main.PlayerProfileManager.refresh_profile( m_profile, delegate( PlayerProfile profile ) {
                finish_role_change( profile );
            } );
        }
        else
        {
            enable_input();
        }

        // The kick cooldown end is written into the local profile whenever the server sends one,
        // whether or not the kick succeeded.
        if ( cooldown_end.HasValue )
        {
            Main.PlayerProfileManager.LocalProfile.ClanInfo.CooldownEndKick = cooldown_end.Value;
        }
    }

    private void on_clan_invite_response_listener( RESTfulServerCallBase.ErrorCode error_code )
    {
        enable_input();

        // Codes not listed here produce no flyoff. Input has already been re-enabled above in
        // every case.
        switch ( error_code )
        {
            case RESTfulServerCallBase.ErrorCode.None:
                MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>( Localization.Get( "PHRASE_INVITE_SENT" ) );
                break;

            case RESTfulServerCallBase.ErrorCode.JOIN_INVITE_PENDING:
                MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>( Localization.Get( "ERROR_PLAYER_ALREADY_INVITED" ) );
                break;

            // The target has joined another clan, so their profile is reloaded and the buttons are
            // rebuilt to match.
            case RESTfulServerCallBase.ErrorCode.ALREADY_IN_CLAN:
                MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>( Localization.Get( "ERROR_PLAYER_JOINED_ANOTHER_CLAN" ) );

                Main.PlayerProfileManager.refresh_profile( m_profile, delegate ( PlayerProfile profile ) {
                    finish_role_change( profile );
                } );
                break;
        }
    }
    
    /// <summary>
    /// Stores the refreshed target profile, then fetches the local profile so the permission checks
    /// in refresh_clan_buttons use current data for both players.
    /// </summary>
    private void finish_role_change( PlayerProfile profile )
    {
        m_profile = profile;
        Main.PlayerProfileManager.get_profile( delegate( PlayerProfile local_profile ) {
            refresh_clan_buttons( local_profile );
        }, null, null, true );
    }

    /// <summary>
    /// Input stays disabled until on_clan_demote_response_listener handles the server's reply.
    /// promote and kick follow the same pattern with their own listeners.
    /// </summary>
    private void demote()
    {
        disable_input();
        MonoBehaviourSingleton<ClanManager>.Instance.demote( m_profile.Tag );
    }
    private void promote()
    {
        disable_input();
        MonoBehaviourSingleton<ClanManager>.Instance.promote( m_profile.Tag );
    }
    private void kick()
    {
        disable_input();
        MonoBehaviourSingleton<ClanManager>.Instance.kick( m_profile.Tag );
    }

    private void refresh_clan_buttons( PlayerProfile local_player )
    {
        // Without a clan, the emblem sprite depends only on whether the profile belongs to the
        // local player.
        if ( m_profile.ClanInfo == null ) {
            m_label_clan_name.text = Localization.Get( "PHRASE_NO_CLAN" );
            m_label_clan_role.text = Localization.Get( "PHRASE_FREE_AGENT" );

            if ( m_profile.Tag == local_player.Tag ) {
                m_sprite_clan_emblem.spriteName = "IconClanSymbol000";
            } else {
                m_sprite_clan_emblem.spriteName = "IconClanSymbol001";
            }
        }
        else
        {
            m_label_clan_name.text = m_profile.ClanInfo.Name;
            m_label_clan_role.text = m_profile.ClanInfo.DisplayRole;
            m_sprite_clan_emblem.spriteName = MonoBehaviourSingleton<ClanManager>.Instance.validate_clan_emblem_id( m_profile.ClanInfo.IconName );
        }

        // Each management button appears only when the local player's permission check for this
        // profile passes. The grid is repositioned because hidden buttons change the layout.
        NGUITools.SetActive( m_button_clan, ( m_profile.ClanInfo != null ) );
        NGUITools.SetActive( m_button_clan_demote, local_player.can_demote( m_profile ) );
        NGUITools.SetActive( m_button_clan_invite, local_player.can_invite( m_profile ) );
        NGUITools.SetActive( m_button_clan_kick, local_player.can_kick( m_profile ) );
        NGUITools.SetActive( m_button_clan_promote, local_player.can_promote( m_profile ) );

        m_grid_clan_buttons.repositionNow = true;
        // End point of show and of every role-change flow, so input is re-enabled here after a
        // demote, promote, kick or invite refresh.
        enable_input();
    }

    #endregion

    private void on_localize_strings_listener()
    {
        localize_strings();
    }

    #endregion

    #endregion
}
