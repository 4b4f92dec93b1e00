/// <summary>
/// One sign-in service (Facebook, Game Center, Google Play Games) as the AccountsManager uses it: signing the player in
/// and out, and the player's id and name there. Each service's adapter reads the user from the service's SDK manager.
/// </summary>
public abstract class AccountAdapterBase
{
	#region Constructors
	protected AccountAdapterBase(AccountServiceType service_type)
	{
		ServiceType = service_type;
	}
	#endregion

	#region Properties
	public AccountServiceType ServiceType { get; private set; }

	public bool IsLoggedIn { get; private set; }

	/// <summary>The player's id at the service while signed in, else null.</summary>
	public string UserID
	{
		get { return IsLoggedIn ? get_service_user_id() : null; }
	}

	/// <summary>The player's username at the service while signed in: the service names its users by their id.</summary>
	public string Username
	{
		get { return UserID; }
	}

	/// <summary>The name to show for the player's account at the service.</summary>
	public string DisplayName
	{
		get { return Username; }
	}
	#endregion

	#region Public
	/// <summary>Signs the player in to the service; true when signed in.</summary>
	public bool login()
	{
		IsLoggedIn = !string.IsNullOrEmpty(get_service_user_id());
		return IsLoggedIn;
	}

	public void logout()
	{
		IsLoggedIn = false;
	}
	#endregion

	#region Protected
	/// <summary>The id of the user the service's SDK has signed in, or null where it has none.</summary>
	protected abstract string get_service_user_id();
	#endregion
}
