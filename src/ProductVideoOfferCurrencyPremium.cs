/*
 * Holds a video offer of gems. Setup reads the amount before calling the base setup, because the
 * base setup ends with refresh and localize_strings, and the name built here needs the amount
 * already set.
 */
using System.Collections.Generic;

/// <summary>
/// A video offer of gems ("category": "currency", "type": "premium", "amount").
/// </summary>
public class ProductVideoOfferCurrencyPremium : ProductVideoOfferBase
{
	#region Properties
	public int AmountCurrencyPremium { get; private set; }

	public override bool IsAvailable
	{
		get { return base.IsAvailable && AmountCurrencyPremium > 0; }
	}
	#endregion

	#region Public
	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		int amount;
		// A missing or unreadable amount gives 0, which makes IsAvailable false, so create returns
		// null.
		AmountCurrencyPremium = DictHelper.try_get_int(product_data, KEY_AMOUNT, out amount, true) ? amount : 0;
		base.setup(index, product_data, widget_id);
	}

	public override void localize_strings()
	{
		base.localize_strings();
		if (string.IsNullOrEmpty(m_display_name_localized))
		{
			m_display_name_localized = StringDefinitions.build_string(PlayerResourceType.CurrencyPremium, AmountCurrencyPremium);
		}
	}
	#endregion
}
