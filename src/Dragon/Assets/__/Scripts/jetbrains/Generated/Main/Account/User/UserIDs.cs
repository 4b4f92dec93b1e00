using System;
using UnityEngine;

/// <summary>
/// The device user's GUID, kept in the saved data and made the first time it is asked for. It is the username of the
/// player's account on the accounts server (SFSInternal); the store's billing knows the player by its hash, so that
/// receipts do not carry the username. reset_user_guid replaces it (with a username the server suggested, or with a
/// new GUID when given none).
/// </summary>
public static class UserIDs
{
	#region Constants
	private const string SAVE_KEY_USER_GUID = "UserIDs::UserGUID";
	#endregion

	#region Public
	public static string get_user_id(UserIDType id_type)
	{
		string user_guid = get_user_guid();
		switch (id_type)
		{
			case UserIDType.GCBILLING:
				return CryptoUtilities.hash_sha256(user_guid);

			case UserIDType.GUID:
			case UserIDType.SFSInternal:
			default:
				return user_guid;
		}
	}

	/// <summary>Makes user_guid the device user's GUID; an empty one makes a new GUID.</summary>
	public static void reset_user_guid(string user_guid)
	{
		if (string.IsNullOrEmpty(user_guid))
		{
			user_guid = create_user_guid();
		}
		PlayerPrefs.SetString(SAVE_KEY_USER_GUID, user_guid);
		PlayerPrefs.Save();
	}
	#endregion

	#region Private
	private static string get_user_guid()
	{
		string user_guid = PlayerPrefs.GetString(SAVE_KEY_USER_GUID, string.Empty);
		if (string.IsNullOrEmpty(user_guid))
		{
			user_guid = create_user_guid();
			PlayerPrefs.SetString(SAVE_KEY_USER_GUID, user_guid);
			PlayerPrefs.Save();
		}
		return user_guid;
	}

	private static string create_user_guid()
	{
		return Guid.NewGuid().ToString("N");
	}
	#endregion
}
