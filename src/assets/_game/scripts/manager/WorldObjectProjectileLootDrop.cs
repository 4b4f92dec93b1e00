/*
 * Launches a loot drop on an arc toward a board cell, always as owner Local and with no battle
 * event. Its horizontal speed is m_move_speed, the climb comes from the launch angle, and gravity
 * is chosen so the arc returns to launch height when the flight time runs out.
 */
using UnityEngine;

public class WorldObjectProjectileLootDrop : WorldObjectProjectile
{
	[ContextMenu("launch")]
	public void launch()
	{
		// Editor test launch from the origin to cell (1, 2).
		launch(Vector3.zero, new IntVector2(1, 2));
	}

	//============================================================================
	private float m_gravity;
	private float m_travel_time_remaining;
	private Vector3 m_velocity = Vector3.zero;


	//============================================================================
	public void launch(Vector3 launch_position, IntVector2 target)
	{
		if (target == null) { return; }
		Target = target;

		launch(BattlePlayerType.Local, launch_position, MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(target), null);
		on_launch();
	}

	//----------------------------------------------------------------------------
	private Vector3 get_launch_velocity(Vector3 direction)
	{
		float velocity_mag_squared = m_move_speed * m_move_speed;
		float cos_angle = Mathf.Cos(m_launch_angle * Mathf.Deg2Rad);

		Vector3 velocity = direction;
		velocity *= m_move_speed;

		// sqrt(v²/cos²θ − v²) equals v·tanθ. For example, v = 4 and θ = 45° give 16/0.5 − 16 = 16,
		// so vy = 4. The y of the direction is overwritten here.
		velocity.y = Mathf.Sqrt(velocity_mag_squared / Mathf.Pow(cos_angle, 2) - velocity_mag_squared);

		return velocity;
	}

	//----------------------------------------------------------------------------
	private void on_launch()
	{
		Vector3 direction = m_target_world_pos - Position;
		float distance = direction.magnitude;
		direction = direction / distance;

		m_travel_time_remaining = distance / m_move_speed;

		m_velocity = get_launch_velocity(direction);
		// g = −2·vy/T makes vy·T + ½gT² zero. For example, distance 8 at speed 4 gives T = 2, so
		// vy = 4 gives g = −4, and 8 − 8 = 0.
		m_gravity = -2f * m_velocity.y / m_travel_time_remaining;
	}


	//============================================================================
	protected override void FixedUpdate()
	{
		// Stops while the manager's scale is zero, but otherwise runs in unscaled steps.
		if (m_is_travelling == false || WorldObjectManager.TimeScale <= 0) { return; }

		float delta_t = Time.deltaTime;

		Position += m_velocity * delta_t;
		m_velocity.y += m_gravity * delta_t;

		m_travel_time_remaining -= delta_t;
		// Arrival is decided by elapsed flight time, not by distance to the target.
		if (m_travel_time_remaining <= 0)
		{
			handle_target_reached();
		}
	}
}
