/// <summary>
/// Google Play Games sign-in, through the GC framework's Google Play Games manager.
/// </summary>
public class GooglePlayGamesAccountAdapter : AccountAdapterBase
{
	#region Constructors
	public GooglePlayGamesAccountAdapter() : base(AccountServiceType.GooglePlayGames)
	{
	}
	#endregion

	#region Protected
	protected override string get_service_user_id()
	{
		GCGooglePlayGamesManager manager = GCGooglePlayGamesManager.Instance;
		return manager.IsInitialized && manager.CurrentUser != null ? manager.CurrentUser.Id : null;
	}
	#endregion
}
