/// <summary>
/// The states a Battle goes through, in order: connecting to the battle server, initialized by its battle_initialized
/// event, players ready, the turns (idle, busy with an action, ending, over), the battle ending and over, quitting.
/// Code compares states by order (a state at or past another), so the values ascend with the battle's progress.
/// Several names stand for one state: the names that older code uses for the same step are aliases of it.
/// </summary>
public enum BattleState
{
	Invalid = 0,
	NotStarted = Invalid,

	Connecting = 1,
	Connected = 2,
	Initialized = 3,
	PlayerReady = 4,

	TurnIdle = 5,
	PlaySubState = TurnIdle,
	RoundZero = TurnIdle,
	PlayerSpawn = TurnIdle,
	Active = TurnIdle,

	TurnBusy = 6,
	PlayCompleteSubState = TurnBusy,

	TurnEnding = 7,

	TurnOver = 8,
	TurnTimeout = TurnOver,

	BattleEnding = 9,
	Resigning = BattleEnding,
	Finishing = BattleEnding,
	GameOutro = BattleEnding,

	BattleOver = 10,
	BattleDone = BattleOver,

	Quitting = 11,
	Quit = Quitting,
}
