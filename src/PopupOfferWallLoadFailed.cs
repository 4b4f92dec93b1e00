/*
 * Retries opening the offer wall, then closes this popup.
 */
using UnityEngine;

public class PopupOfferWallLoadFailed : PopupBase
{
    public void on_open_offer_wall_click()
    {
        MonoBehaviourSingleton<ExternalOfferManager>.Instance.show_offer_wall();
        dismiss();
    }
}
