/*
 * Loot drop offers only show the widget. They fill in no data.
 */
using UnityEngine;

public class WidgetOfferLootDrop : WidgetOfferBase
{
	public void populate(ExternalOfferLootDrop offer)
	{ NGUITools.SetActive(this, true); }
}
