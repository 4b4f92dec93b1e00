/*
 * Holds one friendly battle entry read from a server dictionary keyed by battle id. It can also
 * take over another entry's values, which lets the manager refresh an entry in place. Parsing
 * needs token, arena id, message, state, creator and is_creator keys, plus the creator's tag,
 * display name and creation time. If any of these is missing, nothing is assigned.
 */
using System;
using System.Collections;

public class FriendlyBattleData : ISortable
{
	private const string KEY_ARENA_ID = "arena_id";
	private const string KEY_CREATED = "created";
	private const string KEY_CREATOR = "creator";
	private const string KEY_DISPLAY_NAME = "display_name";
	private const string KEY_IS_CREATOR = "is_creator";
	private const string KEY_OPPONENT = "opponent";
	private const string KEY_PLAYER_TAG = "player_tag";
	private const string KEY_MESSAGE = "message";
	private const string KEY_STATE = "state";
	private const string KEY_TOKEN = "token";

	public FriendlyBattleData() { }

	public FriendlyBattleData(string id, IDictionary data)
	{
		apply_data(id, data);
	}

	public int ArenaID { get; private set; }
	public ClanFriendlyBattleStatus BattleStatus { get; private set; }
	public DateTime Created { get; private set; }
	public string ID { get; private set; }
	public bool IsCreator { get; private set; }
	public string Message { get; private set; }
	public string OpponentDisplayName { get; private set; }
	public string OpponentTag { get; private set; }
	public string PlayerDisplayName { get; private set; }
	public string PlayerTag { get; private set; }
	public string Token { get; private set; }

	public string DisplayName
	{
		get { return ID; }
	}

	public ClanEmblem PlayerEmblem
	{
		get { return MonoBehaviourSingleton<ClanManager>.Instance.CurrentClanEmblem; }
	}

	public ClanEmblem OpponentEmblem
	{
		get { return MonoBehaviourSingleton<ClanManager>.Instance.CurrentClanEmblem; }
	}

	/// <summary>
	/// Copies every property from another entry. The manager uses this when a newer listing has the
	/// same Token, so the object already in its list is updated rather than replaced.
	/// </summary>
	public void apply_data(FriendlyBattleData data)
	{
		ArenaID = data.ArenaID;
		BattleStatus = data.BattleStatus;
		Created = data.Created;
		ID = data.ID;
		IsCreator = data.IsCreator;
		Message = data.Message;
		OpponentDisplayName = data.OpponentDisplayName;
		OpponentTag = data.OpponentTag;
		PlayerDisplayName = data.PlayerDisplayName;
		PlayerTag = data.PlayerTag;
		Token = data.Token;
	}

	/// <summary>
	/// Fields are assigned only after both key checks pass, so an entry built from incomplete data
	/// keeps its defaults, including a null ID and Token. The opponent block is optional: without
	/// it, OpponentTag and OpponentDisplayName keep their previous values.
	/// </summary>
	public void apply_data(string id, IDictionary data)
	{
		if (!DictHelper.contains_all_keys(data, KEY_TOKEN, KEY_ARENA_ID, KEY_MESSAGE, KEY_STATE, KEY_CREATOR, KEY_IS_CREATOR))
			return;

		var playerDict = data[KEY_CREATOR] as IDictionary;
		if (!DictHelper.contains_all_keys(playerDict, KEY_PLAYER_TAG, KEY_DISPLAY_NAME, KEY_CREATED))
			return;

		ID = id;
		Token = data[KEY_TOKEN] as string;
		// Convert.ToInt32 accepts boxed long, double or numeric strings, so arena id and state
		// don't depend on the exact number type the parser produced.
		ArenaID = Convert.ToInt32(data[KEY_ARENA_ID]);
		Message = data[KEY_MESSAGE] as string;
		BattleStatus = (ClanFriendlyBattleStatus) Convert.ToInt32(data[KEY_STATE]);

		PlayerTag = playerDict[KEY_PLAYER_TAG] as string;
		PlayerDisplayName = playerDict[KEY_DISPLAY_NAME] as string;
		// The creation time comes from the creator block and is parsed from a string; a null
		// string gives DateTime.MinValue.
		Created = Convert.ToDateTime(playerDict[KEY_CREATED] as string);
		IsCreator = Convert.ToBoolean(data[KEY_IS_CREATOR]);

		var opponentDict = data[KEY_OPPONENT] as IDictionary;
		if (DictHelper.contains_all_keys(opponentDict, KEY_PLAYER_TAG, KEY_DISPLAY_NAME))
		{
			OpponentTag = opponentDict[KEY_PLAYER_TAG] as string;
			OpponentDisplayName = opponentDict[KEY_DISPLAY_NAME] as string;
		}
	}
	
	public string ObjectName { get { return ID; } }
	/// <summary>
	/// Every entry reports the same sort weight of 0.
	/// </summary>
	public int SortWeight { get { return 0; } }
}
