/// <summary>
/// Whether a property modification helps (buff) or hurts (debuff) its target (the "action" of a modifyProperty effect).
/// </summary>
public enum CardEffectModifyType
{
	Buff = 0,
	Debuff = 1
}
