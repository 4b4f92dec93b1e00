/// <summary>
/// The attack animations of a unit: the normal attack and the special ones (critical strike, enraged, pierce, shockwave
/// and siege attacks).
/// </summary>
public enum AttackAnimType
{
	Normal = 0,
	Critical = 1,
	Enraged = 2,
	Pierce = 3,
	Shockwave = 4,
	Siege = 5,
}
