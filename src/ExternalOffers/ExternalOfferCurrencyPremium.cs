/*
 * Premium currency offer. populate reads game_data.rewards.amount into a premium ChangeData, and
 * apply_data forwards a response to the player resource manager, tagged as an ad video, only after
 * the offer is Consumed.
 */
using System.Collections;
using System.Collections.Generic;

public class ExternalOfferCurrencyPremium : ExternalOfferBase
{
	private const string KEY_AMOUNT = "amount";
	private const string KEY_GAME_DATA = "game_data";
	private const string KEY_REWARDS = "rewards";

    public PlayerResourceChangeData ChangeData { get; private set; }

    public override void apply_data(Dictionary<string, object> data)
    {
        if (Status == ExternalOfferStatus.Consumed)
            MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(data, PlayerResourceSource.AdVideo, true);
    }

    public override void populate(string id, IDictionary data)
	{
		base.populate(id, data);

		if (!DictHelper.contains_all_keys(data, KEY_GAME_DATA))
			return;

		IDictionary game_data = data[KEY_GAME_DATA] as IDictionary;
        if (!DictHelper.contains_all_keys(game_data, KEY_REWARDS))
			return;

		IDictionary rewards_data = game_data[KEY_REWARDS] as IDictionary;
		// Without an amount, ChangeData stays unset.
		if (!DictHelper.contains_all_keys(rewards_data, KEY_AMOUNT))
			return;

		int amount = System.Convert.ToInt32(rewards_data[KEY_AMOUNT]);

		ChangeData = new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, amount);
	}
}
