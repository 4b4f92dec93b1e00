/*
 * Abstract base for the matchmaking screen, switching groups of display objects between searching,
 * clan battle, found-opponent and error states in response to battle and battle manager events.
 * Listeners are attached in add_listeners and detached in remove_listeners, and the handlers act
 * only while IsShowing. On show, an existing non-clan battle jumps straight to the reconnecting
 * state; otherwise the searching state is set up and the battle and home screens are preloaded. A
 * found match arms an auto-cancel timer, and available rewards load the outro screen before this
 * screen dismisses.
 */
using System.Collections;
using UnityEngine;

/// Screen presented while performing matchmaking.
public abstract class ScreenMatchMaking : ScreenBase
{
    [SerializeField] private UIButton m_button_cancel;
    [SerializeField] private GameObject[] m_display_clan_battle;
    [SerializeField] private GameObject[] m_display_error;
    [SerializeField] private GameObject[] m_display_found_opponent;
    [SerializeField] private GameObject[] m_display_searching;
    [SerializeField] private UILabel m_label_cancel;
    [SerializeField] private UILabel m_label_error;
    [SerializeField] private UILabel m_label_searching;
    [SerializeField] private UILabel m_label_loading_text;
    [SerializeField] private float m_loading_text_delay;
    [SerializeField] private float m_auto_cancel_delay = 30f;

    //
    // Inherited Methods
    //

    public override bool navigate_backwards()
    {
        // Going back is handled as a cancel only when the base allows it; the method returns false
        // in every case, even after cancelling.
        if (base.navigate_backwards())
        {
            on_cancel_click();
        }

        return false;
    }

    //
    // Event Listeners
    //

    public void on_ok_click()
    {
        dismiss();
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show();
    }

    public void on_cancel_click()
    {
        // If a battle already exists, cancelling quits it as aborted; otherwise only the
        // matchmaking request is cancelled with a Cancelled result. Either way the screen closes
        // and home is shown.
        if (Main.BattleManager.Battle != null)
        {
            Main.BattleManager.quit_battle(BattleQuitSource.BattleAborted);
        }
        else
        {
            Main.BattleManager.cancel_match_making(MatchMakingResult.Cancelled);
        }

        dismiss();
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show();
    }

    //
    // Private Methods
    //

    private void on_battle_init_complete_listener(Battle battle, bool is_reconnecting)
    {
        // While reconnecting, the player can no longer cancel: the button is made unavailable and
        // its label is reset.
        if (IsShowing && is_reconnecting)
        {
            m_button_cancel.IsAvailable = false;
            m_label_cancel.text = Localization.Get("LABEL_CANCEL");
        }
    }

    protected override void add_listeners()
    {
        base.add_listeners();

        Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
        Battle.on_battle_quit_event += on_battle_quit_listener;
        BattleManager.on_battle_rewards_available_event += on_battle_rewards_available_listener;
        BattleManager.on_match_making_end_event += on_match_making_end_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();

        Battle.on_battle_init_complete_event -= on_battle_init_complete_listener;
        Battle.on_battle_quit_event -= on_battle_quit_listener;
        BattleManager.on_battle_rewards_available_event -= on_battle_rewards_available_listener;
        BattleManager.on_match_making_end_event -= on_match_making_end_listener;
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        // The timer label may be unassigned, so it is null-checked; the estimate is formatted with
        // a fixed value of 4.
        if (m_label_timer != null)
        {
            m_label_timer.text = Localization.Format("PHRASE_ESTIMATED_TIME", 4f);
        }

        // The loading text cycle starts before the early return below, so it also runs when
        // reconnecting.
        change_loading_text();
        // A non-clan battle that already exists means the player is reconnecting, so the searching
        // setup is skipped; clan battles always take the searching setup, even with a battle
        // present.
        if (!Main.BattleManager.IsMatchMakingClanBattle && Main.BattleManager.Battle != null)
        {
            on_match_found(is_reconnecting: true);
            return;
        }

        NGUITools.SetActive(m_display_error, false);
        NGUITools.SetActive(m_display_found_opponent, false);
        // Exactly one of the clan battle and searching displays is active, chosen by
        // IsMatchMakingClanBattle; the searching label follows the searching display.
        NGUITools.SetActive(m_display_clan_battle, Main.BattleManager.IsMatchMakingClanBattle);
        NGUITools.SetActive(m_display_searching, !Main.BattleManager.IsMatchMakingClanBattle);
        NGUITools.SetActive(m_button_cancel, true);
        NGUITools.SetActive(m_label_searching, !Main.BattleManager.IsMatchMakingClanBattle);

        m_button_cancel.IsAvailable = true;
        m_label_cancel.text = Localization.Get("LABEL_CANCEL");
        m_label_searching.text = Localization.Get("PHRASE_SEARCHING_FOR_OPPONENT");

        // Not worried about duplicates here since it checks internally.
        // Preload here instead of on_match_found because the Battle may have initialized already
        MonoBehaviourSingleton<ScreenManager>.Instance.preload<ScreenBattleIntro>();
        MonoBehaviourSingleton<ScreenManager>.Instance.preload<ScreenBattle>();
        MonoBehaviourSingleton<ScreenManager>.Instance.preload<ScreenBattleOutro>();
        MonoBehaviourSingleton<ScreenManager>.Instance.preload<ScreenHome>();
        MonoBehaviourSingleton<ScreenManager>.Instance.preload<ScreenCardUpgrading>();
    }

    /// <summary>
    /// Runs m_auto_cancel_delay seconds after on_match_found and aborts the battle only if the
    /// searching label is still active. show_error hides that label, so an error shown first stops
    /// the abort, and for clan battles on_show_start leaves it inactive.
    /// </summary>
    private void auto_cancel()
    {
        if (m_label_searching.gameObject.activeSelf)
        {
            Main.BattleManager.quit_battle(BattleQuitSource.BattleAborted);
        }
    }

    /// <summary>
    /// Sets a new loading string and, when m_loading_text_delay is positive, schedules itself
    /// again, so the text changes every delay seconds; a zero or negative delay sets it once, and a
    /// missing label stops the cycle.
    /// </summary>
    private void change_loading_text()
    {
        if (m_label_loading_text == null)
        {
            return;
        }

        m_label_loading_text.text = StringDefinitions.get_loading_screen_string_battle();

        if (m_loading_text_delay > 0)
        {
            GameHelper.wait_to_call(this, change_loading_text, m_loading_text_delay);
        }
    }

    /// <summary>
    /// Hides every other state and the cancel button so only the localized error shows; subclasses
    /// override it to hide their own extras.
    /// </summary>
    protected virtual void show_error(string error_key)
    {
        NGUITools.SetActive(m_display_clan_battle, false);
        NGUITools.SetActive(m_display_error, true);
        NGUITools.SetActive(m_display_found_opponent, false);
        NGUITools.SetActive(m_display_searching, false);
        NGUITools.SetActive(m_button_cancel, false);
        NGUITools.SetActive(m_label_searching, false);

        m_label_error.text = Localization.Get(error_key);
    }

    /// <summary>
    /// Clan battles keep their current display; other battles show the found-opponent state with
    /// either the reconnecting or the found text. In both cases the auto-cancel timer is armed when
    /// the delay is positive, e.g. after the default 30 seconds.
    /// </summary>
    protected virtual void on_match_found(bool is_reconnecting)
    {
        if (!Main.BattleManager.IsMatchMakingClanBattle)
        {
            NGUITools.SetActive(m_display_error, false);
            NGUITools.SetActive(m_display_found_opponent, true);
            NGUITools.SetActive(m_display_searching, false);
            NGUITools.SetActive(m_button_cancel, true);
            NGUITools.SetActive(m_label_searching, true);

            m_label_searching.text = Localization.Get(is_reconnecting? "PHRASE_RECONNECTING" : "PHRASE_FOUND_OPPONENT");
        }

        if (m_auto_cancel_delay > 0)
        {
            GameHelper.wait_to_call(this, auto_cancel, m_auto_cancel_delay);
        }
    }

    /// <summary>
    /// Waits for the outro screen to load, shows it with the rewards, and only then dismisses this
    /// screen, so this screen stays visible during the load.
    /// </summary>
    private IEnumerator show_outro_coroutine(BattleRewards rewards)
    {
        AsyncResult<ScreenBattleOutro> async_screen_battle_outro = MonoBehaviourSingleton<ScreenManager>.Instance.get_async<ScreenBattleOutro>();
        yield return async_screen_battle_outro;

        async_screen_battle_outro.Asset.show(rewards);
        dismiss();
    }

    //
    // Event Listeners
    //

    private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        // A tutorial cancellation is not reported as a connection error.
        if (IsShowing && source != BattleQuitSource.TutorialCancelled)
        {
            show_error("PHRASE_COULD_NOT_CONNECT");
        }
    }

    private void on_battle_rewards_available_listener(BattleRewards rewards)
    {
        if (IsShowing)
        {
            // Input is turned off before the asynchronous load so no click can act during the
            // wait.
            disable_input(this);
            StartCoroutine(show_outro_coroutine(rewards));
        }
    }

    private void on_match_making_end_listener(OnMatchMakingEndEventData on_match_making_end_event_data)
    {
        if (!IsShowing)
        {
            return;
        }

        MatchMakingResult result = on_match_making_end_event_data.Result;

        // Success always takes the non-reconnecting path and Cancelled returns home. The three
        // friendly-battle results each get their own message, and any other result falls back to
        // the generic could-not-find message.
        if (result == MatchMakingResult.Success)
        {
            bool is_reconnecting = false;
            on_match_found(is_reconnecting);
        }
        else if (result == MatchMakingResult.Cancelled)
        {
            dismiss();
            MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show();
        }
        else if (result == MatchMakingResult.FriendlyBattleCanceled)
        {
            show_error("PHRASE_FRIENDLY_BATTLE_OPPONENT_CANCELED");
        }
        else if (result == MatchMakingResult.FriendlyBattleCreatorNotOnline)
        {
            show_error("PHRASE_FRIENDLY_BATTLE_CREATOR_NOT_ONLINE");
        }
        else if (result == MatchMakingResult.FriendlyBattleStatusNotWaiting)
        {
            show_error("PHRASE_FRIENDLY_BATTLE_STATUS_NOT_WAITING");
        }
        else
        {
            show_error("PHRASE_COULD_NOT_FIND_OPPONENT");
        }
    }
}
