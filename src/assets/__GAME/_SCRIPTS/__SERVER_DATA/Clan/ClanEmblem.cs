using System;
using UnityEngine;

/// <summary>
/// A clan's emblem: the sprite that stands for the clan, named by its ID (the server's "clan_icon").
/// ClanManager holds the emblems a clan may choose, in the order they are offered.
/// </summary>
[Serializable]
public class ClanEmblem : ISortable
{
	#region Fields
	[SerializeField] private string m_id = string.Empty;
	[SerializeField] private int m_sort_weight;
	#endregion

	#region Constructors
	public ClanEmblem()
	{
	}

	public ClanEmblem(string id, int sort_weight = 0)
	{
		m_id = id ?? string.Empty;
		m_sort_weight = sort_weight;
	}
	#endregion

	#region Properties
	/// <summary>The emblem's ID, which is also the name of its sprite.</summary>
	public string ID
	{
		get { return m_id; }
	}

	public string DisplayName
	{
		get { return m_id; }
	}

	public string ObjectName
	{
		get { return m_id; }
	}

	public int SortWeight
	{
		get { return m_sort_weight; }
	}
	#endregion
}
