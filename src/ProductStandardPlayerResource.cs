using System.Collections.Generic;

/// <summary>
/// A shop product that gives an amount of a player resource (gold) for another currency.
/// Product data: "amount" (int, the amount given), besides ProductStandard's keys. The server's reply to the purchase holds the
/// new currency totals, which ProductStandard applies.
/// </summary>
public abstract class ProductStandardPlayerResource : ProductStandard
{
	#region Constants
	private const string KEY_AMOUNT = "amount";
	#endregion

	#region Fields
	private PlayerResourceChangeData m_amount;
	#endregion

	#region Properties
	/// <summary>The resource that the product gives.</summary>
	public abstract PlayerResourceType PlayerResourceType { get; }

	/// <summary>What one purchase gives.</summary>
	public PlayerResourceChangeData Amount
	{
		get { return m_amount; }
	}

	public override bool IsAvailable
	{
		get { return m_amount != null && m_amount.Amount > 0 && m_price.Amount > 0; }
	}
	#endregion

	#region Public
	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		m_amount = null;
		if (product_data != null)
		{
			int amount;
			if (DictHelper.try_get_int(product_data, KEY_AMOUNT, out amount, true))
			{
				m_amount = new PlayerResourceChangeData(PlayerResourceType, amount);
			}
		}

		base.setup(index, product_data, widget_id);
	}

	public override void localize_strings()
	{
		base.localize_strings();

		// Without a title of its own, the product is named by what it gives ("1,000 Gold").
		if (string.IsNullOrEmpty(m_display_name_localized) && m_amount != null)
		{
			m_display_name_localized = StringDefinitions.build_string(m_amount);
		}
	}
	#endregion
}
