// Stand-in machinery (no game type): the two HTTP APIs that the game's servers offer, each at its own URL.
public enum ServerApi
{
	/// <summary>The REST game server (EnvironmentManager.RESTfulURL): the actions of the route table in src/RESTfulServerCallBase.cs.</summary>
	Rest,
	/// <summary>The GC accounts API (EnvironmentManager.AccountsURL): accounts and sessions.</summary>
	Accounts
}
