/// <summary>
/// Same behaviour as FlyoffScreenTextUpLarge, with its own pool and active list.
/// </summary>
public class FlyoffScreenTextMulliganTimer : FlyoffScreenTextUpLarge {}
