/// <summary>
/// Gold (soft currency) in the shop, bought with gems (the shop info's "gold" list).
/// </summary>
public class ProductStandardCurrencySoft : ProductStandardPlayerResource
{
	#region Constants
	private const string CATEGORY = "Gold";
	#endregion

	#region Properties
	public override string Category
	{
		get { return CATEGORY; }
	}

	public override PlayerResourceType PlayerResourceType
	{
		get { return PlayerResourceType.CurrencySoft; }
	}
	#endregion
}
