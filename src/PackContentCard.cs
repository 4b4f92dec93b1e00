/*
 * Pack content for a number of copies of one card, read from "amount" and "card_id", with a
 * reference to the card for display.
 */
using System.Collections.Generic;

public class PackContentCard : PackContentBase
{
	private const string KEY_AMOUNT = "amount";

	private const string KEY_CARD_ID = "card_id";

	public int Amount
	{
		get;
		private set;
	}

	public CardDefinitionExternalBase CardDefinition
	{
		get;
		private set;
	}

	/// <summary>
	/// Returns the owned card if it is in the inventory, otherwise one from get_card_reference for
	/// the base ID; this throws if CardDefinition was never set.
	/// </summary>
	public CardReferenceBase CardReference
	{
		get
		{
			if (Main.CardManager.Inventory.TryGetValue(CardDefinition.BaseID, out CardInventory inventory))
			{
				return inventory.Card;
			}
			return Main.CardManager.get_card_reference(CardDefinition.BaseID, 1);
		}
	}

	public override PackContentType ContentType => PackContentType.Card;

	public override bool get_change_data(out PlayerResourceChangeData change_data)
	{
		change_data = new PlayerResourceChangeData(PlayerResourceType.Card, Amount);
		return true;
	}

	public override void setup(PackContentType content_type, Dictionary<string, object> data)
	{
		// "card_id" is only read once "amount" is found, so without an amount both properties stay
		// unset.
		if (DictHelper.try_get_int(data, "amount", out int amount, true))
		{
			Amount = amount;
			if (DictHelper.try_get_object(data, "card_id", out string card_id, true))
			{
				CardDefinition = Main.CardManager.get_definition_external(card_id);
			}
		}
	}
}
