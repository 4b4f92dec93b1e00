/*
 * Holds a video offer of gold. The amount is stored before the base setup runs, because the base
 * setup calls localize_strings, which names the offer by that amount.
 */
using System.Collections.Generic;

/// <summary>
/// A video offer of gold ("category": "currency", "type": "soft", "amount").
/// </summary>
public class ProductVideoOfferCurrencySoft : ProductVideoOfferBase
{
	#region Properties
	public int AmountCurrencySoft { get; private set; }

	public override bool IsAvailable
	{
		get { return base.IsAvailable && AmountCurrencySoft > 0; }
	}
	#endregion

	#region Public
	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		int amount;
		// A missing amount warns in the log and leaves 0, so the offer counts as unavailable.
		AmountCurrencySoft = DictHelper.try_get_int(product_data, KEY_AMOUNT, out amount, true) ? amount : 0;
		base.setup(index, product_data, widget_id);
	}

	public override void localize_strings()
	{
		base.localize_strings();
		if (string.IsNullOrEmpty(m_display_name_localized))
		{
			m_display_name_localized = StringDefinitions.build_string(PlayerResourceType.CurrencySoft, AmountCurrencySoft);
		}
	}
	#endregion
}
