// Stand-in machinery (no game type): one request to the game's servers as a handler sees it: its fields, the time, and the account and player
// that its session names.
using System;
using System.Collections.Generic;

public sealed class ServerRequest
{
	public ServerRequest(GameServer server, ServerApi api, Dictionary<string, object> data, DateTime now)
	{
		Server = server;
		Api = api;
		Data = data;
		Now = now;
	}

	public GameServer Server { get; private set; }
	public ServerApi Api { get; private set; }
	/// <summary>The request's fields.</summary>
	public Dictionary<string, object> Data { get; private set; }
	/// <summary>The server's time of the request (UTC).</summary>
	public DateTime Now { get; private set; }
	/// <summary>The account that the request's session names (null for actions that need none).</summary>
	public AccountRecord Account { get; internal set; }
	/// <summary>The account's game data (null before account/init_game_data made it).</summary>
	public PlayerState Player { get; internal set; }

	/// <summary>The request's field, refused (MISSING_DATA) where it is missing or empty.</summary>
	public string require_string(string key)
	{
		string value = PlainData.get_string(Data, key);
		if (string.IsNullOrEmpty(value))
			throw missing(key);
		return value;
	}

	public string get_string(string key, string default_value = null)
	{
		return PlainData.get_string(Data, key, default_value);
	}

	public int require_int(string key)
	{
		if (!Data.TryGetValue(key, out object value) || !PlainData.try_get_int(value, out int result))
			throw missing(key);
		return result;
	}

	public int get_int(string key, int default_value = 0)
	{
		return PlainData.get_int(Data, key, default_value);
	}

	/// <summary>A field that holds a JSON object, as an object or as its JSON text (the client sends some as text).</summary>
	public Dictionary<string, object> get_object(string key)
	{
		return decode(key) as Dictionary<string, object>;
	}

	/// <summary>A field that holds a JSON array, as an array or as its JSON text.</summary>
	public List<object> get_list(string key)
	{
		return decode(key) as List<object>;
	}

	/// <summary>A refusal in the codes of the request's API.</summary>
	public ServerError error(int code, string message, Dictionary<string, object> data = null)
	{
		return new ServerError(code, message, data);
	}

	private object decode(string key)
	{
		if (!Data.TryGetValue(key, out object value))
			return null;
		if (value is string text)
		{
			try
			{
				return ServerJson.read(text);
			}
			catch (Newtonsoft.Json.JsonException)
			{
				return null;
			}
		}
		return value;
	}

	private ServerError missing(string key)
	{
		int code = Api == ServerApi.Accounts ? ErrorCodes.SF_INVALID_DATA : ErrorCodes.MISSING_DATA;
		return new ServerError(code, "Missing " + key);
	}
}
