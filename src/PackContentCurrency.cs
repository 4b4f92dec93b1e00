/*
 * Pack content for an amount of premium or soft currency, optionally linked to a shop product that
 * represents it in the interface. The content type is derived from the stored change, not from the
 * setup argument.
 */
using System.Collections.Generic;

public class PackContentCurrency : PackContentBase
{
	private const string KEY_AMOUNT = "amount";

	private const string KEY_DISPLAY_PACKAGE_ID = "display_package_id";

	public PlayerResourceChangeData Amount
	{
		get;
		private set;
	}

	public string DisplayPackageID
	{
		get;
		private set;
	}

	public override PackContentType ContentType
	{
		get
		{
			// An unset amount, or one for a resource other than the two currencies, reports
			// Invalid.
			if (Amount == null)
			{
				return PackContentType.Invalid;
			}
			return Amount.PlayerResourceType switch
			{
				PlayerResourceType.CurrencyPremium => PackContentType.CurrencyPremium, 
				PlayerResourceType.CurrencySoft => PackContentType.CurrencySoft, 
				_ => PackContentType.Invalid, 
			};
		}
	}

	public ProductBase DisplayProduct
	{
		get
		{
			// Looks the product up by DisplayPackageID with the product class matching the
			// currency; throws if Amount was never set.
			switch (Amount.PlayerResourceType)
			{
			case PlayerResourceType.CurrencyPremium:
				return MonoBehaviourSingleton<ProductManager>.Instance.get_product<ProductIAPCurrencyPremium>(DisplayPackageID);
			case PlayerResourceType.CurrencySoft:
				return MonoBehaviourSingleton<ProductManager>.Instance.get_product<ProductStandardCurrencySoft>(DisplayPackageID);
			default:
				return null;
			}
		}
	}

	/// <summary>
	/// Returns true even when Amount is null, so callers may receive a null change.
	/// </summary>
	public override bool get_change_data(out PlayerResourceChangeData change_data)
	{
		change_data = Amount;
		return true;
	}

	/// <summary>
	/// Content types other than the two currencies return early and leave Amount null.
	/// "display_package_id" is only read once "amount" is found.
	/// </summary>
	public override void setup(PackContentType content_type, Dictionary<string, object> data)
	{
		PlayerResourceType resource_type = PlayerResourceType.Invalid;
		switch (content_type)
		{
		case PackContentType.CurrencyPremium:
			resource_type = PlayerResourceType.CurrencyPremium;
			break;
		case PackContentType.CurrencySoft:
			resource_type = PlayerResourceType.CurrencySoft;
			break;
		default:
			return;
		}
		if (DictHelper.try_get_int(data, "amount", out int amount, true))
		{
			Amount = new PlayerResourceChangeData(resource_type, amount);
			if (DictHelper.try_get_object(data, "display_package_id", out string display_package_id, false))
			{
				DisplayPackageID = display_package_id;
			}
		}
	}
}
