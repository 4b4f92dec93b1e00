/*
 * Shows a premium currency reward amount with a leading plus sign, such as "+50".
 */
using UnityEngine;

public class WidgetLootDropRewardCurrencyPremium : ResourceBase
{
	[SerializeField]
	private UILabel m_label_amount;

	public void populate(LootDropRewardCurrency reward)
	{ m_label_amount.text = string.Format("+{0}", reward.ChangeData.Amount.ToString()); }
}
