/// <summary>
/// Adds nothing to FlyoffBase, but as its own type it is pooled separately.
/// </summary>
public class FlyoffScreenCardLevelExperience00 : FlyoffBase {}
