/// <summary>
/// Screen tournaments.
/// </summary>
public class ScreenTournaments : ScreenBase { }
