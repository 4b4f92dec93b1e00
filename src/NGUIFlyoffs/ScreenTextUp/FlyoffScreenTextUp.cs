/// <summary>
/// Keeps FlyoffTextUp's path choice, is pooled separately, and counts toward the text cap.
/// </summary>
public class FlyoffScreenTextUp : FlyoffTextUp {}
