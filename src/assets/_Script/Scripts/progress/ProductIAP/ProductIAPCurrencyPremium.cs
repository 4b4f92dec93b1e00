/*
 * Sells a plain amount of premium currency; the amount comes from the offer's CurrencyPremium
 * consumable info, which the base setup reads, and build_iap_reward grants exactly that amount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ProductIAPCurrencyPremium : ProductIAP
{
    private const string KEY_PACK = "pack";
    private const string OFFER_KEY = "CurrencyPremium";

    public override PlayerResourceType PlayerResourceType
    {
        get { return PlayerResourceType.CurrencyPremium; }
    }

    protected override string OfferKey
    {
        get { return OFFER_KEY; }
    }

    public override IAPReward build_iap_reward()
    {
        IAPReward reward = new IAPReward(new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, get_amount()));
        return reward;
    }

    public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
    {
        bool is_pack;
        // Entries flagged pack stay unavailable and skip the base setup; any other non-null data
        // makes the product available.
        if (DictHelper.try_get_bool(product_data, KEY_PACK, out is_pack) && is_pack)
        {
            m_is_available = false;
            return;
        }

        base.setup(index, product_data, widget_id);
        m_is_available = product_data != null;
    }
}
