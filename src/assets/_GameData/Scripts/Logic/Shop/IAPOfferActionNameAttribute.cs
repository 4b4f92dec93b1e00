using System;

/// <summary>
/// Names an IAP offer action: the key under which an offer of the IAP catalog lists the action's value ("CurrencyPremium": "80"),
/// and under which the offer reports its consumables (IAPOffer.consumable_info).
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class IAPOfferActionNameAttribute : Attribute
{
	#region Properties
	public string Name { get; private set; }
	#endregion

	#region Constructors
	public IAPOfferActionNameAttribute(string name)
	{
		Name = name;
	}
	#endregion
}
