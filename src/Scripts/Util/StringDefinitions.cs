using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The game's shared text: localized names and descriptions by enum value (filled for the current language by setup(),
/// which UIManager calls again when the language changes), their localization keys, and the builders of timers,
/// amounts, levels, percentages and version text.
///
/// Keys are made from the enum value's name in upper snake case after a prefix, e.g. ClanRoleType.Elder gives
/// DISPLAY_NAME_CLAN_ROLE_ELDER and PlayerResourceType.CurrencySoft gives DISPLAY_NAME_PLAYER_RESOURCE_CURRENCY_SOFT.
/// </summary>
public static class StringDefinitions
{
	#region Constants
	private const string ENGLISH = "English";

	private const string SUFFIX_DAYS = "d";
	private const string SUFFIX_HOURS = "h";
	private const string SUFFIX_MINUTES = "m";
	private const string SUFFIX_SECONDS = "s";

	private const long SECONDS_PER_MINUTE = 60;
	private const long SECONDS_PER_HOUR = 3600;
	private const long SECONDS_PER_DAY = 86400;
	private const byte DEFAULT_TIMER_PRECISION = 2;
	private const byte CHEST_DURATION_PRECISION = 2;

	private const string KEY_PREFIX_ACHIEVEMENT_DESCRIPTION = "DESCRIPTION_ACHIEVEMENT_";
	private const string KEY_PREFIX_LOADING_SCREEN_BATTLE = "DESCRIPTION_LOADING_SCREEN_BATTLE_";
	private const string KEY_PREFIX_LOADING_SCREEN_META = "DESCRIPTION_LOADING_SCREEN_META_";
	private const string KEY_BONUS_AMOUNT = "LABEL_BONUS_AMOUNT";
	private const string KEY_CARD_LEVEL = "LABEL_LEVEL_NUMBER";
	private const string KEY_LOADING = "LABEL_LOADING";
	private const string KEY_VERSION_NUMBER = "LABEL_VERSION_NUMBER";
	private const int MAX_LOADING_SCREEN_STRINGS = 100;
	private const int NUM_TUTORIAL_BATTLES = 6;

	private static readonly string[] MEMORY_UNITS = { "B", "KB", "MB", "GB", "TB" };
	#endregion

	#region Keys
	/// <summary>Localization keys of the player action errors (the error itself has none).</summary>
	public static readonly Dictionary<PlayerActionError, string> KEYS_ERROR_PLAYER_ACTION = build_keys<PlayerActionError>("ERROR_PLAYER_ACTION_", null, false);

	/// <summary>Localization keys of the battle tutorials' names, by tutorial index; each takes the tutorial's number.</summary>
	public static readonly string[] KEYS_TUTORIAL_BATTLE_NAMES = build_tutorial_battle_keys();

	private static readonly Dictionary<CardAbilityType, string> KEYS_CARD_ABILITY_DESCRIPTION = build_keys<CardAbilityType>("DESCRIPTION_CARD_ABILITY_", null, false);
	private static readonly Dictionary<CardAbilityType, string> KEYS_CARD_ABILITY_NAME = build_keys<CardAbilityType>("DISPLAY_NAME_CARD_ABILITY_", null, false);
	private static readonly Dictionary<CardRarity, string> KEYS_CARD_RARITY = build_keys<CardRarity>("DISPLAY_NAME_CARD_RARITY_", null, true);
	private static readonly Dictionary<ChestType, string> KEYS_CHEST = build_keys<ChestType>("DISPLAY_NAME_CHEST_", null, true);
	private static readonly Dictionary<ClanMemberSortMethod, string> KEYS_CLAN_MEMBER_SORT_METHOD = build_keys<ClanMemberSortMethod>("DISPLAY_NAME_CLAN_MEMBER_SORT_METHOD_", null, true);
	private static readonly Dictionary<ClanRoleType, string> KEYS_CLAN_ROLE = build_keys<ClanRoleType>("DISPLAY_NAME_CLAN_ROLE_", null, true);
	private static readonly Dictionary<NoticeType, string> KEYS_NOTICE = build_keys<NoticeType>("LABEL_NOTICE_", null, true);
	private static readonly Dictionary<PlayerResourceType, string> KEYS_PLAYER_RESOURCE = build_keys<PlayerResourceType>("DISPLAY_NAME_PLAYER_RESOURCE_", null, true);
	private static readonly Dictionary<PlayerResourceType, string> KEYS_PLAYER_RESOURCE_DESCRIPTION = build_keys<PlayerResourceType>("DESCRIPTION_PLAYER_RESOURCE_", null, true);
	private static readonly Dictionary<PlayerResourceType, string> KEYS_PLAYER_RESOURCE_PLURAL = build_keys<PlayerResourceType>("DISPLAY_NAME_PLAYER_RESOURCE_", "_PLURAL", true);
	private static readonly Dictionary<CardRarity, string> KEYS_RARITY_CARD = build_keys<CardRarity>("DISPLAY_NAME_RARITY_CARD_", null, true);
	private static readonly Dictionary<CardRarity, string> KEYS_RARITY_CARD_STACK = build_keys<CardRarity>("DISPLAY_NAME_RARITY_CARD_STACK_", null, true);
	#endregion

	#region Localized Strings
	public static readonly Dictionary<CardAbilityType, string> DESCRIPTIONS_CARD_ABILITY = new Dictionary<CardAbilityType, string>(new EnumEqualityComparer<CardAbilityType>());
	public static readonly Dictionary<PlayerResourceType, string> DESCRIPTIONS_PLAYER_RESOURCE = new Dictionary<PlayerResourceType, string>(new EnumEqualityComparer<PlayerResourceType>());
	public static readonly Dictionary<CardAbilityType, string> DISPLAY_NAMES_CARD_ABILITY = new Dictionary<CardAbilityType, string>(new EnumEqualityComparer<CardAbilityType>());
	public static readonly Dictionary<CardRarity, string> DISPLAY_NAMES_CARD_RARITY = new Dictionary<CardRarity, string>(new EnumEqualityComparer<CardRarity>());
	public static readonly Dictionary<ChestType, string> DISPLAY_NAMES_CHEST = new Dictionary<ChestType, string>(new EnumEqualityComparer<ChestType>());
	public static readonly Dictionary<ClanMemberSortMethod, string> DISPLAY_NAMES_CLAN_MEMBER_SORT_METHOD = new Dictionary<ClanMemberSortMethod, string>(new EnumEqualityComparer<ClanMemberSortMethod>());
	public static readonly Dictionary<ClanRoleType, string> DISPLAY_NAMES_CLAN_ROLE = new Dictionary<ClanRoleType, string>(new EnumEqualityComparer<ClanRoleType>());
	public static readonly Dictionary<PlayerResourceType, string> DISPLAY_NAMES_PLAYER_RESOURCE = new Dictionary<PlayerResourceType, string>(new EnumEqualityComparer<PlayerResourceType>());
	public static readonly Dictionary<PlayerResourceType, string> DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL = new Dictionary<PlayerResourceType, string>(new EnumEqualityComparer<PlayerResourceType>());
	public static readonly Dictionary<CardRarity, string> DISPLAY_NAMES_RARITY_CARD = new Dictionary<CardRarity, string>(new EnumEqualityComparer<CardRarity>());
	public static readonly Dictionary<CardRarity, string> DISPLAY_NAMES_RARITY_CARD_STACK = new Dictionary<CardRarity, string>(new EnumEqualityComparer<CardRarity>());
	public static readonly Dictionary<PlayerActionError, string> ERRORS_PLAYER_ACTION = new Dictionary<PlayerActionError, string>(new EnumEqualityComparer<PlayerActionError>());
	public static readonly Dictionary<NoticeType, string> LABELS_NOTICE = new Dictionary<NoticeType, string>(new EnumEqualityComparer<NoticeType>());

	private static readonly List<string> s_keys_loading_screen_battle = new List<string>();
	private static readonly List<string> s_keys_loading_screen_meta = new List<string>();
	private static int s_last_loading_screen_index = -1;
	#endregion

	#region Constructors
	static StringDefinitions()
	{
		setup();
	}
	#endregion

	#region Setup
	/// <summary>Fills the localized strings for the current language (again after a language change).</summary>
	public static void setup()
	{
		localize(DESCRIPTIONS_CARD_ABILITY, KEYS_CARD_ABILITY_DESCRIPTION);
		localize(DESCRIPTIONS_PLAYER_RESOURCE, KEYS_PLAYER_RESOURCE_DESCRIPTION);
		localize(DISPLAY_NAMES_CARD_ABILITY, KEYS_CARD_ABILITY_NAME);
		localize(DISPLAY_NAMES_CARD_RARITY, KEYS_CARD_RARITY);
		localize(DISPLAY_NAMES_CHEST, KEYS_CHEST);
		localize(DISPLAY_NAMES_CLAN_MEMBER_SORT_METHOD, KEYS_CLAN_MEMBER_SORT_METHOD);
		localize(DISPLAY_NAMES_CLAN_ROLE, KEYS_CLAN_ROLE);
		localize(DISPLAY_NAMES_PLAYER_RESOURCE, KEYS_PLAYER_RESOURCE);
		localize(DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL, KEYS_PLAYER_RESOURCE_PLURAL);
		localize(DISPLAY_NAMES_RARITY_CARD, KEYS_RARITY_CARD);
		localize(DISPLAY_NAMES_RARITY_CARD_STACK, KEYS_RARITY_CARD_STACK);
		localize(LABELS_NOTICE, KEYS_NOTICE);

		ERRORS_PLAYER_ACTION.Clear();
		foreach (PlayerActionError error in Enum.GetValues(typeof(PlayerActionError)))
		{
			string key;
			ERRORS_PLAYER_ACTION[error] = KEYS_ERROR_PLAYER_ACTION.TryGetValue(error, out key) ? Localization.Get(key) : string.Empty;
		}

		find_numbered_keys(KEY_PREFIX_LOADING_SCREEN_BATTLE, s_keys_loading_screen_battle);
		find_numbered_keys(KEY_PREFIX_LOADING_SCREEN_META, s_keys_loading_screen_meta);
	}

	/// <summary>Drops the localized strings.</summary>
	public static void shutdown()
	{
		DESCRIPTIONS_CARD_ABILITY.Clear();
		DESCRIPTIONS_PLAYER_RESOURCE.Clear();
		DISPLAY_NAMES_CARD_ABILITY.Clear();
		DISPLAY_NAMES_CARD_RARITY.Clear();
		DISPLAY_NAMES_CHEST.Clear();
		DISPLAY_NAMES_CLAN_MEMBER_SORT_METHOD.Clear();
		DISPLAY_NAMES_CLAN_ROLE.Clear();
		DISPLAY_NAMES_PLAYER_RESOURCE.Clear();
		DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL.Clear();
		DISPLAY_NAMES_RARITY_CARD.Clear();
		DISPLAY_NAMES_RARITY_CARD_STACK.Clear();
		ERRORS_PLAYER_ACTION.Clear();
		LABELS_NOTICE.Clear();
		s_keys_loading_screen_battle.Clear();
		s_keys_loading_screen_meta.Clear();
		s_last_loading_screen_index = -1;
	}
	#endregion

	#region Timers
	/// <summary>
	/// The time as its largest non-zero unit and the next (precision - 1) smaller ones, e.g. "1d 3h" for 100000 s at
	/// precision 2, "58m 20s" for 3500 s; precision 0 counts as 1; "0s" for no time.
	/// </summary>
	public static string build_timer(double seconds, byte precision = DEFAULT_TIMER_PRECISION)
	{
		return build_timer(get_timer_parts(seconds, precision));
	}

	public static string build_timer(TimeSpan time_span, byte precision = DEFAULT_TIMER_PRECISION)
	{
		return build_timer(time_span.TotalSeconds, precision);
	}

	/// <summary>The shown parts of a timer (those not TimerParts.Hidden), e.g. "13h 53m 20s".</summary>
	public static string build_timer(TimerParts timer_parts)
	{
		StringBuilder builder = new StringBuilder();
		append_timer_part(builder, timer_parts.Days, SUFFIX_DAYS);
		append_timer_part(builder, timer_parts.Hours, SUFFIX_HOURS);
		append_timer_part(builder, timer_parts.Minutes, SUFFIX_MINUTES);
		append_timer_part(builder, timer_parts.Seconds, SUFFIX_SECONDS);
		return builder.Length > 0 ? builder.ToString() : "0" + SUFFIX_SECONDS;
	}

	/// <summary>The days, hours, minutes and seconds that build_timer shows at this precision; the others are Hidden.</summary>
	public static TimerParts get_timer_parts(double seconds, byte precision = DEFAULT_TIMER_PRECISION)
	{
		long total = to_whole_seconds(seconds);
		long[] values =
		{
			total / SECONDS_PER_DAY,
			(total / SECONDS_PER_HOUR) % 24,
			(total / SECONDS_PER_MINUTE) % 60,
			total % 60,
		};

		int first = values.Length - 1;
		for (int i = 0; i < values.Length; ++i)
		{
			if (values[i] != 0)
			{
				first = i;
				break;
			}
		}
		int last = first + Math.Max(1, (int)precision) - 1;

		int[] parts = new int[values.Length];
		for (int i = 0; i < values.Length; ++i)
		{
			parts[i] = (i >= first && i <= last) ? (int)Math.Min(values[i], int.MaxValue) : TimerParts.Hidden;
		}

		return new TimerParts
		{
			Days = parts[0],
			Hours = parts[1],
			Minutes = parts[2],
			Seconds = parts[3],
		};
	}

	/// <summary>The time as a clock: "h:mm:ss", or "m:ss" under an hour.</summary>
	public static string build_timer_numeric_only(double seconds)
	{
		long total = to_whole_seconds(seconds);
		long hours = total / SECONDS_PER_HOUR;
		long minutes = (total / SECONDS_PER_MINUTE) % 60;
		long secs = total % 60;
		if (hours > 0)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", hours, minutes, secs);
		}
		return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", minutes, secs);
	}

	/// <summary>
	/// A chest's unlock duration: hours (however many), minutes and seconds, at most the two largest from the first
	/// non-zero one, leaving out zero parts ("1h", "2h 1m", "30m 31s", "0s"). Durations are capped at int.MaxValue seconds.
	/// </summary>
	public static string build_timer_chest_duration(uint seconds)
	{
		long total = Math.Min((long)seconds, int.MaxValue);
		long[] values =
		{
			total / SECONDS_PER_HOUR,
			(total / SECONDS_PER_MINUTE) % 60,
			total % 60,
		};
		string[] suffixes = { SUFFIX_HOURS, SUFFIX_MINUTES, SUFFIX_SECONDS };

		int first = -1;
		for (int i = 0; i < values.Length; ++i)
		{
			if (values[i] != 0)
			{
				first = i;
				break;
			}
		}
		if (first < 0)
		{
			return "0" + SUFFIX_SECONDS;
		}

		StringBuilder builder = new StringBuilder();
		for (int i = first; i < values.Length && i < first + CHEST_DURATION_PRECISION; ++i)
		{
			if (values[i] != 0)
			{
				append_timer_part(builder, (int)values[i], suffixes[i]);
			}
		}
		return builder.ToString();
	}
	#endregion

	#region Amounts
	/// <summary>
	/// A number with up to decimals decimal places (trailing zeros dropped), digits grouped by thousands when
	/// group_digits, e.g. double_to_string(1234.5, 2, true) is "1,234.5".
	/// </summary>
	public static string double_to_string(double value, int decimals = 0, bool group_digits = false)
	{
		decimals = Mathf.Clamp(decimals, 0, 15);
		double rounded = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
		if (rounded == 0.0)
		{
			rounded = 0.0;
		}

		string format = (group_digits ? "#,0" : "0") + (decimals > 0 ? "." + new string('#', decimals) : string.Empty);
		return rounded.ToString(format, CultureInfo.InvariantCulture);
	}

	/// <summary>An amount with a sign: "+" when sign is positive, "-" when negative (or the amount is), none when 0.</summary>
	public static string build_string(double amount, int sign = 0, int decimals = 0, bool group_digits = false)
	{
		string number = double_to_string(Math.Abs(amount), decimals, group_digits);
		if (sign > 0)
		{
			return "+" + number;
		}
		if (sign < 0 || (amount < 0.0 && number != "0"))
		{
			return "-" + number;
		}
		return number;
	}

	/// <summary>An amount with its resource's name, singular or plural to match, e.g. "+5 Gems".</summary>
	public static string build_string(PlayerResourceType player_resource_type, double amount, int sign = 0, int decimals = 0, bool group_digits = false)
	{
		return string.Format("{0} {1}", build_string(amount, sign, decimals, group_digits), build_plurality(player_resource_type, amount));
	}

	public static string build_string(PlayerResourceChangeData change_data, int sign = 0, int decimals = 0, bool group_digits = false)
	{
		if (change_data == null)
		{
			return string.Empty;
		}
		return build_string(change_data.PlayerResourceType, change_data.Amount, sign, decimals, group_digits);
	}

	/// <summary>A bonus amount of a resource, as the bonus flyoffs show it.</summary>
	public static string build_bonus_string(PlayerResourceType player_resource_type, double amount)
	{
		return Localization.Format(KEY_BONUS_AMOUNT, build_string(player_resource_type, amount, 1));
	}

	/// <summary>The resource's name, singular for an amount of exactly one, plural otherwise.</summary>
	public static string build_plurality(PlayerResourceType player_resource_type, double amount = 0.0)
	{
		Dictionary<PlayerResourceType, string> names = Math.Abs(amount) == 1.0 ? DISPLAY_NAMES_PLAYER_RESOURCE : DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL;
		string name;
		return names.TryGetValue(player_resource_type, out name) ? name : string.Empty;
	}

	/// <summary>"count/required" of a card.</summary>
	public static string build_card_count(int count, int required)
	{
		return string.Format("{0}/{1}", count, required);
	}

	/// <summary>The card's level, or max_text at its maximum level.</summary>
	public static string build_card_level(CardReferenceBase card, string max_text)
	{
		if (card == null)
		{
			return string.Empty;
		}
		return card.IsMaxLevel ? max_text : Localization.Format(KEY_CARD_LEVEL, card.Level);
	}

	/// <summary>current of max as a whole percentage, rounded down: "45%".</summary>
	public static string build_percent_int(int current, int max)
	{
		int percent = max > 0 ? (int)Math.Floor(100.0 * current / max) : 0;
		return percent + "%";
	}

	/// <summary>"current/target" of an objective.</summary>
	public static string build_progress(int current, int target)
	{
		return string.Format("{0}/{1}", current, target);
	}

	/// <summary>A memory size in the largest unit under 1024 of it, e.g. "12.5 MB".</summary>
	public static string mem_size_to_string(long bytes, int decimals = 0)
	{
		double size = bytes;
		int unit = 0;
		while (Math.Abs(size) >= 1024.0 && unit < MEMORY_UNITS.Length - 1)
		{
			size /= 1024.0;
			++unit;
		}
		return double_to_string(size, decimals) + " " + MEMORY_UNITS[unit];
	}
	#endregion

	#region Texts
	/// <summary>The application's version and revision, in the given language (the current one when null).</summary>
	public static string build_version_number(string language = null)
	{
		AppInfo app_info = AppInfo.Instance;
		string version = app_info != null ? app_info.Version.ToString("0.0#", CultureInfo.InvariantCulture) : string.Empty;
		int revision = app_info != null ? app_info.Revision : 0;
		return Localization.FormatLanguage(language, KEY_VERSION_NUMBER, version, revision);
	}

	/// <summary>An achievement's description, with its target amount, in the given language (the current one when null).</summary>
	public static string get_achievement_description(string identifier, double target_amount, string language)
	{
		if (string.IsNullOrEmpty(identifier))
		{
			return string.Empty;
		}
		string key = KEY_PREFIX_ACHIEVEMENT_DESCRIPTION + to_key(identifier);
		return Localization.FormatLanguage(language, key, double_to_string(target_amount, 0, true));
	}

	/// <summary>A loading tip shown while a battle is being found.</summary>
	public static string get_loading_screen_string_battle()
	{
		return get_loading_screen_string(s_keys_loading_screen_battle);
	}

	/// <summary>A loading tip shown while the game loads.</summary>
	public static string get_loading_screen_string_meta()
	{
		return get_loading_screen_string(s_keys_loading_screen_meta);
	}

	/// <summary>(Debug) The English name of a chest type.</summary>
	public static string debug_get_english_name(ChestType chest_type)
	{
		return get_english(KEYS_CHEST, chest_type);
	}

	/// <summary>(Debug) The English name of a player resource.</summary>
	public static string debug_get_english_name(PlayerResourceType player_resource_type)
	{
		return get_english(KEYS_PLAYER_RESOURCE, player_resource_type);
	}
	#endregion

	#region Private
	/// <summary>The keys prefix + NAME (+ suffix) of the enum's values; a sentinel value (Invalid, None) gets an empty key when include_sentinels, else none.</summary>
	private static Dictionary<T, string> build_keys<T>(string prefix, string suffix, bool include_sentinels) where T : struct, Enum
	{
		Dictionary<T, string> keys = new Dictionary<T, string>(new EnumEqualityComparer<T>());
		foreach (T value in Enum.GetValues(typeof(T)))
		{
			string name = value.ToString();
			if (name == "Invalid" || name == "None")
			{
				if (include_sentinels)
				{
					keys[value] = string.Empty;
				}
				continue;
			}
			keys[value] = prefix + to_key(name) + suffix;
		}
		return keys;
	}

	private static string[] build_tutorial_battle_keys()
	{
		string[] keys = new string[NUM_TUTORIAL_BATTLES];
		for (int i = 0; i < keys.Length; ++i)
		{
			keys[i] = string.Format("DISPLAY_NAME_TUTORIAL_BATTLE_{0:00}", i + 1);
		}
		return keys;
	}

	/// <summary>A name in upper snake case: "CoLeader" gives "CO_LEADER", "Tutorial01" gives "TUTORIAL_01", "battles_won" gives "BATTLES_WON".</summary>
	private static string to_key(string name)
	{
		StringBuilder builder = new StringBuilder(name.Length + 8);
		for (int i = 0; i < name.Length; ++i)
		{
			char c = name[i];
			if (!char.IsLetterOrDigit(c))
			{
				if (builder.Length > 0 && builder[builder.Length - 1] != '_')
				{
					builder.Append('_');
				}
				continue;
			}

			if (i > 0 && builder.Length > 0 && builder[builder.Length - 1] != '_')
			{
				char previous = name[i - 1];
				bool next_is_lower = i + 1 < name.Length && char.IsLower(name[i + 1]);
				bool word_start =
					(char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous))) ||
					(char.IsUpper(c) && char.IsUpper(previous) && next_is_lower) ||
					(char.IsDigit(c) && char.IsLetter(previous));
				if (word_start)
				{
					builder.Append('_');
				}
			}
			builder.Append(char.ToUpperInvariant(c));
		}
		return builder.ToString().TrimEnd('_');
	}

	private static void localize<T>(Dictionary<T, string> target, Dictionary<T, string> keys)
	{
		target.Clear();
		foreach (KeyValuePair<T, string> pair in keys)
		{
			target[pair.Key] = string.IsNullOrEmpty(pair.Value) ? string.Empty : Localization.Get(pair.Value);
		}
	}

	private static string get_english<T>(Dictionary<T, string> keys, T value)
	{
		string key;
		if (!keys.TryGetValue(value, out key) || string.IsNullOrEmpty(key))
		{
			return value.ToString();
		}
		return Localization.FormatLanguage(ENGLISH, key);
	}

	/// <summary>The keys prefix00, prefix01, ... that the localization has, up to the first missing one.</summary>
	private static void find_numbered_keys(string prefix, List<string> keys)
	{
		keys.Clear();
		Dictionary<string, string[]> dictionary = Localization.dictionary;
		for (int i = 0; i < MAX_LOADING_SCREEN_STRINGS; ++i)
		{
			string key = prefix + i.ToString("00");
			if (dictionary == null || !dictionary.ContainsKey(key))
			{
				break;
			}
			keys.Add(key);
		}
	}

	/// <summary>One of the tips at random, not the one shown last when there are others.</summary>
	private static string get_loading_screen_string(List<string> keys)
	{
		if (keys.Count == 0)
		{
			return Localization.Get(KEY_LOADING);
		}

		int index = Random.Range(0, keys.Count);
		if (keys.Count > 1 && index == s_last_loading_screen_index)
		{
			index = (index + 1) % keys.Count;
		}
		s_last_loading_screen_index = index;
		return Localization.Get(keys[index]);
	}

	private static void append_timer_part(StringBuilder builder, int value, string suffix)
	{
		if (value == TimerParts.Hidden)
		{
			return;
		}
		if (builder.Length > 0)
		{
			builder.Append(' ');
		}
		builder.Append(value.ToString(CultureInfo.InvariantCulture)).Append(suffix);
	}

	private static long to_whole_seconds(double seconds)
	{
		if (double.IsNaN(seconds) || seconds <= 0.0)
		{
			return 0;
		}
		return seconds >= long.MaxValue ? long.MaxValue : (long)Math.Floor(seconds);
	}
	#endregion
}
