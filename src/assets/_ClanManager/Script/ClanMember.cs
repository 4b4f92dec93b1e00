/*
 * Builds a clan member record from one server dictionary and provides single-step promotion and
 * demotion between roles. The constructor returns early, leaving every property at its default,
 * when the data is null or lacks any of six required keys. Otherwise it copies the strings,
 * converts the numbers and maps the role string through ROLE_TYPES. The promotion and demotion
 * helpers move one step along Member, Elder, CoLeader and Leader, and give Invalid past either
 * end. For sorting, the player tag is the name and the trophy count is the weight.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ClanMember : ISortable
{
	public string ClanTag { get; private set; }
	public string PlayerDisplayName { get; private set; }
	public string PlayerDisplayRole { get; private set; }
	public string PlayerEmblemID { get; set; }
	public string PlayerLevel { get; private set; }
	public ClanRoleType PlayerRole { get; private set; }
	public string PlayerTag { get; private set; }
	public int PlayerTrophyCount { get; private set; }
	public int WeeklyDonationCount { get; private set; }
	public bool Online { get; private set; }
	public DateTime DateCreated { get; private set; }

	/// <summary>
	/// Returns the tag, not PlayerDisplayName.
	/// </summary>
	public string DisplayName
	{
		get { return PlayerTag; }
	}
	public string ObjectName
	{
		get { return PlayerTag; }
	}
	public int SortWeight
	{
		get { return PlayerTrophyCount; }
	}

	public ClanMember(IDictionary data, string player_emblem_id)
	{
		if (data == null || !DictHelper.contains_all_keys(data, new string[] { KEY_CLAN_ROLE, KEY_CLAN_TAG, KEY_DISPLAY_NAME,
			KEY_PLAYER_TAG, KEY_TROPHIES, KEY_PLAYER_LEVEL }))
		{
			return;
		}

		PlayerEmblemID = player_emblem_id;

		// PlayerRole is set only when the lookup succeeds; otherwise it keeps the enum's default
		// value.
		ClanRoleType role = ClanRoleType.Invalid;

		ClanTag = data[KEY_CLAN_TAG] as string;
		PlayerDisplayName = data[KEY_DISPLAY_NAME] as string;
		if (DictHelper.try_get_enum<ClanRoleType>(data, KEY_CLAN_ROLE, ROLE_TYPES, out role))
		{
			PlayerRole = role;
		}
		// The lookup uses whatever value PlayerRole holds, including its default, so the
		// display-name table needs an entry for that value.
		PlayerDisplayRole = StringDefinitions.DISPLAY_NAMES_CLAN_ROLE[PlayerRole];
		// The level is kept as text, so a numeric 12 becomes "12".
		PlayerLevel = data[KEY_PLAYER_LEVEL].ToString();
		PlayerTag = data[KEY_PLAYER_TAG] as string;
		// Convert.ToInt32 accepts either a number or a numeric string, for example "1500" becomes
		// 1500.
		PlayerTrophyCount = Convert.ToInt32(data[KEY_TROPHIES]);
		WeeklyDonationCount = Convert.ToInt32(data[KEY_CARDS_GIFTED_THIS_WEEK]);
		// Online is true only when the value is the string "1"; a numeric 1 is not a string, so
		// the as-cast yields null and Online stays false.
		Online = (data[KEY_ONLINE] as string) == "1";

		DateTime datetime;
		// created is optional; DateCreated keeps its default when the key is absent or the lookup
		// fails.
		if (DictHelper.try_get_date_time(data, KEY_CREATED, out datetime))
		{
			DateCreated = datetime;
		}
	}

	private const string KEY_CARDS_GIFTED_THIS_WEEK = "cards_gifted_this_week";
	private const string KEY_CLAN_ROLE = "clan_role";
	private const string KEY_CLAN_TAG = "clan_tag";
	private const string KEY_CREATED = "created";
	private const string KEY_DISPLAY_NAME = "display_name";
	private const string KEY_ONLINE = "online";
	private const string KEY_PLAYER_LEVEL = "player_level";
	private const string KEY_PLAYER_TAG = "player_tag";
	private const string KEY_TROPHIES = "trophies";

	/// <summary>
	/// Maps server role strings, including the hyphenated "Co-leader", to role enum values.
	/// </summary>
	public static readonly Dictionary<string, ClanRoleType> ROLE_TYPES = new Dictionary<string, ClanRoleType>()
	{
		{ "Member", ClanRoleType.Member },
		{ "Elder", ClanRoleType.Elder },
		{ "Co-leader", ClanRoleType.CoLeader },
		{ "Leader", ClanRoleType.Leader },
	};

	/// <summary>
	/// Moves one step up, for example Elder becomes CoLeader; Leader and any other value give
	/// Invalid.
	/// </summary>
	public static ClanRoleType get_role_after_promotion(ClanRoleType role)
	{
		switch (role)
		{
		case ClanRoleType.Member: return ClanRoleType.Elder;
		case ClanRoleType.Elder: return ClanRoleType.CoLeader;
		case ClanRoleType.CoLeader: return ClanRoleType.Leader;
		}
		return ClanRoleType.Invalid;
	}

	/// <summary>
	/// Moves one step down, for example CoLeader becomes Elder; Member and any other value give
	/// Invalid.
	/// </summary>
	public static ClanRoleType get_role_after_demotion(ClanRoleType role)
	{
		switch (role)
		{
		case ClanRoleType.Leader: return ClanRoleType.CoLeader;
		case ClanRoleType.CoLeader: return ClanRoleType.Elder;
		case ClanRoleType.Elder: return ClanRoleType.Member;
		}
		return ClanRoleType.Invalid;
	}
}
