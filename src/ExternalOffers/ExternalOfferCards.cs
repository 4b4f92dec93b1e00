/*
 * Card reward offer. populate walks game_data, then rewards, to read the amount and card id, and
 * resolves a card reference through the card manager. apply_data passes any card_inventory from a
 * response to that manager. Under unit tests the manager comes from UnitTestCardManager; otherwise
 * Main.CardManager is cached in a static field.
 */
using EnumToInt;
using System.Collections;
using System.Collections.Generic;

//! Data class for cards obtained from an external offer.
/*! \sa ExternalOfferBase */
public class ExternalOfferCards : ExternalOfferBase
{
    private const string KEY_AMOUNT = "amount";
    private const string KEY_GAME_DATA = "game_data";
    private const string KEY_ID = "id";
    private const string KEY_REWARDS = "rewards";

    /// <summary>
    /// The cache is shared by all card offers and filled on the first access outside unit tests.
    /// </summary>
    private static CardManager s_card_manager = null;

    public static CardManager UnitTestCardManager { get; set; }

    public int Amount { get; private set; }
    public CardReferenceBase CardReference { get; private set; }
    public CardManager CardManager
    {
        get
        {
            if (Main.IsRunningUnitTests)
                return UnitTestCardManager;

            if (s_card_manager == null)
                s_card_manager = Main.CardManager;

            return s_card_manager;
        }
    }

    public override void apply_data(Dictionary<string, object> data)
    {
        if (data.ContainsKey("card_inventory"))
        {
            IDictionary card_data = data["card_inventory"] as IDictionary;
            CardManager.apply_inventory_data(card_data, CardInventorySource.ExternalOffer, null);
        }
    }

    public override void populate(string id, IDictionary data)
	{
		base.populate(id, data);

        // If any nested level or key is missing, Amount and CardReference keep their defaults,
        // while the base fields are already set.
        if (!DictHelper.contains_all_keys(data, KEY_GAME_DATA))
			return;

		IDictionary game_data = data[KEY_GAME_DATA] as IDictionary;
        if (!DictHelper.contains_all_keys(game_data, KEY_REWARDS))
			return;

		IDictionary rewards_data = game_data[KEY_REWARDS] as IDictionary;
		if (!DictHelper.contains_all_keys(rewards_data, KEY_AMOUNT, KEY_ID))
			return;

		Amount = System.Convert.ToInt32(rewards_data[KEY_AMOUNT]);

		string card_id = rewards_data[KEY_ID] as string;
		CardReference = CardManager.get_card_reference(card_id, 1);
	}
}
