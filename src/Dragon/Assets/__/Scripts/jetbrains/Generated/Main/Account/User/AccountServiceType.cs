/// <summary>
/// The services an account can be signed in with: the guest account on the GC accounts server, the GC account itself
/// (GarnoDor), and the social sign-in services. The code names each service in more than one way (the vintages of the
/// game mix them); the names of one service share its value.
/// </summary>
public enum AccountServiceType
{
	Unknown = 0,
	NONE = Unknown,

	Guest = 1,
	GarnoDor = 2,

	Facebook = 3,
	FACEBOOK = Facebook,

	GameCenter = 4,
	GAME_CENTER = GameCenter,
	APPLE_GAMECENTER = GameCenter,

	GooglePlayGames = 5,
	GooglePlay = GooglePlayGames,
	GOOGLE_PLAY_GAMES = GooglePlayGames,
	GOOGLE_PLAY = GooglePlayGames,
	GOOGLE = GooglePlayGames,

	/// <summary>The platform has no sign-in service (an Amazon device).</summary>
	UNSUPPORTED = 6
}
