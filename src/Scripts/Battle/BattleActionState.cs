/// <summary>
/// The life of a battle event in the BattleActionManager's queue: made, queued (waiting on its dependencies), active
/// (playing out) and complete (finished or cancelled).
/// </summary>
public enum BattleActionState
{
	Default = 0,
	Queued = 1,
	Active = 2,
	Complete = 3,
}
