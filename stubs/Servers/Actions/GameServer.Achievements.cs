// Stand-in for the game server's achievement actions: the achievement groups (achievements/get_achievements_grouped), claiming a completed
// achievement's reward (achievements/claim_achievement) and, as the GC achievements service, the player's progress on each achievement
// (achievements/get_progress, which stubs/Plugins' AchievementsManager sends).
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Actions
	[ServerAction("achievements/get_achievements_grouped")]
	private Dictionary<string, object> achievements_get_achievements_grouped(ServerRequest request)
	{
		return new Dictionary<string, object> { { "achievements", ServerJson.copy(PlainData.get_list(Data.Achievements, "groups")) } };
	}

	/// <summary>The reward of a completed achievement not yet claimed: currencies, or XP towards the next level; the reply holds the player's currencies and level.</summary>
	[ServerAction("achievements/claim_achievement")]
	private Dictionary<string, object> achievements_claim_achievement(ServerRequest request)
	{
		PlayerState player = request.Player;
		string identifier = request.require_string("identifier");
		Dictionary<string, object> achievement = (PlainData.get_list(Data.Achievements, "achievements") ?? new List<object>())
			.Cast<Dictionary<string, object>>().FirstOrDefault(x => PlainData.get_string(x, "identifier") == identifier);
		if (achievement == null)
			throw request.error(ErrorCodes.INVALID_DATA, "No achievement " + identifier);
		if (player.AchievementsClaimed.Contains(identifier) || achievement_stat(player, PlainData.get_string(achievement, "stat")) < PlainData.get_int(achievement, "target"))
			throw request.error(ErrorCodes.NOT_ALLOWED, "The achievement " + identifier + " is not complete or already claimed");

		player.AchievementsClaimed.Add(identifier);
		foreach (KeyValuePair<string, object> reward in PlainData.get_dictionary(achievement, "reward") ?? new Dictionary<string, object>())
		{
			PlainData.try_get_int(reward.Value, out int amount);
			if (reward.Key == "xp")
				add_battle_xp(player, amount);
			else
				player.Currencies[reward.Key] = (player.Currencies.TryGetValue(reward.Key, out int owned) ? owned : 0) + amount;
		}
		return new Dictionary<string, object> { { "currencies", currencies(player) }, { "leveling", leveling(player) } };
	}

	/// <summary>Each achievement's progress from the player's record, whether it is done and whether its reward was claimed; its reward goes with it.</summary>
	[ServerAction("achievements/get_progress")]
	private Dictionary<string, object> achievements_get_progress(ServerRequest request)
	{
		PlayerState player = request.Player;
		List<object> achievements = new List<object>();
		foreach (object entry in PlainData.get_list(Data.Achievements, "achievements") ?? new List<object>())
		{
			Dictionary<string, object> achievement = entry as Dictionary<string, object>;
			string identifier = PlainData.get_string(achievement, "identifier");
			int target = PlainData.get_int(achievement, "target");
			int current = achievement_stat(player, PlainData.get_string(achievement, "stat"));

			// The client reads the reward amounts as floating-point numbers.
			Dictionary<string, object> reward_data = PlainData.get_dictionary(achievement, "reward") ?? new Dictionary<string, object>();
			Dictionary<string, object> reward = new Dictionary<string, object>();
			foreach (string resource in reward_data.Keys)
				reward[resource] = PlainData.get_double(reward_data, resource);

			achievements.Add(new Dictionary<string, object>
			{
				{ "identifier", identifier },
				{ "current_amount", Math.Min(current, target) },
				{ "target_amount", target },
				{ "has_completed", current >= target },
				{ "has_claimed", player.AchievementsClaimed.Contains(identifier) },
				{ "additional_data", new Dictionary<string, object> { { "reward", reward } } }
			});
		}
		return new Dictionary<string, object> { { "achievements", achievements } };
	}
	#endregion

	#region Helpers
	/// <summary>The player's count of what an achievement measures.</summary>
	private static int achievement_stat(PlayerState player, string stat)
	{
		switch (stat)
		{
			case "battles_won": return player.BattlesWon;
			case "highest_trophies": return player.HighestTrophies;
			case "level": return player.Level;
			case "cards_found": return player.Cards.Count;
			case "towers_destroyed": return player.TowersDestroyed;
			case "cards_donated": return player.CardsDonatedAllTime;
			default: throw new InvalidOperationException("achievements.json names an unknown stat '" + stat + "'");
		}
	}
	#endregion
}
