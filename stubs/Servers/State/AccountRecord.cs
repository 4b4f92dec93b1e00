// Stand-in for the accounts server's record of one GC account: its credentials, its current session token and the sign-in services attached to it.
using System;
using System.Collections.Generic;

public class AccountRecord
{
	public string GCID;
	public string Username;
	public string PasswordHash;
	/// <summary>The one valid session token: each log-in makes a new one, so the account's other devices lose theirs.</summary>
	public string SessionToken;
	public DateTime SessionTokenExpires;
	/// <summary>The token that the account's last renewal replaced (null once a log-in replaced it): its device's calls sent before the new one came are expired, not logged in elsewhere.</summary>
	public string RenewedToken;
	/// <summary>The attached sign-in services: service name ("facebook", "game_center", "google_play") to the player's id there.</summary>
	public Dictionary<string, string> Services = new Dictionary<string, string>();
	public int Sessions;
	public DateTime Created;
	public DateTime LastLogin;
}
