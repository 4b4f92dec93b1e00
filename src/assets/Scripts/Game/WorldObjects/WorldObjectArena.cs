using UnityEngine;

/// <summary>
/// The arena a battle is fought in, as a scene object: the footprint effects its ground leaves under the steps of small
/// and large units.
/// </summary>
public class WorldObjectArena : MonoBehaviour
{
	#region Serialized Fields
	[SerializeField] private ResourceID m_unit_step_large;
	[SerializeField] private ResourceID m_unit_step_small;
	#endregion

	#region Properties
	public ResourceID UnitStepLarge
	{
		get { return m_unit_step_large; }
	}

	public ResourceID UnitStepSmall
	{
		get { return m_unit_step_small; }
	}
	#endregion
}
