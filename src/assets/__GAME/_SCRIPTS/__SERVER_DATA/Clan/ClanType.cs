using System;
using UnityEngine;

/// <summary>
/// Who may join a clan: its ID is the server's "type" (ClanManager.CLAN_TYPE_OPEN, CLAN_TYPE_INVITE, CLAN_TYPE_CLOSED),
/// its DisplayName the localized text of its localization key (by default LABEL_CLAN_TYPE_ and the ID in capitals).
/// ClanManager holds the types a clan may choose.
/// </summary>
[Serializable]
public class ClanType
{
	#region Constants
	private const string LOCALIZATION_KEY_PREFIX = "LABEL_CLAN_TYPE_";
	#endregion

	#region Fields
	[SerializeField] private string m_id = string.Empty;
	[SerializeField] private string m_localization_key = string.Empty;
	#endregion

	#region Constructors
	public ClanType()
	{
	}

	public ClanType(string id, string localization_key = null)
	{
		m_id = id ?? string.Empty;
		m_localization_key = localization_key;
		localize_strings();
	}
	#endregion

	#region Properties
	public string DisplayName { get; private set; }

	public string ID
	{
		get { return m_id; }
	}

	private string LocalizationKey
	{
		get { return string.IsNullOrEmpty(m_localization_key) ? LOCALIZATION_KEY_PREFIX + m_id.ToUpperInvariant() : m_localization_key; }
	}
	#endregion

	#region Methods
	public void localize_strings()
	{
		DisplayName = Localization.Get(LocalizationKey);
	}
	#endregion
}
