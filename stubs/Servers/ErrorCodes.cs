// Stand-in machinery (no game type): the servers' error codes, as the client knows them (RESTfulServerCallBase.ErrorCode for the REST server,
// AccountsApiRelay.ErrorCode for the accounts API); the numbers must stay those of the client's enums.
public static class ErrorCodes
{
	// REST server (RESTfulServerCallBase.ErrorCode).
	public const int SERVER_ERROR = 1;
	public const int INVALID_JSON = 5;
	public const int MISSING_DATA = 11;
	public const int INVALID_DATA = 12;
	public const int NOT_ALLOWED = 13;
	public const int USER_NOT_EXISTS = 15;
	public const int TOKEN_EXPIRED = 16;
	public const int TOKEN_INVALID = 17;
	public const int PROFANE_TEXT = 24;
	public const int USER_DATA_EXISTS = 1001;
	public const int USER_DATA_NOT_EXISTS = 1002;
	public const int USER_CANCELED_MATCH = 1004;
	public const int INVALID_VERSION = 1005;
	public const int NOT_IN_CLAN = 2001;
	public const int ALREADY_IN_CLAN = 2002;
	public const int CLAN_IS_FULL = 2005;
	public const int DONATION_SELF = 2010;
	public const int DONATION_NO_SPARE_CARDS = 2011;
	public const int DONATION_LIMIT_DAILY = 2012;
	public const int CARD_REQUEST_COOLDOWN = 2013;
	public const int CARD_REQUEST_FILLED = 2014;
	public const int DONATION_NOT_IN_INVENTORY = 2015;
	public const int DONATION_LIMIT_PER_REQUEST = 2016;
	public const int BATTLE_CREATOR_NOT_ONLINE = 2017;
	public const int CLAN_BATTLE_CANCELED = 2018;
	public const int CLAN_STATUS_NOT_WAITING = 2019;
	public const int JOIN_INVITE_PENDING = 2020;
	public const int JOIN_REQUEST_COOLDOWN = 2021;

	// Accounts API (AccountsApiRelay.ErrorCode).
	public const int SF_USER_ALREADY_REGISTERED = 1;
	public const int SF_NO_USER_FOUND = 2;
	public const int SF_WRONG_PASSWORD = 3;
	public const int SF_INVALID_TOKEN = 4;
	public const int SF_SERVICE_ALREADY_ATTACHED = 5;
	public const int SF_INVALID_DATA = 6;
	public const int SF_UNKNOWN_ERROR = 9999;
}
