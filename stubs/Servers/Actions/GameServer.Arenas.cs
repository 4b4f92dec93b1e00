// Stand-in for the game server's arena actions: the arenas, their cards and loot, locked above the highest one the player reached
// (arenas/get_arenas_info).
using System.Collections.Generic;

public partial class GameServer
{
	[ServerAction("arenas/get_arenas_info")]
	private Dictionary<string, object> arenas_get_arenas_info(ServerRequest request)
	{
		List<object> arenas = new List<object>();
		foreach (Dictionary<string, object> arena in Data.get_arenas())
		{
			Dictionary<string, object> entry = (Dictionary<string, object>)ServerJson.copy(arena);
			entry["locked"] = PlainData.get_int(PlainData.get_dictionary(arena, "info"), "arena_id") > request.Player.MaxArenaID;
			arenas.Add(entry);
		}
		return new Dictionary<string, object>
		{
			{ "max_time_per_request", PlainData.get_int(Data.Arenas, "max_time_per_request") },
			{ "arenas", arenas }
		};
	}
}
