// Stand-in for the game server's player settings actions: the settings kept for the player (player_settings/retrieve_data, all of them or
// the keys asked for) and their changes (player_settings/set_data).
using System.Collections.Generic;

public partial class GameServer
{
	[ServerAction("player_settings/retrieve_data")]
	private Dictionary<string, object> player_settings_retrieve_data(ServerRequest request)
	{
		PlayerState player = request.Player;
		List<object> keys = request.get_list("keys");
		Dictionary<string, object> settings = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> pair in player.Settings)
		{
			if (keys == null || keys.Contains(pair.Key))
				settings[pair.Key] = ServerJson.copy(pair.Value);
		}
		return new Dictionary<string, object> { { "settings", settings } };
	}

	/// <summary>Keeps the settings sent (a null value removes its key); the reply holds the values kept for those keys.</summary>
	[ServerAction("player_settings/set_data")]
	private Dictionary<string, object> player_settings_set_data(ServerRequest request)
	{
		Dictionary<string, object> values = request.get_object("settings");
		if (values == null)
			throw request.error(ErrorCodes.MISSING_DATA, "Missing settings");

		PlayerState player = request.Player;
		Dictionary<string, object> settings = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> pair in values)
		{
			if (pair.Value == null)
			{
				player.Settings.Remove(pair.Key);
				continue;
			}
			player.Settings[pair.Key] = ServerJson.copy(pair.Value);
			settings[pair.Key] = ServerJson.copy(pair.Value);
		}
		return new Dictionary<string, object> { { "settings", settings } };
	}
}
