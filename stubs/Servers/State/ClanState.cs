// Stand-in for the game server's record of one clan: its settings, its members and roles, its chat, card requests and friendly battles
// (the clan actions fill them).
using System;
using System.Collections.Generic;

public class ClanState
{
	public int ClanID;
	public string Tag;
	public string Name;
	public string Description = string.Empty;
	public string Icon;
	/// <summary>"Open", "Invite" or "Closed".</summary>
	public string Type = "Open";
	public string Location = "INT";
	public int RequiredTrophies;
	public DateTime Created;
	/// <summary>When the leaders may send the members a message again.</summary>
	public DateTime MessageAvailable;
	/// <summary>Members' gc_id to their role ("Leader", "Co-leader", "Elder", "Member").</summary>
	public Dictionary<string, string> Members = new Dictionary<string, string>();
	/// <summary>The chat's messages, oldest first, each as the chat replies carry it (with its "id").</summary>
	public List<Dictionary<string, object>> Messages = new List<Dictionary<string, object>>();
	/// <summary>The members' open card requests, each as the donation replies carry it.</summary>
	public List<Dictionary<string, object>> CardRequests = new List<Dictionary<string, object>>();
	/// <summary>The friendly battles waiting or played, by battle token, each as the battle list carries it.</summary>
	public Dictionary<string, Dictionary<string, object>> FriendlyBattles = new Dictionary<string, Dictionary<string, object>>();
}
