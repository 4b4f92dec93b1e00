/*
 * Relevant only when the OFFERWALL_GEM_EVENT_TOAST_ACTIVE flag is on, no premium offers are ready
 * to consume, and the base conditions hold.
 */
using UnityEngine;

public class ToastOfferWall : ToastOfferWallBase
{
    public override bool is_relevant()
    {
        if (!ABVariables.OFFERWALL_GEM_EVENT_TOAST_ACTIVE.Value)
        {
            return false;
        }

        if (MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumOfferWallPremiumOffersReadyToConsume > 0)
        {
            return false;
        }

        return base.is_relevant();
    }
}
