/// <summary>
/// What the BattleManager knows about a battle before (or without) its Battle object: its type, its game mode and, for a
/// tutorial battle, the tutorial's ID. A value type: BattleManager keeps templates (EMPTY_BATTLE_META_DATA) and fills
/// copies, field by field.
/// </summary>
public struct BattleMetaData
{
	#region Fields
	public BattleType BattleType;
	public GameMode GameMode;
	public string TutorialID;
	#endregion
}
