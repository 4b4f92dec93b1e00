/*
 * Holds a social account's profile, built from an optional dictionary. No dictionary means a new
 * account at level 1. A dictionary marks an existing account and fills fields in a fixed order.
 * Filling stops at the first required field that is missing or unreadable, so later fields keep
 * their defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialAccountInfo
{
	private const string KEY_CLAN_ICON = "clan_icon";
	private const string KEY_CLAN_NAME = "clan_name";
	private const string KEY_DISPLAY_NAME = "display_name";
	private const string KEY_LAST_ACTIVITY_TIME = "last_activity_time";
	private const string KEY_LEVEL = "level";
	private const string KEY_PLAYER_TAG = "player_tag";
	private const string KEY_TROPHIES = "trophies";
	private const string KEY_UNINITIALIZED = "uninitialized";

	public SocialAccountInfo (AccountServiceType service_type, Dictionary<string, object> data = null)
	{
		ServiceType = service_type;

		if (data == null)
		{
			Level = 1;
			IsNewAccount = true;
			return;
		}

		IsNewAccount = false;

		// An uninitialized marker leaves the account marked as existing, but every profile field
		// stays at its default, including Level, which stays 0 rather than 1.
		if (data.ContainsKey(KEY_UNINITIALIZED)) { return; }

		string display_name;
		if (!DictHelper.try_get_object(data, KEY_DISPLAY_NAME, out display_name, true)) { return; }
		DisplayName = display_name;

		DateTime last_activity_time;
		if (!DictHelper.try_get_date_time(data, KEY_LAST_ACTIVITY_TIME, out last_activity_time, true)) { return; }
		LastActivityTime = last_activity_time;

		string player_tag;
		if (!DictHelper.try_get_object(data, KEY_PLAYER_TAG, out player_tag, true)) { return; }
		PlayerTag = player_tag;

		int level;
		if (!DictHelper.try_get_int(data, KEY_LEVEL, out level, true)) { return; }
		Level = level;

		int trophies;
		if (!DictHelper.try_get_int(data, KEY_TROPHIES, out trophies, true)) { return; }
		Trophies = trophies;

		// Clan icon and name are optional and are read last, so they are set only if all the
		// required fields above succeeded.
		string clan_icon;
		if (DictHelper.try_get_object(data, KEY_CLAN_ICON, out clan_icon, false)) { ClanIcon = clan_icon; }

		string clan_name;
		if (DictHelper.try_get_object(data, KEY_CLAN_NAME, out clan_name, false)) { ClanName = clan_name; }
	}

	public string ClanIcon { get; private set; }

	public string ClanName { get; private set; }

	public string DisplayName { get; private set; }

	public bool IsNewAccount { get; private set; }

	public DateTime LastActivityTime { get; private set; }

	public int Level { get; private set; }

	public string PlayerTag { get; private set; }

	public AccountServiceType ServiceType { get; private set; }

	public int Trophies { get; private set; }
}
