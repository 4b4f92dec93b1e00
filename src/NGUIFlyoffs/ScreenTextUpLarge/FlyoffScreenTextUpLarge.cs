/// <summary>
/// Keeps FlyoffTextUp's path choice, with its own pool, and counts toward the text cap.
/// </summary>
public class FlyoffScreenTextUpLarge : FlyoffTextUp {}
