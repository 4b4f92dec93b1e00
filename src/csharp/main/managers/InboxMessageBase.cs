/*
 * Turns server inbox entries into typed message objects. create looks up the entry's main and sub
 * type, picks a factory for that message type, stamps the list key and type, and then calls
 * populate. populate reads the remaining fields and finishes with localize_strings. Display text
 * is built either from the stored remote subject and body or from localized templates, so
 * localize_strings can be rerun later without the raw data. SortWeight exposes the server ID for
 * ordering, and Elapsed measures age against Main.Date.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class InboxMessageBase : ISortable
{
	public const string MAIN_TYPE_CLAN = "clan";
	public const string MAIN_TYPE_DEVELOPER = "developer";

	public const string SUB_TYPE_INVITE = "invite";
	public const string SUB_TYPE_MESSAGE = "message";
	public const string SUB_TYPE_REJECTED = "rejected";
	public const string SUB_TYPE_REMOVAL = "removal";

	protected const string KEY_CLAN_ICON = "clan_icon";
	protected const string KEY_CLAN_NAME = "clan_name";
	protected const string KEY_CLAN_TAG = "clan_tag";
	protected const string KEY_DISPLAY_NAME = "display_name";
	protected const string KEY_ID = "id";
	protected const string KEY_MAIN_TYPE = "main_type";
	protected const string KEY_SUB_TYPE = "sub_type";
	protected const string KEY_MESSAGE = "message";
	protected const string KEY_PLAYER_TAG = "player_tag";
	protected const string KEY_SUBJECT = "subject";
	protected const string KEY_TIME_STAMP = "time_stamp";

	/// <summary>
	/// Every key that populate needs; if any one of them is absent, populate sets nothing at all.
	/// </summary>
	private static readonly string[] MESSAGE_KEYS = new string[]
	{ 
		InboxMessageBase.KEY_ID, 
		InboxMessageBase.KEY_CLAN_NAME, 
		InboxMessageBase.KEY_CLAN_ICON, 
		InboxMessageBase.KEY_CLAN_TAG, 
		InboxMessageBase.KEY_DISPLAY_NAME, 
		InboxMessageBase.KEY_MAIN_TYPE, 
		InboxMessageBase.KEY_SUB_TYPE,
		InboxMessageBase.KEY_MESSAGE,
		InboxMessageBase.KEY_PLAYER_TAG,
		InboxMessageBase.KEY_SUBJECT, 
		InboxMessageBase.KEY_TIME_STAMP
	};

	/// <summary>
	/// Keyed by the main type followed directly by the sub type, so "clan" plus "invite" gives
	/// "claninvite". Any pair not listed here makes create return null.
	/// </summary>
	private static readonly Dictionary<string, InboxMessageType> INBOX_MESSAGE_TYPES = new Dictionary<string, InboxMessageType>()
	{
		{ InboxMessageBase.MAIN_TYPE_CLAN + InboxMessageBase.SUB_TYPE_INVITE, InboxMessageType.ClanInvite },
		{ InboxMessageBase.MAIN_TYPE_CLAN + InboxMessageBase.SUB_TYPE_REJECTED, InboxMessageType.ClanJoinRequestRejected },
		{ InboxMessageBase.MAIN_TYPE_CLAN + InboxMessageBase.SUB_TYPE_REMOVAL, InboxMessageType.ClanMemberKicked },
		{ InboxMessageBase.MAIN_TYPE_CLAN + InboxMessageBase.SUB_TYPE_MESSAGE, InboxMessageType.ClanMessage },
		{ InboxMessageBase.MAIN_TYPE_DEVELOPER + InboxMessageBase.SUB_TYPE_MESSAGE, InboxMessageType.DeveloperMessage }
	};

	/// <summary>
	/// One factory per message type; only clan invites get the InboxMessageInvite subclass, and
	/// every other listed type uses the base class.
	/// </summary>
	private static readonly Dictionary<InboxMessageType, Func<InboxMessageBase>> INBOX_MESSAGES = new Dictionary<InboxMessageType, Func<InboxMessageBase>>(default(EnumEqualityComparer<InboxMessageType>))
	{
		{ InboxMessageType.ClanInvite, () => new InboxMessageInvite() },
		{ InboxMessageType.ClanJoinRequestRejected, () => new InboxMessageBase() },
		{ InboxMessageType.ClanMemberKicked, () => new InboxMessageBase() },
		{ InboxMessageType.ClanMessage, () => new InboxMessageBase() },
		{ InboxMessageType.DeveloperMessage, () => new InboxMessageBase() }
	};

	public string ClanIcon { get; private set; }
	public string ClanName { get; private set; }
	public string ClanTag { get; private set; }
	public string DisplayName { get; private set; }
	public int ID { get; private set; }
	public string Index { get; private set; }
	public bool IsNew { get; set; }
	public string Message { get; private set; }
	public InboxMessageType MessageType { get; private set; }
	public string ObjectName { get; private set; }
	public string PlayerName { get; private set; }
	public string PlayerTag { get; private set; }
	public DateTime TimeStamp { get; private set; }
	public virtual bool ShowInInbox { get { return true; } }

	/// <summary>
	/// Seconds from TimeStamp to Main.Date; if no time stamp was parsed, this is measured from
	/// DateTime's default value.
	/// </summary>
	public double Elapsed { get { return (Main.Date - this.TimeStamp).TotalSeconds; } }
	public int SortWeight { get { return this.ID; } }

	/// <summary>
	/// Raw subject and body from the server, kept so localize_strings can rebuild DisplayName and
	/// Message for the types that show server text.
	/// </summary>
	private string m_subject_remote = string.Empty;
	private string m_message_remote = string.Empty;

	public static InboxMessageBase create(string index, IDictionary data)
	{
		if(data.contains_all_keys(new string[]{ InboxMessageBase.KEY_MAIN_TYPE, InboxMessageBase.KEY_SUB_TYPE }) == false) return null;

		string main_type = data[InboxMessageBase.KEY_MAIN_TYPE] as string;
		string sub_type = data[InboxMessageBase.KEY_SUB_TYPE] as string;

		InboxMessageType message_type;
		// Both values are concatenated as read; a value that is not a string becomes null and
		// concatenates as empty, so only listed pairs resolve.
		if(InboxMessageBase.INBOX_MESSAGE_TYPES.TryGetValue(main_type + sub_type, out message_type) == false) return null;

		Func<InboxMessageBase> creator;
		if(InboxMessageBase.INBOX_MESSAGES.TryGetValue(message_type, out creator) == false) return null;

		// Index and MessageType are set even when populate later returns early for missing keys,
		// so a message can come back with only those two filled.
		InboxMessageBase message = creator();
		message.Index = index;
		message.MessageType = message_type;
		message.populate(data);

		return message;
	}

	/// <summary>
	/// The template types fill in clan or player names that populate reads, so this must run after
	/// populate. Clan messages, developer messages and any other type show the server's subject and
	/// body unchanged.
	/// </summary>
	public void localize_strings()
	{
		switch(this.MessageType)
		{
			case InboxMessageType.ClanInvite:
			this.DisplayName = Localization.Get("LABEL_CLAN_INVITE");
			this.Message = Localization.Get("LABEL_CLAN_YOU_HAVE_BEEN_INVITED");
			break;

			case InboxMessageType.ClanMemberKicked:
			this.DisplayName = Localization.Format("LABEL_CLAN_CHAT_PLAYER_WAS_REMOVED", this.ClanName);
			this.Message = Localization.Format("LABEL_CLAN_NO_LONGER_MEMBER", this.ClanName);
			break;

			case InboxMessageType.ClanJoinRequestRejected:
			this.DisplayName = Localization.Get("LABEL_JOIN_REQUEST_REJECTED");
			this.Message = Localization.Format("LABEL_CLAN_CHAT_REJECTED_YOUR_REQUEST", this.PlayerName);
			break;

			case InboxMessageType.ClanMessage:
			this.DisplayName = this.m_subject_remote;
			this.Message = this.m_message_remote;
			break;

			default:
			this.DisplayName = this.m_subject_remote;
			this.Message = this.m_message_remote;
			break;
		}
	}

	public virtual void populate(IDictionary data)
	{
		if(data.contains_all_keys(InboxMessageBase.MESSAGE_KEYS) == false) return;

		this.ID = Convert.ToInt32(data[InboxMessageBase.KEY_ID]);
		this.ClanIcon = data[InboxMessageBase.KEY_CLAN_ICON] as string;
		this.ClanName = data[InboxMessageBase.KEY_CLAN_NAME] as string;
		this.ClanTag = data[InboxMessageBase.KEY_CLAN_TAG] as string;
		// The server's display_name field becomes PlayerName; the DisplayName property is instead
		// set to the title by localize_strings.
		this.PlayerName = data[InboxMessageBase.KEY_DISPLAY_NAME] as string;
		this.PlayerTag = data[InboxMessageBase.KEY_PLAYER_TAG] as string;
		this.m_subject_remote = data[InboxMessageBase.KEY_SUBJECT] as string;
		this.m_message_remote = data[InboxMessageBase.KEY_MESSAGE] as string;

		this.localize_strings();

		DateTime date_time;
		// A time stamp that cannot be read leaves TimeStamp unchanged rather than rejecting the
		// message.
		if(data.try_get_date_time(KEY_TIME_STAMP, out date_time) == true) this.TimeStamp = date_time;
	}
}
