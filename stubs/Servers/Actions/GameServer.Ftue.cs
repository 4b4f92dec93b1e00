// Stand-in for the game server's tutorial (FTUE) actions: which tutorials the player completed, the battle tutorials' scripts and the reward
// for completing them (ftue/get_npgp), and the tutorials completed or skipped (ftue/npgp_completed, ftue/npgp_toggle: "items", the JSON
// text of the client's table of tutorial keys, is merged into the player's; the tutorials-complete award is paid as its key turns true).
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

	[ServerAction("ftue/npgp_completed")]
	private Dictionary<string, object> ftue_npgp_completed(ServerRequest request)
	{
		return merge_ftue(request);
	}

	[ServerAction("ftue/npgp_toggle")]
	private Dictionary<string, object> ftue_npgp_toggle(ServerRequest request)
	{
		return merge_ftue(request);
	}

	private Dictionary<string, object> merge_ftue(ServerRequest request)
	{
		if (!(ServerJson.read(request.require_string("items")) is Dictionary<string, object> items))
			throw request.error(ErrorCodes.INVALID_DATA, "items is not a JSON object");
		Dictionary<string, object> rewards = PlainData.get_dictionary(Data.Tutorials, "rewards");
		Dictionary<string, object> ftue = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> item in items)
		{
			bool value = item.Value is bool done && done;
			// A key of the rewards (the tutorials-complete award, gems as the client's TutorialReward counts them) pays once, as it first turns true.
			if (value && !request.Player.Ftue.GetValueOrDefault(item.Key) && rewards.ContainsKey(item.Key))
				request.Player.Currencies["gems"] = request.Player.Currencies.GetValueOrDefault("gems") + PlainData.get_int(rewards, item.Key);
			request.Player.Ftue[item.Key] = value;
		}
		foreach (KeyValuePair<string, bool> pair in request.Player.Ftue)
			ftue[pair.Key] = pair.Value;
		return new Dictionary<string, object> { { "ftue", ftue } };
	}
}
