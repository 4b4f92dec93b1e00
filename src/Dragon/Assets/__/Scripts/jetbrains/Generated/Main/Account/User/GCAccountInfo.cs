using System.Collections.Generic;

/// <summary>
/// A GC account that the player's signed-in social accounts are attached to, as the accounts server reports it: the
/// services attached to it, and what the game server tells about its player (ExtraData: JSON text with the display name,
/// level, trophies, player tag, clan and last activity time, or empty for an account that never played).
/// </summary>
public class GCAccountInfo
{
	#region Constructors
	public GCAccountInfo(List<AccountServiceType> accounts, string extra_data)
	{
		Accounts = accounts ?? new List<AccountServiceType>();
		ExtraData = extra_data ?? string.Empty;
	}
	#endregion

	#region Properties
	public List<AccountServiceType> Accounts { get; private set; }

	public string ExtraData { get; private set; }
	#endregion
}
