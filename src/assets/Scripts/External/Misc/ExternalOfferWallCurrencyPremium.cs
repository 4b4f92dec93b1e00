/*
 * Reads a gem amount from an offer-wall payload's game_data during populate, and once the offer is
 * consumed forwards incoming resource data to the player resource manager, tagged as an ad-video
 * source.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public class ExternalOfferWallCurrencyPremium : ExternalOfferBase
{
    const string KEY_GAME_DATA = "game_data";
    const string KEY_GEMS = "gems";

    public PlayerResourceChangeData ChangeData { get; private set; }

    public override void apply_data(Dictionary<string, object> data)
    {
        // Any other status makes this call do nothing.
        if (Status == ExternalOfferStatus.Consumed)
        {
            MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(data, PlayerResourceSource.AdVideo, true);
        }
    }

    public override void populate(string id, IDictionary data)
    {
        base.populate(id, data);

        // If game_data or its gems entry is missing, populate returns early and ChangeData is left
        // unassigned.
        if (!DictHelper.contains_all_keys(data, KEY_GAME_DATA))
            return;

        var game_data = data[KEY_GAME_DATA] as IDictionary;
        if (!DictHelper.contains_all_keys(game_data, KEY_GEMS))
            return;

        // Convert.ToInt32 accepts numeric strings, longs or doubles (for example 25.0 gives 25); a
        // non-numeric value throws.
        var amount = Convert.ToInt32(game_data[KEY_GEMS]);
        ChangeData = new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, amount);
    }
}
