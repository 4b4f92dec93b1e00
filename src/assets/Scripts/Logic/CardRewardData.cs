using System;

/// <summary>
/// One card of a chest's rewards (see ChestRewardData): how many copies the chest gave, how many the player held before,
/// how many of them came from a video upgrade, and the soft currency given in place of the copies that did not fit
/// (a card at its copy limit overflows into soft currency).
/// Built right after the chest's card inventory was applied, so the inventory's count is the count after the chest.
/// </summary>
public class CardRewardData
{
	#region Properties
	/// <summary>The inventory entry of the card.</summary>
	public CardInventory Inventory { get; private set; }

	/// <summary>Copies the chest gave (including those that overflowed into soft currency and those from a video).</summary>
	public int Amount { get; private set; }

	/// <summary>Copies held before the chest was opened.</summary>
	public int AmountBefore { get; private set; }

	/// <summary>Copies held after the chest was opened: the copies given, less those that overflowed.</summary>
	public int AmountAfter { get; private set; }

	/// <summary>Copies added by a video offer's chest upgrade.</summary>
	public int AmountFromVideo { get; private set; }

	/// <summary>Soft currency given in place of the copies over the card's limit.</summary>
	public int OverflowCurrencySoft { get; private set; }
	#endregion

	#region Constructors
	public CardRewardData(CardInventory inventory, int amount_before, int amount, int amount_from_video, int overflow_currency_soft)
	{
		Inventory = inventory;
		AmountBefore = Math.Max(0, amount_before);
		Amount = Math.Max(0, amount);
		AmountFromVideo = Math.Max(0, amount_from_video);
		OverflowCurrencySoft = Math.Max(0, overflow_currency_soft);
		AmountAfter = calculate_amount_after();
	}
	#endregion

	#region Private
	private int calculate_amount_after()
	{
		int amount_after = AmountBefore + Amount;

		// Copies over the card's limit were turned into soft currency: the inventory, already updated, holds what fit.
		if (OverflowCurrencySoft > 0 && Inventory != null)
		{
			amount_after = Math.Min(amount_after, Math.Max(AmountBefore, Inventory.Count));
		}

		return amount_after;
	}
	#endregion
}
