/*
 * Announces an offer wall event once per event. The start time of the last announced event is kept
 * under a player-settings key, and show_if_pending shows the popup only when the current event's
 * start time differs from it. Showing stores the new time and, for timed events, starts a
 * coroutine that updates the countdown label.
 */
using System.Collections;
using UnityEngine;

public class PopupOfferWallEventStarted : PopupBase
{
	public const string PLAYER_SETTINGS_KEY_OFFERWALL_VIEWED = "OfferWall::PopupEventStartedViewed";

    [SerializeField]
    private UILabel m_label_event_timer;

	public static bool HasViewedOfferWallPreviously
    {
        // Only checks that the key exists, whatever its value.
        get { return Main.PlayerSettingsManager.has_key(PLAYER_SETTINGS_KEY_OFFERWALL_VIEWED); }
    }

	public static bool show_if_pending()
    {
        if (!MonoBehaviourSingleton<ProductManager>.Instance.IsOfferWallEventAvailable)
        {
            return false;
        }

        ProductOfferWall offer_wall = MonoBehaviourSingleton<ProductManager>.Instance.ProductOfferWall;
        if (offer_wall == null)
        {
            return false;
        }

        // Reads 0 when the popup has never been shown.
        double event_start_time = Main.PlayerSettingsManager.get_double(PLAYER_SETTINGS_KEY_OFFERWALL_VIEWED, 0);
        if (event_start_time == offer_wall.OfferWallEventStartTime)
        {
            return false;
        }

        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupOfferWallEventStarted>().show();
        return true;
    }

    public void on_go_now_click()
    {
        dismiss();
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show("offer_wall");
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        ProductOfferWall offer_wall = MonoBehaviourSingleton<ProductManager>.Instance.ProductOfferWall;
        // Requires ProductOfferWall to be set; endless events get no countdown.
        bool has_timer = !offer_wall.IsEndless;
        NGUITools.SetActive(m_label_event_timer, has_timer);
        if (has_timer)
        {
            StartCoroutine(timer_coroutine());
        }

        Main.PlayerSettingsManager.set_double(PLAYER_SETTINGS_KEY_OFFERWALL_VIEWED, offer_wall.OfferWallEventStartTime);
    }

    /// <summary>
    /// Reads the product again on every tick so the remaining time stays current, and loops until
    /// Unity stops the coroutine.
    /// </summary>
    private IEnumerator timer_coroutine()
    {
        while (true)
        {
            ProductOfferWall offer_wall = MonoBehaviourSingleton<ProductManager>.Instance.ProductOfferWall;
            m_label_event_timer.text = Localization.Format("DESCRIPTION_OFFERWALL_EVENT_ENDING"
                , StringDefinitions.build_timer(offer_wall.OfferWallEventTimeRemaining, 4));
            yield return UIManager.WAIT_FOR_TIMER;
        }
    }
}
