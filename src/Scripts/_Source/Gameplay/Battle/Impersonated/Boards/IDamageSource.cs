/// <summary>
/// What deals damage (or heals, buffs...) in a battle: a unit on the board (UnitBase) or a played card
/// (CardReferenceBase). Battle events keep their performer under this type and compare performers by Equals when they
/// tabulate damage stats.
/// </summary>
public interface IDamageSource
{
}
