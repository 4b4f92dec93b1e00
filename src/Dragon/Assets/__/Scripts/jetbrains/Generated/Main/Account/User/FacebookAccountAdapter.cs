/// <summary>
/// Facebook sign-in, through the GC framework's Facebook manager.
/// </summary>
public class FacebookAccountAdapter : AccountAdapterBase
{
	#region Constructors
	public FacebookAccountAdapter() : base(AccountServiceType.Facebook)
	{
	}
	#endregion

	#region Protected
	protected override string get_service_user_id()
	{
		GCFacebookManager manager = GCFacebookManager.Instance;
		return manager.IsInitialized && manager.CurrentUser != null ? manager.CurrentUser.Id : null;
	}
	#endregion
}
