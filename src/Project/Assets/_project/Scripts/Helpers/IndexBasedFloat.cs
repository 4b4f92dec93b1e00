/*
 * Fills a table from integer index to float in Awake. Manual definitions set fixed values, and
 * multiplier ranges fill the remaining indexes by multiplying the previous index's value.
 * get_value reads the table and returns 0 for indexes that have no entry, so it needs setup to
 * have run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class IndexBasedFloat : MonoBehaviour
{
	[System.Serializable]
	private class DefinitionManual
	{
		[SerializeField] private int m_index = 0;
		[SerializeField] private float m_value = 0f;
		
		public int Index { get { return this.m_index; } }
		
		public float Value { get { return this.m_value; } }
	}
	
	[System.Serializable]
	private class DefinitionMultiplier
	{
		[SerializeField] private int m_start = 0;
		[SerializeField] private int m_end = 0;
		[SerializeField] private float m_multiplier = 0f;
		
		public int Start { get { return this.m_start; } }
		
		public int End { get { return this.m_end; } }
		
		public float Multiplier { get { return this.m_multiplier; } }
	}

	[SerializeField] private List<DefinitionManual> m_manual_definitions = null;
	[SerializeField] private List<DefinitionMultiplier> m_multiplier_definitions = null;

	private Dictionary<int, float> m_table = null;
	
	public float get_value(int index)
	{
		float value = 0f;

		m_table.TryGetValue(index, out value);
		
		return value;
	}
	
	public void setup()
	{
		// Sorting by Start lets later ranges build on values written by earlier ones.
		m_multiplier_definitions.Sort((DefinitionMultiplier x, DefinitionMultiplier y) => { return x.Start.CompareTo(y.Start); });
		
		m_table = new Dictionary<int, float>();
		
		foreach (var definition in m_manual_definitions)
		{
			if (m_table.ContainsKey(definition.Index))
			{
				// For a duplicate index the first manual entry wins. Manual values are also never
				// overwritten by ranges.
				continue;
			}

			m_table[definition.Index] = definition.Value;
		}
		
		foreach (var definition in m_multiplier_definitions)
		{
			for (int i = definition.Start; i <= definition.End; ++i)
			{
				if (m_table.ContainsKey(i))
				{
					continue;
				}
				
				float prev_value = 0;
				
				// Each index needs the one before it. With index 0 set manually to 10 and a range
				// 1..3 with multiplier 2, the values are 20, 40, 80. Without index 0 the whole
				// range stays empty.
				if (!m_table.TryGetValue(i - 1, out prev_value))
				{
					continue;
				}

				m_table[i] = prev_value * definition.Multiplier;
			}
		}
	}
	
	private void Awake()
	{
		setup();
	}
}
