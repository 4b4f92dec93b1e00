/// <summary>
/// Why a battle was quit: passed to Battle.quit_battle and on to the listeners of Battle.on_battle_quit_event.
/// </summary>
public enum BattleQuitSource
{
	BattleEnded = 0,
	BattleAborted = 1,
	BattleError = 2,
	DebugDisconnect = 3,
	Dismiss = 4,
	OpponentCancelled = 5,
	PlayerCancelled = 6,

	ServerCancelled = 7,
	MatchCanceled = ServerCancelled,

	TutorialCancelled = 8,
	TutorialSkip = 9,
}
