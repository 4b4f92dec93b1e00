/// <summary>
/// FlyoffManager shows this text type for resource amounts, and it behaves exactly like
/// FlyoffTextUp.
/// </summary>
public class FlyoffTextUpPlayerResource : FlyoffTextUp {}
