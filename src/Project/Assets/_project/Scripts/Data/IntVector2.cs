/*
 * Stores a board coordinate as a column and a row, and converts it to and from a flat tile index
 * in which each column takes a block of BoardManager.TOTAL_ROWS tiles. The create method turns
 * loosely typed data into a coordinate: another instance, a dictionary with "x"/"y" keys, or a
 * number read as an index. The create_list method applies create to each list item and drops items
 * that give null. Equality compares Col and Row by value, and the hash comes from ToString, so
 * equal coordinates hash alike.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class IntVector2
{
	[SerializeField] private int m_col = 0;
	[SerializeField] private int m_row = 0;
	
	public IntVector2(int x, int y)
	{
		m_col = x;
		m_row = y;
	}
	
	/// <summary>
	/// Reverses the Index formula. For example, if TOTAL_ROWS were 8, index 19 gives Col 19/8 = 2
	/// and Row 19%8 = 3, and Index gives back 2*8+3 = 19.
	/// </summary>
	public IntVector2(int index)
	{
		m_col = index / BoardManager.TOTAL_ROWS;
		m_row = index % BoardManager.TOTAL_ROWS;
	}
	
	public IntVector2(IntVector2 other)
	{
		m_col = other.Col;
		m_row = other.Row;
	}
	
	private IntVector2(System.Collections.IDictionary data)
	{
		// A missing key becomes -1, so IsValid reports a partial dictionary as invalid.
		m_col = data.Contains("x")? Convert.ToInt32(data["x"]) : -1;
		m_row = data.Contains("y")? Convert.ToInt32(data["y"]) : -1;
	}
	
	public int Col
	{
		get { return m_col; }
		set { m_col = value; }
	}
	
	public int Row
	{
		get { return m_row; }
		set { m_row = value; }
	}
	
	public int Index
	{
		get { return m_col * BoardManager.TOTAL_ROWS + m_row; }
	}
	
	public bool IsValid
	{
		get
		{
			return Col >= 0
				&& Row >= 0;
		}
	}
	
	public static IntVector2 create(object data)
	{
		if (data == null)
		{
			return null;
		}
		
		if (data is IntVector2)
		{
			return new IntVector2(data as IntVector2);
		}
		
		if (data is IDictionary)
		{
			return new IntVector2(data as IDictionary);
		}
		
		if (data is IConvertible)
		{
			int index = Convert.ToInt32(data as IConvertible);
			// Indexes outside [0, TOTAL_TILES) return null instead of an off-board coordinate.
			return index >= 0 && index < BoardManager.TOTAL_TILES ? new IntVector2(index) : null;
		}
		
		return null;
	}
	
	public static List<IntVector2> create_list(object data)
	{
		if (data == null)
		{
			return null;
		}
		
		List<IntVector2> result = new List<IntVector2>();
		
		IList ls = data as IList;
		
		if (ls == null)
		{
			return null;
		}
		
		for (int i = 0; i < ls.Count; i++)
		{
			IntVector2 v = create(ls[i]);
			
			if (v == null)
			{
				continue;
			}
			
			result.Add(v);
		}
		
		return result;
	}
	
	public override bool Equals(object obj)
	{
		IntVector2 v = obj as IntVector2;
		if (v == null)
		{
			return false;
		}
		// Uses operator == after the type check, so two distinct instances with the same Col and
		// Row are equal.
		return this == v;
	}
	
	public static bool operator ==(IntVector2 a, IntVector2 b)
	{
		// The reference check lets two nulls compare equal. The casts to object below keep the
		// null test from calling this operator again.
		if (System.Object.ReferenceEquals(a, b))
		{
			return true;
		}
		
		if (((object)a == null) || ((object)b == null))
		{
			return false;
		}
		
		return a.Col == b.Col && a.Row == b.Row;
	}

	public static bool operator !=(IntVector2 a, IntVector2 b)
	{
		return !(a == b);
	}
	
	/// <summary>
	/// Manhattan distance, with -1 meaning a null argument. For example, (1,2) and (4,0) give 3+2 =
	/// 5.
	/// </summary>
	public static int distance(IntVector2 a, IntVector2 b)
	{
		if (a == null || b == null)
		{
			return -1;
		}
		
		return Mathf.Abs(b.Col - a.Col) + Mathf.Abs(b.Row - a.Row);
	}
	
	public override int GetHashCode()
	{
		// The string depends only on Col and Row, so the hash stays consistent with == and Equals.
		return ToString().GetHashCode();
	}
	
	public Dictionary<string, int> to_dict()
	{
		var result = new Dictionary<string, int>();
		
		result.Add("x", Col);
		result.Add("y", Row);
		
		return result;
	}
	
	public override string ToString()
	{
		return string.Format("Col: {0}, Row: {1}", m_col, m_row);
	}
}
