/*
 * Turns server chat records, given as dictionaries, into typed chat message objects. `create`
 * joins the record's main_type and sub_type into one key and looks up a `ChatMessageType`. For
 * plain messages and emotes sent by the local player, it switches to the matching self variant. It
 * then builds the subclass from a factory table and calls `populate`, which copies the record's
 * fields and ends with `localize_strings`. `localize_strings` fills `P1DisplayNameOrYou` and sets
 * `Message` through the virtual `localize_message`, which subclasses override to format their own
 * text. One static `StringBuilder` is shared by every instance for `parse_display_role`.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public abstract class ChatMessageBase : ISortable
{
	public string DisplayName {get; private set;}
	public string ObjectName {get; private set;}
	public int SortWeight {get; private set;}

	/// <summary>
	/// Assigned by `create` only after `populate` has run, so it holds the self variant when one
	/// was chosen; `localize_message` overrides still see the default value while `populate` runs.
	/// </summary>
	public ChatMessageType MessageType {get; private set;}

	/// <summary>
	/// These are values of the record's main_type and sub_type; `create` joins them with no
	/// separator, e.g. "player activity" + "joined" gives the lookup key "player activityjoined".
	/// </summary>
	public const string KEY_ACCEPTED = "accepted";
	public const string KEY_ACTIVITY_LOG = "activity log";
	public const string KEY_BATTLE_REPLAY = "battle replay";
	public const string KEY_BOOST = "boost";
	public const string KEY_CLAN_ACTIVITY = "clan activity";
	public const string KEY_CLAN_FRIENDLY = "clan friendly";
	public const string KEY_DEMOTED = "demoted";
	public const string KEY_EMOTE = "emote";
	public const string KEY_JOIN_REQUEST = "join request";
	public const string KEY_JOINED = "joined";
	public const string KEY_KICKED_OUT = "kicked out";
	public const string KEY_LEFT_CLAN = "left clan";
	public const string KEY_LEGENDARY_CARD = "legendary card";
	public const string KEY_LEGENDARY_CHEST = "legendary chest";
	public const string KEY_LOOT_DROP = "loot drop";
	public const string KEY_PENDING = "pending";
	public const string KEY_PLAYER_ACTIVITY = "player activity";
	public const string KEY_PLAYER_MESSAGE = "player message";
	public const string KEY_PROMOTED = "promoted";
	public const string KEY_REJECTED = "rejected";
	public const string KEY_REWARD = "reward";
	public const string KEY_TACTICZ_TV = "tacticz tv";
	/// <summary>
	/// Field names of a server chat record; `populate` needs every one of these keys present before
	/// it fills any property.
	/// </summary>
	protected const string KEY_ID = "id";
	protected const string KEY_P1_DISPLAY_NAME = "p1_display_name";
	protected const string KEY_P1_CLAN_ROLE = "p1_clan_role";
	protected const string KEY_P1_PLAYER_TAG = "p1_player_tag";
	protected const string KEY_P1_NAME = "p1_name";
	protected const string KEY_P1_CLAN_ICON = "p1_clan_icon";
	protected const string KEY_P2_DISPLAY_NAME = "p2_display_name";
	protected const string KEY_P2_NAME = "p2_name";
	protected const string KEY_P2_CLAN_ICON = "p2_clan_icon";
	protected const string KEY_P2_PLAYER_TAG = "p2_player_tag";
	protected const string KEY_MAIN_TYPE = "main_type";
	protected const string KEY_SUB_TYPE = "sub_type";
	protected const string KEY_MESSAGE = "message";
	protected const string KEY_TIME_STAMP = "time_stamp";
	protected const string KEY_TOKEN = "token";
	protected const string KEY_STATUS = "status";

	/// <summary>
	/// The full set of record keys that `populate` checks for at once; a record missing any one of
	/// them is left unpopulated.
	/// </summary>
	private static readonly string[] MESSAGE_KEYS;
	/// <summary>
	/// Scratch buffer shared by all instances; `parse_display_role` clears it before each use, so
	/// its contents only last until the next call.
	/// </summary>
	protected static readonly StringBuilder s_string_builder;
	/// <summary>
	/// Maps the concatenated main_type + sub_type string to a message type; single-part entries
	/// such as `KEY_EMOTE` only match when sub_type is empty or null, since concatenating null adds
	/// nothing.
	/// </summary>
	private static readonly Dictionary<string, ChatMessageType> CHAT_MESSAGE_TYPES;
	/// <summary>
	/// Maps each message type to a constructor; it also holds the self variants, which
	/// `CHAT_MESSAGE_TYPES` never yields directly and which only `create`'s player-tag check
	/// produces.
	/// </summary>
	private static readonly Dictionary<ChatMessageType, Func<ChatMessageBase>> CHAT_MESSAGES;

	public int ID {get; private set;}
	public string P1DisplayName {get; private set;}
	/// <summary>
	/// Set by `localize_strings`: the localized "LABEL_YOU" text when P1's tag equals the local
	/// player's tag, otherwise a copy of `P1DisplayName`.
	/// </summary>
	public string P1DisplayNameOrYou {get; private set;}
	public ClanRoleType P1ClanRole {get; private set;}
	public string P1PlayerTag {get; private set;}
	public string P1Name {get; private set;}
	public string P1ClanIcon {get; private set;}
	public string P2DisplayName {get; private set;}
	public string P2Name {get; private set;}
	public string P2ClanIcon {get; private set;}
	public string P2PlayerTag {get; private set;}
	/// <summary>
	/// Display text produced by `localize_message`; `MessageKey` keeps the raw server value it was
	/// built from.
	/// </summary>
	public string Message {get; private set;}
	public string MessageKey {get; private set;}
	public DateTime TimeStamp {get; private set;}
	public string Token {get; private set;}
	public string Status {get; private set;}

	/// <summary>
	/// Seconds from `TimeStamp` to `Main.Date`; if no time stamp was parsed, `TimeStamp` stays at
	/// `default(DateTime)` and the result is very large.
	/// </summary>
	public double Elapsed
	{
		get
		{
			return (Main.Date - TimeStamp).TotalSeconds;
		}
	}

	///////////////////////////////////////////////////////////////////////////
	#region Constructors
	///////////////////////////////////////////////////////////////////////////

	static ChatMessageBase()
	{
		MESSAGE_KEYS = new string[]
		{
			KEY_ID,
			KEY_P1_DISPLAY_NAME,
			KEY_P1_CLAN_ROLE,
			KEY_P1_PLAYER_TAG,
			KEY_P1_NAME,
			KEY_P1_CLAN_ICON,
			KEY_P2_DISPLAY_NAME,
			KEY_P2_NAME,
			KEY_P2_CLAN_ICON,
			KEY_P2_PLAYER_TAG,
			KEY_MAIN_TYPE,
			KEY_SUB_TYPE,
			KEY_MESSAGE,
			KEY_TIME_STAMP,
			KEY_TOKEN,
			KEY_STATUS,
		};

		s_string_builder = new StringBuilder();

		// Built with `Add`, so a duplicate key would throw inside the static constructor and make
		// the whole class unusable.
		var types = new Dictionary<string, ChatMessageType>();
		types.Add(KEY_PLAYER_MESSAGE, ChatMessageType.MessageNormal);
		types.Add(KEY_PLAYER_ACTIVITY + KEY_JOINED, ChatMessageType.MemberJoined);
		types.Add(KEY_PLAYER_ACTIVITY + KEY_LEFT_CLAN, ChatMessageType.MemberLeft);
		types.Add(KEY_PLAYER_ACTIVITY + KEY_KICKED_OUT, ChatMessageType.MemberKicked);
		types.Add(KEY_PLAYER_ACTIVITY + KEY_PROMOTED, ChatMessageType.MemberPromoted);
		types.Add(KEY_PLAYER_ACTIVITY + KEY_DEMOTED, ChatMessageType.MemberDemoted);
		types.Add(KEY_EMOTE, ChatMessageType.Emote);
		types.Add(KEY_JOIN_REQUEST + KEY_PENDING, ChatMessageType.JoinRequestPending);
		types.Add(KEY_JOIN_REQUEST + KEY_ACCEPTED, ChatMessageType.JoinRequestAccepted);
		types.Add(KEY_JOIN_REQUEST + KEY_REJECTED, ChatMessageType.JoinRequestRejected);
		types.Add(KEY_LOOT_DROP + KEY_LEGENDARY_CHEST, ChatMessageType.ChestEarned);
		types.Add(KEY_LOOT_DROP + KEY_LEGENDARY_CARD, ChatMessageType.CardEarned);
		types.Add(KEY_BATTLE_REPLAY + KEY_CLAN_FRIENDLY, ChatMessageType.BattleFriendly);
		CHAT_MESSAGE_TYPES = types;

		var messages = new Dictionary<ChatMessageType, Func<ChatMessageBase>>(
			default(EnumEqualityComparer<ChatMessageType>));
		messages.Add(ChatMessageType.MessageNormal, () => new ChatMessageNormal());
		messages.Add(ChatMessageType.MessageNormalSelf, () => new ChatMessageNormal());
		messages.Add(ChatMessageType.MemberJoined, () => new ChatMessagePlayerJoined());
		messages.Add(ChatMessageType.MemberLeft, () => new ChatMessagePlayerLeft());
		messages.Add(ChatMessageType.MemberKicked, () => new ChatMessagePlayerKicked());
		messages.Add(ChatMessageType.MemberPromoted, () => new ChatMessagePlayerPromoted());
		messages.Add(ChatMessageType.MemberDemoted, () => new ChatMessagePlayerDemoted());
		messages.Add(ChatMessageType.Emote, () => new ChatMessageEmote());
		messages.Add(ChatMessageType.EmoteSelf, () => new ChatMessageEmoteSelf());
		messages.Add(ChatMessageType.JoinRequestPending, () => new ChatMessageJoinRequestPending());
		messages.Add(ChatMessageType.JoinRequestAccepted, () => new ChatMessageJoinRequestAccepted());
		messages.Add(ChatMessageType.JoinRequestRejected, () => new ChatMessageJoinRequestRejected());
		messages.Add(ChatMessageType.ChestEarned, () => new ChatMessagePlayerFoundChest());
		messages.Add(ChatMessageType.CardEarned, () => new ChatMessagePlayerFoundCard());
		messages.Add(ChatMessageType.BattleFriendly, () => new ChatMessageBattleFriendly());
		CHAT_MESSAGES = messages;
	}

	protected ChatMessageBase()
	{
	}

	///////////////////////////////////////////////////////////////////////////
	#endregion
	///////////////////////////////////////////////////////////////////////////

	/// Factory method creating the matching message type from server data.
	public static ChatMessageBase create(IDictionary data)
	{
		if (!DictHelper.contains_all_keys(data, KEY_MAIN_TYPE, KEY_SUB_TYPE))
		{
			return null;
		}

		string main_type = data[KEY_MAIN_TYPE] as string;
		string sub_type = data[KEY_SUB_TYPE] as string;

		ChatMessageType message_type;
		if (!CHAT_MESSAGE_TYPES.TryGetValue(main_type + sub_type, out message_type))
		{
			return null;
		}

		// Check for self message type.
		if (message_type == ChatMessageType.MessageNormal ||
			message_type == ChatMessageType.Emote ||
			message_type == ChatMessageType.BattleFriendly)
		{
			// The self variant is chosen only when the record carries P1's tag and it equals the
			// local player's tag, e.g. an "emote" record from the local player becomes
			// `EmoteSelf`.
			if (data.Contains(KEY_P1_PLAYER_TAG))
			{
				string player_tag = data[KEY_P1_PLAYER_TAG] as string;
				if (player_tag == Main.PlayerProfileManager.PlayerTag)
				{
					if (message_type == ChatMessageType.MessageNormal)
					{
						message_type = ChatMessageType.MessageNormalSelf;
					}
					else if (message_type == ChatMessageType.Emote)
					{
						message_type = ChatMessageType.EmoteSelf;
					}
				}
			}
		}

		Func<ChatMessageBase> instance_creator;
		if (!CHAT_MESSAGES.TryGetValue(message_type, out instance_creator))
		{
			return null;
		}

		// `populate` runs before `MessageType` is assigned, so subclass population and
		// localization cannot depend on `MessageType`.
		ChatMessageBase instance = instance_creator();
		instance.populate(data);
		instance.MessageType = message_type;

		return instance;
	}

	/// <summary>
	/// Fills nothing and skips localization unless every key in `MESSAGE_KEYS` is present, leaving
	/// every property at its previous value.
	/// </summary>
	public virtual void populate(IDictionary data)
	{
		if (!DictHelper.contains_all_keys(data, MESSAGE_KEYS))
		{
			return;
		}

		// `Convert.ToInt32` accepts boxed numbers or numeric strings and throws on anything else,
		// so a malformed id aborts population here.
		ID = Convert.ToInt32(data[KEY_ID]);
		MessageKey = data[KEY_MESSAGE] as string;
		Token = data[KEY_TOKEN] as string;
		Status = data[KEY_STATUS] as string;

		DateTime time_stamp;
		// `TimeStamp` keeps its previous value when the time stamp cannot be parsed.
		if (DictHelper.try_get_date_time(data, KEY_TIME_STAMP, out time_stamp, true))
		{
			TimeStamp = time_stamp;
		}

		ClanRoleType clan_role;
		// The success result is ignored, so `P1ClanRole` takes whatever the call writes to
		// `clan_role`, even when the role string is not recognised.
		DictHelper.try_get_enum(data, KEY_P1_CLAN_ROLE, ClanMember.ROLE_TYPES, out clan_role, false);

		P1DisplayName = data[KEY_P1_DISPLAY_NAME] as string;
		P1ClanRole = clan_role;
		P1PlayerTag = data[KEY_P1_PLAYER_TAG] as string;
		P1Name = data[KEY_P1_NAME] as string;
		P1ClanIcon = data[KEY_P1_CLAN_ICON] as string;

		P2DisplayName = data[KEY_P2_DISPLAY_NAME] as string;
		P2PlayerTag = data[KEY_P2_PLAYER_TAG] as string;
		P2Name = data[KEY_P2_NAME] as string;
		P2ClanIcon = data[KEY_P2_CLAN_ICON] as string;

		// Runs last because the `localize_message` overrides read `MessageKey` and the P1/P2 names
		// set above.
		localize_strings();
	}

	/// To be overriden.
	protected virtual string localize_message()
	{
		return MessageKey;
	}

	/// <summary>
	/// Returns the localized text for the part of `text` after its last '|', e.g. "a|ROLE_X" looks
	/// up "ROLE_X"; text with no '|' is looked up whole, and an empty text gives an empty key.
	/// </summary>
	protected static string parse_display_role(string text)
	{
		s_string_builder.Length = 0;

		// Parse until the separator is found.
		const char separator = '|';
		// Scans from the end and inserts each character at the front, so the collected suffix
		// keeps its original order.
		for (int i = text.Length - 1; 0 <= i; --i)
		{
			char ch = text[i];
			if (ch == separator)
			{
				break;
			}
			else
			{
				s_string_builder.Insert(0, ch);
			}
		}

		// Retrieve the localized text.
		string role_local_key = s_string_builder.ToString();
		string role = Localization.Get(role_local_key);
		return role;
	}

	/// <summary>
	/// Public, so display strings can be rebuilt later from the stored fields without repopulating
	/// from the server record.
	/// </summary>
	public void localize_strings()
	{
		if (P1PlayerTag == Main.PlayerProfileManager.PlayerTag)
		{
			P1DisplayNameOrYou = Localization.Get("LABEL_YOU");
		}
		else
		{
			P1DisplayNameOrYou = P1DisplayName;
		}

		Message = localize_message();
	}
}
