/// <summary>
/// The REST server's response codes under their older name: the same codes as RESTfulServerCallBase.ErrorCode, which the
/// calls report, so the two compare directly.
/// </summary>
public static class RESTfulResponseCode
{
	#region Constants
	/// <summary>The call succeeded.</summary>
	public const RESTfulServerCallBase.ErrorCode OK = RESTfulServerCallBase.ErrorCode.None;
	#endregion
}
