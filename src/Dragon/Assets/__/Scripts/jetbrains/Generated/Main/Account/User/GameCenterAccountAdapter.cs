/// <summary>
/// Game Center sign-in, through the GC framework's Game Center manager.
/// </summary>
public class GameCenterAccountAdapter : AccountAdapterBase
{
	#region Constructors
	public GameCenterAccountAdapter() : base(AccountServiceType.GameCenter)
	{
	}
	#endregion

	#region Protected
	protected override string get_service_user_id()
	{
		return GCGameCenterManager.UserID;
	}
	#endregion
}
