using System;
using System.Collections.Generic;

/// <summary>
/// A sale of the IAP catalog: for a time, it offers some offers (the sale offers) in place of others (the regular ones).
/// IAPManager.process_sales enables and disables the offers of the sale that is running.
/// </summary>
public interface IIAPSale
{
	string Name { get; }

	/// <summary>The offers (by name) that the sale offers while it runs.</summary>
	IList<string> EnabledOfferNames { get; }

	/// <summary>The offers (by name) that the sale takes out of the shop while it runs.</summary>
	IList<string> DisabledOfferNames { get; }

	bool is_active(DateTime now);
}
