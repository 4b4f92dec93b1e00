/// <summary>
/// Adds nothing to FlyoffBase, but as its own type it is pooled separately.
/// </summary>
public class FlyoffScreenMana : FlyoffBase {}
