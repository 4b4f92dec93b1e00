/*
 * Runs the offer wall popup, which lists offer-wall premium-currency rewards ready to claim, opens
 * the offer wall and claims rewards. show_post_offer_wall and show_claim pick the default or the
 * consume layout after the base show. refresh rebuilds button states, the numbered info list and
 * the totals from ExternalOfferManager and ProductManager. Claiming calls consume_all, which may
 * start a wait; ExternalOfferManager events then end the wait, play currency fly-offs and refresh.
 * Those events are subscribed in add_listeners and unsubscribed in remove_listeners. Every
 * listener ignores events while the popup is hidden, and refresh does nothing while a response is
 * awaited.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class PopupOfferWall : PopupBase
{
    /// <summary>
    /// One info line: its position, the local creation time and the amount text.
    /// </summary>
    private const string CONSUME_INFO_FORMAT = "{0}. {1}: {2}";

    [SerializeField]
    private UIButton m_button_claim_rewards;
    [SerializeField]
    private UIButton m_button_missing_gems;
    [SerializeField]
    private UIButton m_button_view_offers;
    [SerializeField]
    private GameObject m_display_consume;
    [SerializeField]
    private GameObject m_display_default;
    [SerializeField]
    private GameObject m_display_offer_info;
    [SerializeField]
    private GameObject[] m_display_post_claim_active;
    [SerializeField]
    private GameObject[] m_display_post_claim_deactive;
    [SerializeField]
    private GameObject m_display_offers_available_to_consume;
    [SerializeField]
    private UIGrid m_grid_buttons;
    [SerializeField]
    private UILabel m_label_offers_info;
    [SerializeField]
    private UILabel m_label_offers_claimed;
    [SerializeField]
    private UILabel m_label_premium_currency_total;
    /// <summary>
    /// Most offers listed one per line; any beyond this are summed up in one extra line.
    /// </summary>
    [SerializeField]
    private int m_max_info = 9;

    public void show_post_offer_wall()
    {
        // The layout is set after show, so these toggles hold over the shown state; the grid is
        // repositioned because the visible buttons change.
        show();

        NGUITools.SetActive(m_display_consume, false);
        NGUITools.SetActive(m_display_default, true);
        NGUITools.SetActive(m_display_post_claim_active, true);
        NGUITools.SetActive(m_display_post_claim_deactive, false);
        m_grid_buttons.repositionNow = true;
    }


    public void show_claim()
    {
        show();

        NGUITools.SetActive(m_display_consume, true);
        NGUITools.SetActive(m_display_default, false);
        NGUITools.SetActive(m_display_post_claim_active, false);
        NGUITools.SetActive(m_display_post_claim_deactive, true);
        m_grid_buttons.repositionNow = true;
    }

    public void on_missing_gems_click()
    {
        MonoBehaviourSingleton<UIManager>.Instance.open_url(TapjoyAdapter.SupportURL);
    }

    public void on_offer_info_click()
    {
        NGUITools.SetActive(m_display_offer_info, !m_display_offer_info.activeSelf);
    }

    public void on_open_offer_wall_click()
    {
        MonoBehaviourSingleton<ExternalOfferManager>.Instance.show_offer_wall();
    }

    public void on_claim_rewards_click()
    {
        NGUITools.SetActive(m_display_consume, true);
        NGUITools.SetActive(m_display_default, false);
        refresh();
    }

    public void on_claim_rewards_unavailable_click()
    {
        // While a response is pending, no message is shown.
        if (IsWaitingForResponse)
        {
            return;
        }

        MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("DESCRIPTION_OFFERWALL_REWARDS_PENDING"));
    }

    public void on_consume_offers_click()
    {
        // consume_all reports whether a response will follow; only then does the popup wait, which
        // also blocks refresh.
        bool will_start_waiting = MonoBehaviourSingleton<ExternalOfferManager>.Instance.consume_all(ExternalOfferItemType.OfferWallCurrencyPremium);

        if (will_start_waiting)
        {
            start_waiting_for_response();
        }
    }

    protected override void on_show_start()
    {
        base.on_show_start();
        refresh();
    }

    protected override void add_listeners()
    {
        base.add_listeners();

        ExternalOfferBase.on_external_offers_consume_failed_event += on_external_offers_consume_failed_listener;
		ExternalOfferManager.on_external_offers_consumed_event += on_external_offers_consumed_listener;
		ExternalOfferManager.on_external_offers_updated_event += on_external_offers_updated_listener;
		ExternalOfferManager.on_external_offers_show_offer_wall_started_event += on_external_offers_show_offer_wall_started_listener;
		ExternalOfferManager.on_external_offers_show_offer_wall_ended_event += on_external_offers_show_offer_wall_ended_listener;
		ExternalOfferManager.on_offer_wall_show_cooldown_ended_event += on_offer_wall_show_cooldown_ended_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();

        ExternalOfferBase.on_external_offers_consume_failed_event -= on_external_offers_consume_failed_listener;
		ExternalOfferManager.on_external_offers_consumed_event -= on_external_offers_consumed_listener;
		ExternalOfferManager.on_external_offers_updated_event -= on_external_offers_updated_listener;
		ExternalOfferManager.on_external_offers_show_offer_wall_started_event -= on_external_offers_show_offer_wall_started_listener;
		ExternalOfferManager.on_external_offers_show_offer_wall_ended_event -= on_external_offers_show_offer_wall_ended_listener;
		ExternalOfferManager.on_offer_wall_show_cooldown_ended_event -= on_offer_wall_show_cooldown_ended_listener;
    }

    private void on_external_offers_consume_failed_listener()
    {
        if (!IsShowing)
        {
            return;
        }

        // On failure the wait ends with false, and the default layout returns with both the claim
        // and missing-gems buttons visible.
        stop_waiting_for_response(false);
        NGUITools.SetActive(m_display_consume, false);
        NGUITools.SetActive(m_display_default, true);
        NGUITools.SetActive(m_button_claim_rewards, true);
        NGUITools.SetActive(m_button_missing_gems, true);
        m_grid_buttons.repositionNow = true;
        refresh();
    }

    private void on_external_offers_consumed_listener(List<ExternalOfferBase> offers)
    {
        if (!IsShowing)
        {
            return;
        }

        int sum = 0;
        // The foreach casts every element to ExternalOfferWallCurrencyPremium, so the list must
        // hold only that type.
        foreach (ExternalOfferWallCurrencyPremium offer in offers)
        {
            sum += offer.ChangeData.Amount;
        }

        if (sum > 0)
        {
            // The fly-off duration delays on_flyoffs_finished until the animation has played.
            float duration = MonoBehaviourSingleton<FlyoffManager>.Instance.show_resource_flyoffs<FlyoffPopupCurrencyPremium00>(sum, 0f, this);
            GameHelper.wait_to_call(this, on_flyoffs_finished, duration);
        }
    }

    private void on_external_offers_updated_listener()
    {
        if (!IsShowing)
        {
            return;
        }

        refresh();
    }

    private void on_external_offers_show_offer_wall_started_listener()
    {
        if (!IsShowing)
        {
            return;
        }

        // The popup waits while the offer wall is open, and the ended listener passes its success
        // flag on.
        start_waiting_for_response();
    }

    private void on_external_offers_show_offer_wall_ended_listener(bool success)
    {
        if (!IsShowing)
        {
            return;
        }

        stop_waiting_for_response(success);
        refresh();
    }

    private void on_offer_wall_show_cooldown_ended_listener()
    {
        if (!IsShowing)
        {
            return;
        }

        refresh();
    }

    private void on_flyoffs_finished()
    {
        // After the fly-offs, a still-running event (endless or with time left) returns to the
        // default layout with claim and missing-gems hidden; otherwise the popup dismisses.
        stop_waiting_for_response(true);
        ProductOfferWall offer_wall = MonoBehaviourSingleton<ProductManager>.Instance.ProductOfferWall;
        if (offer_wall != null && (offer_wall.IsEndless || offer_wall.OfferWallEventTimeRemaining.Ticks > 0))
        {
            NGUITools.SetActive(m_display_consume, false);
            NGUITools.SetActive(m_display_default, true);
            NGUITools.SetActive(m_button_claim_rewards, false);
            NGUITools.SetActive(m_button_missing_gems, false);
            m_grid_buttons.repositionNow = true;
            refresh();
        }
        else
        {
            dismiss();
        }
    }

    private void refresh()
    {
        // Listeners stop waiting before calling this, so their refresh is not skipped.
        if (!IsShowing || IsWaitingForResponse)
        {
            return;
        }

        // Claim
        bool can_consume = MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumOfferWallPremiumOffersReadyToConsume > 0;

        // The claim button is only switched on here; on_flyoffs_finished hides it, and IsAvailable
        // carries the current state.
        if (can_consume)
        {
            NGUITools.SetActive(m_button_claim_rewards, true);
        }
        m_button_claim_rewards.IsAvailable = can_consume;
        NGUITools.SetActive(m_display_offers_available_to_consume, can_consume);

        // View Offers
        ProductOfferWall offer_wall = MonoBehaviourSingleton<ProductManager>.Instance.ProductOfferWall;
        // View Offers is visible while the event runs and is greyed out during the offer wall
        // cooldown.
        NGUITools.SetActive(m_button_view_offers, offer_wall != null && (offer_wall.IsEndless || offer_wall.OfferWallEventTimeRemaining.Ticks > 0));
        m_button_view_offers.IsAvailable = !MonoBehaviourSingleton<ExternalOfferManager>.Instance.IsOfferWallCooldownActive;

        // Have Offers
        int premium_currency_total = 0;
        int offers_reviewed = 0;
        StringBuilder builder = new StringBuilder();

        for (int i = 0; i < MonoBehaviourSingleton<ExternalOfferManager>.Instance.Offers.Count; i++)
		{
			ExternalOfferWallCurrencyPremium external_offer = MonoBehaviourSingleton<ExternalOfferManager>.Instance.Offers[i] as ExternalOfferWallCurrencyPremium;

            if (external_offer == null || external_offer.Status != ExternalOfferStatus.ReadyToConsume)
            {
                continue;
            }

            if (offers_reviewed < m_max_info)
            {
                if (offers_reviewed > 0)
                {
                    builder.AppendLine();
                }

                string premium_amount = StringDefinitions.build_string(external_offer.ChangeData);
                DateTime time = GameHelperTacticz.utc_date_time_to_local(external_offer.DateCreated);
                builder.AppendFormat(CONSUME_INFO_FORMAT, offers_reviewed + 1, time.ToString("M/d/yyyy, h:mm tt"), premium_amount);
            }

            premium_currency_total += external_offer.ChangeData.Amount;
            offers_reviewed++;
        }

        if (offers_reviewed >= m_max_info)
        {
            builder.AppendLine();
            builder.AppendFormat(Localization.Get("DESCRIPTION_OFFERWALL_MORE_OFFERS"), offers_reviewed - m_max_info);
        }

		m_label_offers_info.text = builder.ToString();
        // This counts every ready offer, not only the listed ones.
        m_label_offers_claimed.text = offers_reviewed.ToString();
        m_label_premium_currency_total.text = premium_currency_total.ToString();
        m_grid_buttons.repositionNow = true;
    }
}
