/// <summary>
/// Marker resource type with no members beyond those of ResourceBase.
/// </summary>
public class WidgetTutorialTowerGlowEnemy : ResourceBase
{
}
