using System.Collections.Generic;

/// <summary>
/// A video offer of copies of a card ("category": "card", "id", "amount").
/// </summary>
public class ProductVideoOfferCards : ProductVideoOfferBase
{
	#region Fields
	private string m_card_id;
	#endregion

	#region Properties
	public int Amount { get; private set; }

	public CardDefinitionExternalBase CardDefinition { get; private set; }

	public override bool IsAvailable
	{
		get { return base.IsAvailable && CardDefinition != null && Amount > 0; }
	}
	#endregion

	#region Public
	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		int amount;
		Amount = DictHelper.try_get_int(product_data, KEY_AMOUNT, out amount, true) ? amount : 0;
		if (!DictHelper.try_get_object(product_data, KEY_ID, out m_card_id, true))
		{
			m_card_id = null;
		}
		base.setup(index, product_data, widget_id);
	}

	/// <summary>Finds the card's definition (the card data may load after the shop).</summary>
	public override void refresh()
	{
		base.refresh();
		CardDefinition = string.IsNullOrEmpty(m_card_id) ? null : Main.CardManager.get_definition_external(m_card_id);
	}

	public override void localize_strings()
	{
		base.localize_strings();
		if (string.IsNullOrEmpty(m_display_name_localized) && CardDefinition != null)
		{
			m_display_name_localized = CardDefinition.DisplayName;
		}
	}
	#endregion
}
