/// <summary>
/// The kinds of battle: ranked (the normal matchmade battle), clan and friendly battles, training against the AI and the
/// tutorial battles. The server names them with the keys of Battle.BATTLE_TYPE_TABLE.
/// </summary>
public enum BattleType
{
	Invalid = -1,

	Ranked = 0,
	Normal = Ranked,
	Campaign = Ranked,

	Clan = 1,
	Friendly = 2,
	Training = 3,
	Tutorial = 4,

	TutorialRanked = 5,

	TutorialTraining = 6,
	TrainingTutorial = TutorialTraining,
}
