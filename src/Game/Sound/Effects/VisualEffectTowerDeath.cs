/*
 * Tower death effect that can show a chest widget at m_chest_anchor after the base spawn succeeds.
 * When the effect completes, the widget goes back to its pool.
 */
using UnityEngine;

public class VisualEffectTowerDeath : VisualEffectBase
{
	[SerializeField]
	private Transform 
		
   	m_chest_anchor;

	private WidgetChest 
		
   	m_widget_chest;

	public override bool on_spawned (float duration_override = 0)
	{
		if (!base.on_spawned(duration_override))
		{
			return false;
		}

		// Sandbox always shows a chest. Otherwise a chest appears only when the battle has a
		// potential chest reward and the ranked chest slots are not full.
		if (Bootstrapper.IsSandbox || (Main.BattleManager.PotentialChestReward != ChestType.Invalid && !ChestManager.Instance.IsRankedChestSlotsFull))
		{
			spawn_chest();
		}

		return true;
	}

	protected override void on_complete ()
	{
		base.on_complete();

		if (m_widget_chest != null)
		{
			m_widget_chest.return_to_pool();
			m_widget_chest = null;
		}
	}

	private void spawn_chest ()
	{
		// Sandbox shows a DiamondPlus chest in place of the battle's reward.
		ChestType chest_type = Bootstrapper.IsSandbox ? ChestType.DiamondPlus : Main.BattleManager.PotentialChestReward;
		m_widget_chest = WidgetChest.create(chest_type, m_chest_anchor);
	}
}
