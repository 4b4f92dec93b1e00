/*
 * Drops a spell from a point SPAWN_HEIGHT above its target cell, shifted sideways by the launch
 * angle, and flies it straight down the slope using the base motion at a fixed TimeScale of 1.
 */
using UnityEngine;

public class WorldObjectProjectileSpell : WorldObjectProjectile
{
	private const float SPAWN_HEIGHT = 5.0f;


	//============================================================================
	public override float TimeScale   { get { return 1; } }

	
	//============================================================================
	public void launch(BattlePlayerType owner_type, IntVector2 target, CardActionPlay play_action)
	{
		float angle = m_launch_angle;
		if (owner_type == BattlePlayerType.Enemy)
		{
			// The angle is mirrored for the enemy side, so the approach comes from the other
			// direction.
			angle = -angle;
		}

		// For example, at 30° the offset is 5·tan 30° ≈ 2.89, so the spell starts 5 units up and
		// 2.89 units across.
		float offset_x = SPAWN_HEIGHT * Mathf.Tan(angle * Mathf.Deg2Rad);
		Vector3 spawn_point_offset = new Vector3(offset_x, SPAWN_HEIGHT, 0);

		Vector3 target_world_position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(target, 0.0f);
		Vector3 spawn_point = target_world_position + spawn_point_offset;

		launch(owner_type, spawn_point, target, 0, play_action);
		// Tilts the sprite to match the incoming slope.
		LocalRotation = Quaternion.AngleAxis(-angle, Vector3.forward);
	}
}
