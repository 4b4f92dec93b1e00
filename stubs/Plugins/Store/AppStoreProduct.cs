// Stand-in for the app store's product listing: a product of the store's console with its price in the player's currency (see AppStore).

public sealed class AppStoreProduct
{
	public string Sku { get; internal set; }
	public string Title { get; internal set; }
	/// <summary>The price in the player's currency (US dollars here).</summary>
	public decimal Price { get; internal set; }
	/// <summary>The price as the store shows it, with its currency sign ("$4.99").</summary>
	public string PriceString { get; internal set; }
	/// <summary>ISO 4217 code of the player's currency ("USD").</summary>
	public string CurrencyCode { get; internal set; }
}
