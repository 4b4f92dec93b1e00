/// <summary>
/// The outcome of an account call (create, log in, attach) as the AccountsManager reports it to its listeners.
/// </summary>
public class AccountResponseInfo
{
	#region Constructors
	public AccountResponseInfo(AccountsApiRelay.ErrorCode error_code, string suggested_username = null)
	{
		ErrorCode = error_code;
		SuggestedUsername = suggested_username;
	}
	#endregion

	#region Properties
	public AccountsApiRelay.ErrorCode ErrorCode { get; private set; }

	/// <summary>A free username that the server suggests where the one asked for is taken (SFErrorUserAlreadyRegistered).</summary>
	public string SuggestedUsername { get; private set; }
	#endregion
}
