/*
 * Highlights both towers with glow widgets after separately configured delays, each glow parented
 * to its tower's board tile. Both glows are destroyed on dismiss.
 */
using UnityEngine;


public class TutorialStepBattleIntroTowers : TutorialStepBase
{
	private WidgetTutorialTowerGlowEnemy m_glow_tower_enemy;
	private WidgetTutorialTowerGlowLocal m_glow_tower_local;

	[SerializeField]
	private float m_glow_tower_enemy_delay;

	[SerializeField]
	private float m_glow_tower_local_delay;

	protected override void on_show()
	{
		base.on_show();

		// The two delays run independently, so either glow can come first; e.g. 1 and 0.5 seconds
		// show the local glow first.
		GameHelper.wait_to_call(this, show_glow_enemy, m_glow_tower_enemy_delay);
		GameHelper.wait_to_call(this, show_glow_local, m_glow_tower_local_delay);
	}

	protected override void on_dismiss()
	{
		base.on_dismiss();

		GameHelper.destroy_object(m_glow_tower_enemy);
		GameHelper.destroy_object(m_glow_tower_local);
	}

	/// <summary>
	/// The glow is instantiated under the enemy tower's tile transform, so it sits on that tile.
	/// </summary>
	private void show_glow_enemy()
	{
		WorldObjectUnit tower = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_tower(BattlePlayerType.Enemy);
		Transform tile_transform = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(tower.BoardPosition);

		m_glow_tower_enemy = UIPrefabReferences.instantiate<WidgetTutorialTowerGlowEnemy>(tile_transform);
	}

	private void show_glow_local()
	{
		WorldObjectUnit tower = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_tower(BattlePlayerType.Local);
		Transform tile_transform = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(tower.BoardPosition);

		m_glow_tower_local = UIPrefabReferences.instantiate<WidgetTutorialTowerGlowLocal>(tile_transform);
	}
}
