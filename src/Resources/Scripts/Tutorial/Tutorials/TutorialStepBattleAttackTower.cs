/*
 * When a battle event arrives, lifts the darkening from the enemy tower and moves the optional
 * crosshair widget onto the tower's board tile.
 */
using UnityEngine;


public class TutorialStepBattleAttackTower : TutorialStepBattleBase
{
	[SerializeField]
	private WidgetSnapToTile m_crosshair;

	public override void show_event(TutorialEvent tutorial_event)
	{
		base.show_event(tutorial_event);

		if (tutorial_event == null)
			return;

		WorldObjectUnit tower = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_tower(BattlePlayerType.Enemy);
		undarken_unit(tower);

		if (m_crosshair != null)
			m_crosshair.snap_to_tile(tower.BoardPosition);
	}
}
