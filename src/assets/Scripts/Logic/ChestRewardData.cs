/*
 * Turns a server reward dictionary into the totals for one opened chest: soft and premium
 * currency, the share of each that came from a video delta, and a list of card rewards. Cards are
 * matched to the local inventory by base id. Entries missing an id, an amount or an inventory card
 * are dropped, and repeated ids are merged into one CardRewardData. A null dictionary leaves every
 * value at its default, including a null CardRewards list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ChestRewardData
{
    private const string KEY_AMOUNT = "amount";
    private const string KEY_AMOUNT_BEFORE = "amount_before";
    private const string KEY_CURRENCIES = "currencies";
    private const string KEY_CARDS = "cards";
    private const string KEY_DELTA = "delta";
    private const string KEY_ID = "id";
    private const string KEY_GEMS = "gems";
    private const string KEY_OVERFLOW_CURRENCY_SOFT = "overflow_currency_soft";
    private const string KEY_SOFT = "soft";

    public ChestType ChestType { get; private set; }
    public int CurrencyPremium { get; private set; }
    public int CurrencyPremiumFromVideo { get; private set; }
    public int CurrencySoft { get; private set; }
    public int CurrencySoftFromVideo { get; private set; }
    public List<CardRewardData> CardRewards { get; private set; }

    public ChestRewardData(ChestType chest_type, Dictionary<string, object> data)
    {
        ChestType = chest_type;

        if(data == null)
        {
            return;
        }

        // Only a Dictionary<string, object> is accepted here; any other shape leaves both
        // currencies at zero.
        Dictionary<string, object> currency_data = data.ContainsKey(KEY_CURRENCIES) ? data[KEY_CURRENCIES] as Dictionary<string, object> : null;
        if(currency_data != null)
        {
            int soft_gems;
            if(DictHelper.try_get_int(currency_data, KEY_SOFT, out soft_gems))
            {
                CurrencySoft = soft_gems;
            }

            int prem_gems;
            if (DictHelper.try_get_int(currency_data, KEY_GEMS, out prem_gems))
            {
                CurrencyPremium = prem_gems;
            }

            //Currency rewards from video
            if (currency_data.ContainsKey(KEY_DELTA))
            {
                // The delta block holds the share granted through video, stored separately from
                // the totals read above.
                Dictionary<string, object> delta = currency_data[KEY_DELTA] as Dictionary<string, object>;
                if (delta != null)
                {
                    int orig_soft_gems;
                    if (DictHelper.try_get_int(delta, KEY_SOFT, out orig_soft_gems))
                    {
                        CurrencySoftFromVideo = orig_soft_gems;
                    }

                    int orig_prem_gems;
                    if (DictHelper.try_get_int(delta, KEY_GEMS, out orig_prem_gems))
                    {
                        CurrencyPremiumFromVideo = orig_prem_gems;
                    }
                }
            }
        }

        // Created before the cards check, so any non-null input yields a list, empty when there
        // are no cards.
        CardRewards = new List<CardRewardData>();
        if (!data.ContainsKey(KEY_CARDS))
        {
            return;
        }

        IList cards = data[KEY_CARDS] as IList;
        if (cards != null) 
        {
            for (int i = 0, count = cards.Count; i < count; ++i) 
            {
                Dictionary<string, object> dict = cards[i] as Dictionary<string, object>;
                // Entries lacking either an id or an amount are skipped.
                if (!DictHelper.contains_all_keys(dict, KEY_ID, KEY_AMOUNT)) 
                {
                    continue;
                }

                string base_id = dict[KEY_ID] as string;//In Unity we want to use base_id of the card not the id; inventory id
                CardInventory card = null;
                // Cards unknown to the local inventory are skipped without any log.
                if (!Main.CardManager.Inventory.TryGetValue(base_id, out card)) 
                {
                    continue;
                }

                int amount;
                if (!DictHelper.try_get_int(dict, KEY_AMOUNT, out amount)) 
                {
                    continue;
                }

                int amount_before;
                DictHelper.try_get_int(dict, KEY_AMOUNT_BEFORE, out amount_before, true);

                int overflow_soft = 0;
                // An overflow value that is present but unreadable is logged, and the card is
                // still kept.
                if (dict.ContainsKey(KEY_OVERFLOW_CURRENCY_SOFT)
                    && !DictHelper.try_get_int(dict, KEY_OVERFLOW_CURRENCY_SOFT, out overflow_soft))
                {
                    Log.error("Failed to read {0} in json: {1}", KEY_OVERFLOW_CURRENCY_SOFT, dict);
                    //Report warning, no return
                }

                int amount_from_video = 0;
                if (dict.ContainsKey(KEY_DELTA))
                {
                    Dictionary<string, object> delta = dict[KEY_DELTA] as Dictionary<string, object>;
                    if (delta != null)
                    {
                        if (delta.ContainsKey(KEY_AMOUNT))
                        {
                            // Convert.ToInt32 throws if the delta amount cannot be converted,
                            // unlike the try_get reads above.
                            amount_from_video = Convert.ToInt32(delta[KEY_AMOUNT]);
                        }
                    }
                }

                //We are combining cards for the delta. This will only be relevant for Rare+ cards, but still.
                int existing_index = CardRewards.FindIndex(x => (x.Inventory.ID == base_id));
                if (CardRewards.is_index_valid(existing_index))
                {
                    CardRewardData existing = CardRewards[existing_index];
                    // Merging keeps the smaller before-count and sums the amounts, while the video
                    // amount and overflow come from the latest entry. Example: entries of 2
                    // (before 5) and 3 (before 7) merge to 5 with before 5.
                    amount_before = Math.Min(existing.AmountBefore, amount_before);
                    // A new CardRewardData replaces the old one at the same index, so list order
                    // is kept.
                    CardRewards[existing_index] = new CardRewardData(
                        card,
                        amount_before,
                        existing.Amount + amount,
                        amount_from_video,
                        overflow_soft);
                }
                else
                {
                    CardRewards.Add(new CardRewardData(
                        card,
                        amount_before,
                        amount,
                        amount_from_video,
                        overflow_soft));
                }
            }
        }
    }

    public static ChestRewardData debug_create(params string[] card_ids)
    {
        return null;
    }
}
