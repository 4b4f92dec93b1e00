// Stand-in for the game server's tutorial (FTUE) actions: which tutorials the player completed, the battle tutorials' scripts and the reward
// for completing them (ftue/get_npgp).
using System.Collections.Generic;

public partial class GameServer
{
	[ServerAction("ftue/get_npgp")]
	private Dictionary<string, object> ftue_get_npgp(ServerRequest request)
	{
		Dictionary<string, object> ftue = new Dictionary<string, object>();
		foreach (KeyValuePair<string, bool> pair in request.Player.Ftue)
			ftue[pair.Key] = pair.Value;
		return new Dictionary<string, object>
		{
			{ "ftue", ftue },
			{ "tutorial_scripts", ServerJson.copy(PlainData.get_list(Data.Tutorials, "tutorial_scripts")) },
			{ "rewards", ServerJson.copy(PlainData.get_dictionary(Data.Tutorials, "rewards")) }
		};
	}
}
