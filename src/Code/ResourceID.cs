using System;
using UnityEngine;

/// <summary>
/// A serialized reference to a resource (a prefab or an asset under Resources): its GUID, or for old data its legacy
/// numeric ID. ResourceRecords turns it into the resource's path; ResourceManager loads and pools by it.
/// Two IDs naming the same GUID and legacy ID are equal.
/// </summary>
[Serializable]
public class ResourceID : IEquatable<ResourceID>
{
	#region Fields
	[SerializeField] private string m_guid = string.Empty;
	[SerializeField] private int m_legacy_id;
	#endregion

	#region Constructors
	public ResourceID()
	{
	}

	public ResourceID(string guid)
	{
		m_guid = guid ?? string.Empty;
	}
	#endregion

	#region Properties
	public string GUID
	{
		get { return m_guid ?? string.Empty; }
	}

	public int LegacyID
	{
		get { return m_legacy_id; }
	}

	/// <summary>The ID as text: the GUID, else the legacy ID, else empty.</summary>
	public string ID
	{
		get
		{
			if (!string.IsNullOrEmpty(m_guid))
			{
				return m_guid;
			}
			return m_legacy_id > 0 ? m_legacy_id.ToString() : string.Empty;
		}
	}

	public bool IsValid
	{
		get { return !string.IsNullOrEmpty(m_guid) || m_legacy_id > 0; }
	}
	#endregion

	#region Equality
	public bool Equals(ResourceID other)
	{
		if (ReferenceEquals(other, null))
		{
			return false;
		}
		return string.Equals(GUID, other.GUID, StringComparison.OrdinalIgnoreCase) && m_legacy_id == other.m_legacy_id;
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as ResourceID);
	}

	public override int GetHashCode()
	{
		return StringComparer.OrdinalIgnoreCase.GetHashCode(GUID) ^ m_legacy_id;
	}

	public static bool operator ==(ResourceID a, ResourceID b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}
		return !ReferenceEquals(a, null) && a.Equals(b);
	}

	public static bool operator !=(ResourceID a, ResourceID b)
	{
		return !(a == b);
	}
	#endregion
}
