using UnityEngine;

/// <summary>
/// What buying an IAP offer gives, of a kind that can be bought again and again (gems). Each action type carries an
/// IAPOfferActionNameAttribute; an offer adds one component per action that its catalog entry lists, set up from the
/// entry's value (initialize), and asks it for the number of consumables it gives and to unlock them after a purchase.
/// </summary>
public abstract class IAPOfferActionConsumable : MonoBehaviour
{
	#region Public
	/// <summary>Sets the action up from its value in the catalog; false for a value it cannot use.</summary>
	public abstract bool initialize(string val);

	/// <summary>The purchase went through: gives what the action stands for.</summary>
	public abstract void unlock_from_purchase();

	/// <summary>How many consumables one purchase gives.</summary>
	public abstract int get_num_consumables();
	#endregion
}
