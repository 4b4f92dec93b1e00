/*
 * Bends a lightning bolt's path so that it runs from the effect's position to a target, while
 * keeping the bolt's authored shape. Awake takes the path from the first bolt that has one and
 * caches its transforms. It rotates each point's local position into the frame of the line from
 * the first point to the last, then divides by that span's length, so the shape is stored at unit
 * scale. on_spawned moves the last point onto the target. It then scales, rotates, clamps and
 * optionally jitters each interior point to fit the real distance and direction, and finally runs
 * the base spawn.
 */
using System.Collections.Generic;

using DigitalRuby.ThunderAndLightning;

using UnityEngine;

public class VisualEffectSpline : VisualEffectBase
{
	[SerializeField]
	private float 
		
   	m_min_delta_x;

	[SerializeField]
	private float 
		
   	m_max_y = 10F;

	[SerializeField]
	private float 
		
   	m_min_y;

	private List<Vector3> 
		
   	m_positions;

	[SerializeField]
	private Vector3 
		
   	m_jitter = Vector3.zero;

	private List<Transform> 
		
   	m_transforms_path;

	public override bool on_spawned (Vector3 target, float duration_override = -1)
	{
		// Awake leaves m_positions null when there is no bolt with a path or fewer than two
		// non-null path objects, so effects like that refuse to spawn.
		if (m_positions == null || m_positions.Count < 2)
		{
			return false;
		}

		float distance = Vector3.Distance(Position, target);
		Quaternion rotation = Quaternion.LookRotation(target - Position);

		ListExtensions.last(m_transforms_path).position = target;

		// Only the interior points move: the first keeps its place and the last was just set.
		// m_positions[i] lines up with m_transforms_path[i] because Awake builds both from the
		// same transforms in the same order.
		for (int i = 1; i < m_transforms_path.Count - 1; ++i)
		{
			Vector3 local_position = rotation * m_positions[i];
			// For example, a stored point (0.1, 0.2, 0.5) at a distance of 20 becomes (2, 4, 10)
			// before clamping, rotation aside.
			local_position *= distance;
			local_position.y = Mathf.Clamp(local_position.y, m_min_y, m_max_y);

			// Points that sit too close to the centre line are pushed out to ±m_min_delta_x. An x
			// of exactly 0 goes to the positive side.
			if (Mathf.Abs(local_position.x) < m_min_delta_x)
			{
				local_position.x = local_position.x < 0f ? -m_min_delta_x : m_min_delta_x;
			}

			if (m_jitter != Vector3.zero)
			{
				MathHelper.jitter(ref local_position, m_jitter);
			}

			Transform path_transform = m_transforms_path[i];
			path_transform.localPosition = local_position;
		}

		return base.on_spawned(target, duration_override);
	}

	protected override void Awake ()
	{
		base.Awake();

		if (m_lightning_bolts == null)
		{
			return;
		}

		List<GameObject> path = null;

		for (int i = 0; i < m_lightning_bolts.Length; ++i)
		{
			LightningBoltPathScriptBase path_script = m_lightning_bolts[i] as LightningBoltPathScriptBase;

			if (path_script != null)
			{
				path = path_script.LightningPath.List;
				break;
			}
		}

		if (path == null)
		{
			return;
		}

		m_transforms_path = new List<Transform>(path.Count);

		for (int i = 0; i < path.Count; ++i)
		{
			if (path[i] != null)
			{
				m_transforms_path.Add(path[i].transform);
			}
		}

		if (m_transforms_path.Count < 2)
		{
			return;
		}

		Vector3 first_position = ListExtensions.first(m_transforms_path).localPosition;
		Vector3 last_position = ListExtensions.last(m_transforms_path).localPosition;

		// The 0.1 floor keeps the later division finite when the first and last points coincide.
		float length = Mathf.Max(Vector3.Distance(first_position, last_position), 0.1f);
		Quaternion inverse_rotation = Quaternion.LookRotation(last_position - first_position);
		inverse_rotation = Quaternion.Inverse(inverse_rotation);

		m_positions = new List<Vector3>(m_transforms_path.Count);

		for (int i = 0; i < m_transforms_path.Count; ++i)
		{
			// Dividing by the first-to-last length gives that span a length of 1, which on_spawned
			// rescales by the real distance.
			m_positions.Add(inverse_rotation * m_transforms_path[i].localPosition / length);
		}
	}
}
