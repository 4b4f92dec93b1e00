/*
 * Shows a single notice balloon next to one of several configured anchors and reacts when it is
 * tapped. Each NoticeInfo entry ties a notice type to an anchor, sprite, text colour, show limit
 * and click behaviour; Awake must call initialize on every entry before any of them is used.
 * try_show picks an entry, either the forced one or the first that passes its show limit and the
 * NoticeManager's active and suppressed checks, then calls show, or calls dismiss if nothing
 * qualifies. show moves the balloon, styles it and plays the show tweens. It can also start a
 * five-second auto-dismiss coroutine, whose handle is kept so dismiss or a later show can stop it.
 */
using UnityEngine;

public class WidgetNoticeBalloon : MonoBehaviour
{
    #region Types

    /// <summary>
    /// One configurable notice entry. Everything is serialized except the navigation widget, which
    /// initialize looks up at runtime.
    /// </summary>
    [System.Serializable]
    public class NoticeInfo
    {
        #region Fields

        [SerializeField]
        private Transform m_anchor = null;

        [SerializeField]
        private NoticeInfoShowType m_show_type = NoticeInfoShowType.OncePerSession;
        [SerializeField]
        private string m_sprite_name = null;
        /// <summary>
        /// Not serialized; stays null until initialize runs, and stays null if the anchor has no
        /// WidgetNavigation beneath it.
        /// </summary>
        private WidgetNavigation m_widget_navigation = null;

        [SerializeField]
        private bool m_auto_dismisses = true;
        [SerializeField]
        private NoticeInfoClickBehavior m_click_behavior = NoticeInfoClickBehavior.Dismiss;
        [SerializeField]
        private NoticeType m_notice_type = NoticeType.Invalid;
        [SerializeField]
        private Color m_text_color = Color.white;

        #endregion

        #region Properties

        /// <summary>
        /// Only read when ShowType is OncePerSession. It is set by on_show and cleared by
        /// reset_shown_state.
        /// </summary>
        public bool HasBeenShown
        {
            get; set;
        }
        public Transform Anchor
        {
            get { return m_anchor; }
        }
        public bool AutoDismisses
        {
            get { return m_auto_dismisses; }
        }
        public NoticeInfoClickBehavior ClickBehavior
        {
            get { return m_click_behavior; }
        }
        public NoticeType NoticeType
        {
            get { return m_notice_type; }
        }
        public NoticeInfoShowType ShowType
        {
            get { return m_show_type; }
        }
        public string SpriteName
        {
            get { return m_sprite_name; }
        }
        public Color TextColor
        {
            get { return m_text_color; }
        }
        public WidgetNavigation WidgetNavigation
        {
            get { return m_widget_navigation; }
        }

        #endregion

        #region Public

        /// <summary>
        /// Must run before ClickBehavior.Navigate can reach a navigation widget. The search uses
        /// GetComponentInChildren, so it covers the anchor itself and all of its children.
        /// </summary>
        public void initialize()
        {
            m_widget_navigation = m_anchor.GetComponentInChildren<WidgetNavigation>();
        }
        public void on_show()
        {
            HasBeenShown = true;
        }

        #endregion
    }

    #endregion

    #region Types

    #region Enumerations

    #region NoticeInfoClickBehavior

    public enum NoticeInfoClickBehavior
    {
        None,

        Dismiss,
        Suppress,
        Navigate
    }

    #endregion

    #region NoticeInfoShowType

    public enum NoticeInfoShowType
    {
        OncePerSession,

        Unrestricted
    }

    #endregion

    #endregion

    #endregion

    #region Fields

    [SerializeField]
    private UIButton m_button;

    [SerializeField]
    private NoticeInfo[] m_notice_info;

    [SerializeField]
    private UILabel m_label;
    [SerializeField]
    private UITweener[] m_tweens_show;

    /// <summary>
    /// Invalid means no notice is forced. Any other value makes try_show use the matching entry
    /// even when its show limit, active check or suppression check would reject it.
    /// </summary>
    private NoticeType m_forced_notice = NoticeType.Invalid;

    private BoxCollider2D m_collider;
    private Coroutine m_coroutine_auto_dismiss = null;
    /// <summary>
    /// A single shared WaitForSeconds for every balloon, so each auto-dismiss wait is five seconds
    /// and no new yield object is created per show.
    /// </summary>
    private static readonly WaitForSeconds WAIT_FOR_SECONDS_AUTO_DISMISS = new WaitForSeconds( 5f );
    /// <summary>
    /// The entry currently on screen, or null. show compares against it to skip re-showing the same
    /// entry, and on_click reads it to decide what a tap does.
    /// </summary>
    private NoticeInfo m_showing_notice_info = null;
    private Transform m_transform;

    #endregion

    #region Properties

    public NoticeType ForcedNotice
    {
        get { return m_forced_notice; }
        set { m_forced_notice = value; }
    }
    public BoxCollider2D Collider
    {
        get { return m_collider; }
    }
    public NoticeInfo[] Notices
    {
        get { return m_notice_info; }
    }

    #endregion

    #region Unity

    private void Awake()
    {
        m_transform = transform;
        m_collider = m_button.GetComponent<BoxCollider2D>();

        for ( int i = 0; i < m_notice_info.Length; i++ )
        {
            m_notice_info[i].initialize();
        }
    }
    private void OnEnable()
    {
        UIManager.on_localize_strings_event += localize_strings;
    }
    /// <summary>
    /// Clears the showing entry so that the next show after re-enabling never takes the early
    /// return for an unchanged notice.
    /// </summary>
    private void OnDisable()
    {
        UIManager.on_localize_strings_event -= localize_strings;

        UIHelper.stop_tweens_and_reset( m_tweens_show, false );
        m_coroutine_auto_dismiss = null;
        m_showing_notice_info = null;
    }

    #endregion

    #region Public

    /// <summary>
    /// Clears the showing entry first, so a tap that arrives while the hide tweens play does
    /// nothing. The show tweens are then played in reverse.
    /// </summary>
    public void dismiss()
    {
        m_showing_notice_info = null;

        if ( m_coroutine_auto_dismiss != null )
        {
            StopCoroutine( m_coroutine_auto_dismiss );
            m_coroutine_auto_dismiss = null;
        }

        UIHelper.play_tweens( m_tweens_show, false );
    }
    public void on_click()
    {
        // Copied to a local because the Dismiss and Suppress branches call dismiss, which clears
        // m_showing_notice_info before the notice's type is read.
        NoticeInfo notice = m_showing_notice_info;
        if ( notice == null )
        {
            return;
        }

        switch ( notice.ClickBehavior )
        {
            case NoticeInfoClickBehavior.Dismiss:
                dismiss();
                break;

            case NoticeInfoClickBehavior.Suppress:
                dismiss();

                MonoBehaviourSingleton<NoticeManager>.Instance.set_notice_suppressed( notice.NoticeType, true );
                break;

            case NoticeInfoClickBehavior.Navigate:
                // The shop's offer wall takes precedence over any navigation widget found under
                // the anchor.
                if ( notice.NoticeType == NoticeType.ShopOfferWall )
                {
                    MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show( "offer_wall", UIShowSource.Untracked );
                    break;
                }

                WidgetNavigation navigation = notice.WidgetNavigation;
                if ( navigation != null )
                {
                    navigation.on_click();
                }
                break;
        }
    }
    /// <summary>
    /// Only the first entry with the given type is reset because of the break. A later duplicate
    /// entry of the same type keeps its shown flag.
    /// </summary>
    public void reset_shown_state( NoticeType notice_type )
    {
        int count = m_notice_info.Length;
        for ( int i = 0; i < count; i++ )
        {
            if ( m_notice_info[i].NoticeType == notice_type )
            {
                m_notice_info[i].HasBeenShown = false;
                break;
            }
        }
    }
    public void try_show()
    {
        int count = m_notice_info.Length;
        int i;

        NoticeInfo notice_info = null;
        bool showing = false;
        // If the forced type has no entry, the loop runs to the end with showing still false, and
        // selection falls through to the normal pass below.
        if ( m_forced_notice != NoticeType.Invalid )
        {
            for ( i = 0; i < count; i++ )
            {
                notice_info = m_notice_info[i];
                if ( notice_info.NoticeType == m_forced_notice )
                {
                    showing = true;
                    break;
                }
            }
        }

        if ( !showing )
        {
            // First match wins, so array order sets priority. For example, if entries 0 and 2 both
            // qualify, entry 0 is shown.
            for ( i = 0; i < count; i++ )
            {
                notice_info = m_notice_info[i];

                bool within_show_restrictions;
                switch ( notice_info.ShowType )
                {
                    case NoticeInfoShowType.OncePerSession:
                        within_show_restrictions = !notice_info.HasBeenShown;
                        break;

                    case NoticeInfoShowType.Unrestricted:
                        within_show_restrictions = true;
                        break;

                    default:
                        within_show_restrictions = false;
                        break;
                }

                bool notice_active = MonoBehaviourSingleton<NoticeManager>.Instance.is_notice_active( notice_info.NoticeType );
                bool not_suppressed = !MonoBehaviourSingleton<NoticeManager>.Instance.is_notice_suppressed( notice_info.NoticeType );

                if ( within_show_restrictions && notice_active && not_suppressed )
                {
                    showing = true;
                    break;
                }
            }
        }

        if ( showing )
        {
            show( notice_info );
        }
        else
        {
            dismiss();
        }
    }

    #endregion

    #region Private

    /// <summary>
    /// Returns early when asked for the entry already showing, so repeated try_show calls do not
    /// restart the tweens or the auto-dismiss timer.
    /// </summary>
    private void show( NoticeInfo notice_info )
    {
        if ( notice_info == m_showing_notice_info )
        {
            return;
        }

        // Any pending auto-dismiss from the previous notice is stopped, so it cannot hide the
        // notice being shown now.
        if ( m_coroutine_auto_dismiss != null )
        {
            StopCoroutine( m_coroutine_auto_dismiss );
            m_coroutine_auto_dismiss = null;
        }

        m_showing_notice_info = notice_info;
        NGUITools.SetActive( this, true );
        m_transform.position = notice_info.Anchor.position;

        localize_strings( notice_info );
        m_label.color = notice_info.TextColor;

        m_button.set_default_color( m_label.gameObject, notice_info.TextColor );
        m_button.normalSprite = notice_info.SpriteName;

        // HasBeenShown is set only after the show animation ends. For example, a tween with delay
        // 0.2 and duration 0.3 marks the entry as shown after 0.5 seconds. With no tween it is
        // marked at once.
        UITweener tween = UIHelper.play_tweens( m_tweens_show, true );
        if ( tween != null )
        {
            GameHelper.wait_to_call( this, notice_info.on_show, tween.delay + tween.duration );
        }
        else
        {
            notice_info.on_show();
        }

        if ( notice_info.AutoDismisses )
        {
            m_coroutine_auto_dismiss = StartCoroutine( auto_dismiss_coroutine() );
        }
    }
    private System.Collections.IEnumerator auto_dismiss_coroutine()
    {
        yield return WAIT_FOR_SECONDS_AUTO_DISMISS;

        dismiss();
    }

    #region Localization

    /// <summary>
    /// The label text is looked up by notice type. A null entry leaves the label unchanged, which
    /// is the case when the event fires while nothing is shown.
    /// </summary>
    private void localize_strings( NoticeInfo notice_info )
    {
        if ( notice_info != null )
        {
            m_label.text = StringDefinitions.LABELS_NOTICE[notice_info.NoticeType];
        }
    }
    /// <summary>
    /// Handler for the UI manager's localization event. It re-applies the text for whichever notice
    /// is currently showing.
    /// </summary>
    private void localize_strings()
    {
        localize_strings( m_showing_notice_info );
    }

    #endregion

    #endregion
}
