/// <summary>
/// The named points of a world object that visual effects and projectiles attach to (see AttachPoint).
/// </summary>
public enum AttachPointType
{
	Invalid = -1,
	Feet = 0,
	Impact = 1,
	ProjectileSpawn = 2,
}
