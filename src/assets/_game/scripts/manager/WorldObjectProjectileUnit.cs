/*
 * Fires a projectile from the launcher's ProjectileSpawn attach point. It can target a cell at
 * launch height or another unit's OffsetPosition at launch height. It then flies a gravity arc
 * that runs on scaled time and turns each step to face its velocity. Gravity is chosen so the arc
 * returns to launch height exactly when the flight time ends.
 */
using UnityEngine;

public class WorldObjectProjectileUnit : WorldObjectProjectile
{
	private float m_gravity;
	private float m_travel_time_remaining;
	private Vector3 m_velocity = Vector3.zero;


	//============================================================================
	public void launch(WorldObjectUnit launcher, IntVector2 target, BattleEventBase battle_event = null)
	{
		AttachPoint attach_point = launcher.get_attach_point(AttachPointType.ProjectileSpawn);
		Vector3 launch_position = attach_point.Position;

		// The target height is set to the launch height, so start and end lie level, which the
		// gravity formula in on_launch assumes.
		launch(launcher.OwnerType, launch_position, target, launch_position.y, battle_event);
		on_launch();
	}

	//----------------------------------------------------------------------------
	public void launch(WorldObjectUnit launcher, WorldObjectUnit target, BattleEventBase battle_event = null)
	{
		AttachPoint attach_point = launcher.get_attach_point(AttachPointType.ProjectileSpawn);
		Vector3 launch_position = attach_point.Position;

		Vector3 target_position = target.OffsetPosition;
		// The target is flattened to launch height for the same reason.
		target_position.y = launch_position.y;

		launch(launcher.OwnerType, launch_position, target_position, battle_event);
		on_launch();
	}


	//----------------------------------------------------------------------------
	private Vector3 get_launch_velocity(Vector3 direction)
	{
		float velocity_mag_squared = m_move_speed * m_move_speed;
		float cos_angle = Mathf.Cos(m_launch_angle * Mathf.Deg2Rad);

		Vector3 velocity = direction;
		velocity *= m_move_speed;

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
		// For example, distance 6 at speed 3 gives T = 2; with vy = 3, g = −3, and 3·2 − ½·3·4 =
		// 0.
		m_gravity = -2f * m_velocity.y / m_travel_time_remaining;

		// Initial tilt; FixedUpdate replaces it with LookRotation from the first step on.
		LocalRotation = Quaternion.AngleAxis(-m_launch_angle, Vector3.forward);
	}


	//============================================================================
	protected override void FixedUpdate()
	{
		if (m_is_travelling == false || WorldObjectManager.TimeScale <= 0) { return; }

		// Flight time is counted in scaled time, so at a scale of 0.5 the arc takes twice as long
		// in real time.
		float delta_t = Time.deltaTime * WorldObjectManager.TimeScale; 

		Position += m_velocity * delta_t;
		// The projectile faces its velocity before gravity updates it for this step.
		LocalRotation = Quaternion.LookRotation(m_velocity);
		m_velocity.y += m_gravity * delta_t;

		m_travel_time_remaining -= delta_t;
		if (m_travel_time_remaining <= 0)
		{
			handle_target_reached();
		}
	}
}
