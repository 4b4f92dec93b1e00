// Stand-in machinery (no game type): marks a GameServer method as the handler of one action of one of the servers' APIs.
using System;

/// <summary>
/// The handler of an action: a GameServer method Dictionary&lt;string, object&gt; name(ServerRequest request) that returns the reply's data
/// (or throws ServerError). REST actions need the player's session (gc_id and session_token) unless NeedsSession is false.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class ServerActionAttribute : Attribute
{
	public ServerActionAttribute(string action)
	{
		Action = action;
		Api = ServerApi.Rest;
		NeedsSession = true;
		NeedsPlayer = true;
	}

	/// <summary>The action string of the request ("cards/card_get_all_cards").</summary>
	public string Action { get; private set; }

	public ServerApi Api { get; set; }

	/// <summary>The request must carry a valid session of its account.</summary>
	public bool NeedsSession { get; set; }

	/// <summary>The account must have its game data (made by account/init_game_data).</summary>
	public bool NeedsPlayer { get; set; }
}
