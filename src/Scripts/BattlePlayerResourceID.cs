using System.Diagnostics;

using UnityEngine;

using Debug = UnityEngine.Debug;

[System.Serializable]
public class BattlePlayerResourceID
{
	[SerializeField] private ResourceID m_resource_id_local;
	[SerializeField] private ResourceID m_resource_id_enemy;

	public ResourceID get_resource_id(BattlePlayerType player_type)
	{
		return player_type == BattlePlayerType.Enemy ? m_resource_id_enemy : m_resource_id_local;
	}

	[Conditional("UNITY_EDITOR")]
	public void editor_validate<T>(string directory, string property_path, Object context_object = null) where T : Component
	{
#if UNITY_EDITOR
		if (m_resource_id_enemy.IsValid)
		{
			if (!string.IsNullOrEmpty(directory))
			{
				Resources.Load(directory + m_resource_id_enemy.ID, typeof(T));
			}
		}
		else
		{
			Debug.LogWarning("BattlePlayerResourceID - enemy resource ID for " + typeof(T) + " is invalid: '" + m_resource_id_enemy.ID + "' property: '" + property_path + "'", context_object);
		}

		if (m_resource_id_local.IsValid)
		{
			if (!string.IsNullOrEmpty(directory))
			{
				Resources.Load(directory + m_resource_id_local.ID, typeof(T));
			}
		}
		else
		{
			Debug.LogWarning("BattlePlayerResourceID - local player resource ID for " + typeof(T) + " is invalid: '" + m_resource_id_local.ID + "' property: '" + property_path + "'", context_object);
		}
#endif
	}
}
