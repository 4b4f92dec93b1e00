/*
 * Tower version of the unit info widget that shows health on a progress bar instead of the HP
 * label.
 */
using UnityEngine;

public abstract class WidgetBoardTowerInfo : WidgetBoardUnitInfo
{
	[SerializeField]
	private WidgetProgressBar m_hp_bar;

	public override void populate(UnitBase unit)
	{
		// The bar is set up before the base populate, which calls refresh_hp.
		m_hp_bar.populate(unit.CurrentHP, unit.MaxHP);
		base.populate(unit);
	}

	protected override void refresh_hp()
	{
		if(m_unit != null)
		{
			m_hp_bar.set_value(m_unit.CurrentHP); 
		}
	}
}
