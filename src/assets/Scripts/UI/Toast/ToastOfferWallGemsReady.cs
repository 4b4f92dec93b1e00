/*
 * Relevant when the base offer wall conditions hold and at least one premium offer is ready to
 * consume.
 */
using UnityEngine;

public class ToastOfferWallGemsReady : ToastOfferWallBase
{
    public override bool is_relevant()
    {
        if (!base.is_relevant())
        {
            return false;
        }

        return MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumOfferWallPremiumOffersReadyToConsume > 0;
    }
}
