/*
 * Shared logic for the offer wall toasts. A toast is relevant only when the offer wall event is
 * available, a main screen is showing, the shop is closed, and no clan card toast is up. It
 * re-checks these conditions on offer, product and screen-show events, and whenever any toast
 * finishes showing, and it dismisses itself once it stops being relevant. A click opens the claim
 * popup when premium offers are ready to consume, and the shop's offer_wall page otherwise.
 */
using UnityEngine;

public class ToastOfferWallBase : ToastBase
{
    public override void add_listeners()
    {
        ExternalOfferManager.on_external_offers_updated_event += on_external_offers_updated_listener;
        ProductManager.on_products_updated_event += on_products_updated_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        // This fires for every toast, including this one, so each show that completes causes a
        // re-check.
        ToastBase.on_show_tweens_finished_event += on_show_tweens_finished_listener;
    }

    public override void on_click()
    {
        // The base handler may already have started the dismiss before the popup or shop opens.
        base.on_click();

        if (MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumOfferWallPremiumOffersReadyToConsume > 0)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupOfferWall>().show_claim();
        }
        else
        {
            MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show("offer_wall");
        }
    }

    public override bool is_relevant()
    {
        // Disable if event is not available.
        if (!MonoBehaviourSingleton<ProductManager>.Instance.IsOfferWallEventAvailable)
        {
            return false;
        }

        // Disable if the main screens are not showing.
        if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
        {
            return false;
        }

        // Disable if the shop screen is already up.
        if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenShop>())
        {
            return false;
        }

        // Disable if there's a Clan Card Received toast up.
        if (UIManager.Toaster.is_active<ToastClanCardReceived>())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only an active toast is dismissed, which makes repeated events harmless while it is hidden.
    /// </summary>
    private void try_dismiss()
    {
        if (!NGUITools.GetActive(gameObject))
        {
            return;
        }

        if (!is_relevant())
        {
            dismiss();
        }
    }




    //------------------------------------------------------------------------//
    // LISTENERS.                                                             //
    //------------------------------------------------------------------------//
    private void on_external_offers_updated_listener()
    {
        try_dismiss();
    }

    private void on_products_updated_listener()
    {
        try_dismiss();
    }

    private void on_screen_show_listener(ScreenBase screen)
    {
        try_dismiss();
    }

    private void on_show_tweens_finished_listener(ToastBase toast)
    {
        try_dismiss();
    }
}
