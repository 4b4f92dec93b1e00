/// <summary>
/// Plain record of a card count before a change, the amount added, and a soft-currency overflow
/// value.
/// </summary>
public class CardChangeData
{
	public int AmountBefore { get; set; }

	public int AmountAdded { get; set; }

	public int OverflowCurrencySoft { get; set; }
}
