// Stand-in machinery (no game type): a refused request, answered {"success": false, "code": code, "errorstr": message} (with "data" where it has some).
using System;
using System.Collections.Generic;

public sealed class ServerError : Exception
{
	public ServerError(int code, string message, Dictionary<string, object> data = null) : base(message)
	{
		Code = code;
		ReplyData = data;
	}

	public int Code { get; private set; }

	/// <summary>What the reply tells besides the error (a suggested username, ...), or null.</summary>
	public Dictionary<string, object> ReplyData { get; private set; }
}
