/// <summary>
/// The kinds of id under which the player's device user is known: the user GUID itself, the username that the accounts
/// server (SmartFox's internal user) knows, and the id that goes with the store's billing.
/// </summary>
public enum UserIDType
{
	GUID = 0,
	SFSInternal = 1,
	GCBILLING = 2
}
