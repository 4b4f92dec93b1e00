using System.Collections;
using System.Collections.Generic;

/// <summary>
/// What a finished battle gave the local player, as the game server reports it through BattleGetStatus: the result,
/// the trophies won or lost, the ranked chest and the loot drops earned, and the opponent and tower health shown on the
/// battle's outro. BattleManager keeps them by battle token until a screen consumes them.
/// </summary>
public class BattleRewards
{
	#region Constants
	// The battle's reward object: a dictionary, or a JSON string of one, under KEY_REWARD of the battle's status data.
	public const string KEY_REWARD = "reward";

	public const string KEY_BATTLE_TYPE = "battle_type";
	public const string KEY_CHEST = "chest";
	public const string KEY_LOOT = "loot";
	public const string KEY_OPPONENT_NAME = "opponent_name";
	public const string KEY_RESULT = "result";
	public const string KEY_TOWER_HEALTH_ENEMY_END = "tower_health_enemy_end";
	public const string KEY_TOWER_HEALTH_ENEMY_START = "tower_health_enemy_start";
	public const string KEY_TOWER_HEALTH_LOCAL_END = "tower_health_local_end";
	public const string KEY_TOWER_HEALTH_LOCAL_START = "tower_health_local_start";
	public const string KEY_TROPHIES = "trophies";

	public static readonly Dictionary<string, BattleResult> RESULTS = new Dictionary<string, BattleResult>()
	{
		{ "win", BattleResult.Win },
		{ "lose", BattleResult.Lose },
		{ "tie", BattleResult.Tie },
	};
	#endregion

	#region Properties
	public string BattleToken { get; private set; }
	public BattleType BattleType { get; private set; }
	public ChestRanked Chest { get; private set; }
	public GameMode GameMode { get; private set; }
	public List<LootDropRewardBase> Loot { get; private set; }
	public string OpponentName { get; private set; }
	public BattleResult Result { get; private set; }
	public int TowerHealthEnemyEnd { get; private set; }
	public int TowerHealthEnemyStart { get; private set; }
	public int TowerHealthLocalEnd { get; private set; }
	public int TowerHealthLocalStart { get; private set; }
	/// <summary>The trophies the battle won (positive) or lost (negative).</summary>
	public int Trophies { get; private set; }
	#endregion

	#region Factory
	/// <summary>
	/// Reads the rewards of a battle from its status data (the entry of the battle's token under BattleGetStatus's
	/// "rewards"). Returns null if the data holds no reward object or no result.
	/// </summary>
	public static BattleRewards create(string battle_token, Dictionary<string, object> data, GameMode game_mode)
	{
		if (string.IsNullOrEmpty(battle_token) || data == null || !data.ContainsKey(KEY_REWARD))
		{
			return null;
		}

		IDictionary reward = data[KEY_REWARD] as IDictionary;
		string reward_json = data[KEY_REWARD] as string;
		if (reward == null && !string.IsNullOrEmpty(reward_json))
		{
			reward = MiniJsonExtensions.dictionary_from_json(reward_json);
		}

		BattleResult result;
		if (reward == null || !DictHelper.try_get_enum(reward, KEY_RESULT, RESULTS, out result, true))
		{
			return null;
		}

		BattleRewards rewards = new BattleRewards();
		rewards.BattleToken = battle_token;
		rewards.GameMode = game_mode;
		rewards.Result = result;

		BattleType battle_type;
		rewards.BattleType = DictHelper.try_get_enum(reward, KEY_BATTLE_TYPE, Battle.BATTLE_TYPE_TABLE, out battle_type, false) ? battle_type : BattleType.Ranked;

		string opponent_name;
		rewards.OpponentName = DictHelper.try_get_object(reward, KEY_OPPONENT_NAME, out opponent_name, false) ? opponent_name : string.Empty;

		int value;
		rewards.Trophies = DictHelper.try_get_int(reward, KEY_TROPHIES, out value, false) ? value : 0;
		rewards.TowerHealthEnemyEnd = DictHelper.try_get_int(reward, KEY_TOWER_HEALTH_ENEMY_END, out value, false) ? value : 0;
		rewards.TowerHealthEnemyStart = DictHelper.try_get_int(reward, KEY_TOWER_HEALTH_ENEMY_START, out value, false) ? value : 0;
		rewards.TowerHealthLocalEnd = DictHelper.try_get_int(reward, KEY_TOWER_HEALTH_LOCAL_END, out value, false) ? value : 0;
		rewards.TowerHealthLocalStart = DictHelper.try_get_int(reward, KEY_TOWER_HEALTH_LOCAL_START, out value, false) ? value : 0;

		IDictionary chest_data;
		if (DictHelper.try_get_object(reward, KEY_CHEST, out chest_data, false))
		{
			ChestRanked chest = new ChestRanked();
			if (chest.apply_data(chest_data))
			{
				rewards.Chest = chest;
			}
		}

		rewards.Loot = reward[KEY_LOOT] is IList ? LootDropRewardBase.create_rewards(reward) : new List<LootDropRewardBase>();

		return rewards;
	}
	#endregion
}
