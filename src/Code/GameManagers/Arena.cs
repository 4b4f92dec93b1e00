using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One arena of the trophy ladder: its name, trophy range, the cards found there and its clan card limits, from an
/// entry of the server's arena list:
/// { "info": { "name", "arena_id", "arena_resource_name", "arena_preview_resource_name", "trophies_start", "trophies_end",
///   "max_common_cards_per_request", "max_rare_cards_per_request", "max_common_cards_per_donation",
///   "max_rare_cards_per_donation", "max_epic_cards_per_donation", ... }, "cards": { "U1015": 1, ... } }.
/// </summary>
public class Arena
{
	#region Constants
	public const string ARENA_PREVIEW_PATH = "Arenas/Previews/";
	public const string ARENA_PATH = "Arenas/";

	private const string KEY_ARENA_ID = "arena_id";
	private const string KEY_ARENA_PREVIEW_RESOURCE_NAME = "arena_preview_resource_name";
	private const string KEY_ARENA_RESOURCE_NAME = "arena_resource_name";
	private const string KEY_CARDS = "cards";
	private const string KEY_INFO = "info";
	private const string KEY_MAX_COMMON_CARDS_PER_DONATION = "max_common_cards_per_donation";
	private const string KEY_MAX_COMMON_CARDS_PER_REQUEST = "max_common_cards_per_request";
	private const string KEY_MAX_EPIC_CARDS_PER_DONATION = "max_epic_cards_per_donation";
	private const string KEY_MAX_RARE_CARDS_PER_DONATION = "max_rare_cards_per_donation";
	private const string KEY_MAX_RARE_CARDS_PER_REQUEST = "max_rare_cards_per_request";
	private const string KEY_NAME = "name";
	private const string KEY_TROPHIES_END = "trophies_end";
	private const string KEY_TROPHIES_START = "trophies_start";

	private const string LOCALIZATION_KEY_ARENA_LEVEL = "LABEL_ARENA_LEVEL";
	private const string LOCALIZATION_KEY_CARD_LOCKED = "DESCRIPTION_CARD_LOCKED_ARENA";
	#endregion

	#region Fields
	private string m_key_name;
	#endregion

	#region Properties
	public int ID { get; private set; }

	/// <summary>The cards first found in this arena (card id to its place in the arena's list).</summary>
	public Dictionary<string, int> ArenaCards { get; private set; }

	/// <summary>Resources path of the arena's world object, which battles in this arena stand on.</summary>
	public string ArenaResourcePath { get; private set; }

	/// <summary>Resources path of the arena's preview widget (WidgetArenaPreview).</summary>
	public string ArenaPreviewResourcePath { get; private set; }

	/// <summary>The fewest trophies of this arena (negative: the arena is not on the trophy ladder).</summary>
	public int TrophyRangeStart { get; private set; }
	public int TrophyRangeEnd { get; private set; }

	/// <summary>How many cards of a rarity a clan card request of this arena may receive.</summary>
	public int MaxCommonCardsReceivedPerRequest { get; private set; }
	public int MaxRareCardsReceivedPerRequest { get; private set; }

	/// <summary>How many cards of a rarity a player of this arena may donate to one request.</summary>
	public int MaxCommonCardsDonatedPerRequest { get; private set; }
	public int MaxRareCardsDonatedPerRequest { get; private set; }
	public int MaxEpicCardsDonatedPerRequest { get; private set; }

	public string Name { get; private set; }
	public string DisplayArenaLevel { get; private set; }
	public string DescriptionCardLocked { get; private set; }
	public string DisplayMaxCommonCardsReceivedPerRequest { get { return MaxCommonCardsReceivedPerRequest.ToString(); } }
	public string DisplayMaxRareCardsReceivedPerRequest { get { return MaxRareCardsReceivedPerRequest.ToString(); } }
	public string DisplayMaxCommonCardsDonatedPerRequest { get { return MaxCommonCardsDonatedPerRequest.ToString(); } }
	public string DisplayMaxRareCardsDonatedPerRequest { get { return MaxRareCardsDonatedPerRequest.ToString(); } }
	#endregion

	#region Methods
	public bool apply_data(IDictionary data)
	{
		IDictionary info;
		if (data == null || !DictHelper.try_get_object(data, KEY_INFO, out info, true))
		{
			return false;
		}

		int id;
		if (!DictHelper.try_get_int(info, KEY_ARENA_ID, out id, true))
		{
			return false;
		}
		ID = id;

		string name;
		m_key_name = DictHelper.try_get_object(info, KEY_NAME, out name, false) ? name : string.Empty;

		string resource_name;
		ArenaResourcePath = DictHelper.try_get_object(info, KEY_ARENA_RESOURCE_NAME, out resource_name, false) ? ARENA_PATH + resource_name : null;
		ArenaPreviewResourcePath = DictHelper.try_get_object(info, KEY_ARENA_PREVIEW_RESOURCE_NAME, out resource_name, false) ? ARENA_PREVIEW_PATH + resource_name : null;

		TrophyRangeStart = get_int(info, KEY_TROPHIES_START, -1);
		TrophyRangeEnd = get_int(info, KEY_TROPHIES_END, -1);
		MaxCommonCardsReceivedPerRequest = get_int(info, KEY_MAX_COMMON_CARDS_PER_REQUEST, 0);
		MaxRareCardsReceivedPerRequest = get_int(info, KEY_MAX_RARE_CARDS_PER_REQUEST, 0);
		MaxCommonCardsDonatedPerRequest = get_int(info, KEY_MAX_COMMON_CARDS_PER_DONATION, 0);
		MaxRareCardsDonatedPerRequest = get_int(info, KEY_MAX_RARE_CARDS_PER_DONATION, 0);
		MaxEpicCardsDonatedPerRequest = get_int(info, KEY_MAX_EPIC_CARDS_PER_DONATION, 0);

		ArenaCards = new Dictionary<string, int>();
		IDictionary cards;
		if (DictHelper.try_get_object(data, KEY_CARDS, out cards, false))
		{
			foreach (DictionaryEntry pair in cards)
			{
				string card_id = pair.Key as string;
				if (string.IsNullOrEmpty(card_id))
				{
					continue;
				}
				int order;
				ArenaCards[card_id] = ObjectHelper.try_get_int(pair.Value, out order) ? order : ArenaCards.Count;
			}
		}

		localize_strings();
		return true;
	}

	public void localize_strings()
	{
		Name = string.IsNullOrEmpty(m_key_name) ? string.Empty : Localization.Get(m_key_name);
		DisplayArenaLevel = Localization.Format(LOCALIZATION_KEY_ARENA_LEVEL, ID);
		DescriptionCardLocked = Localization.Format(LOCALIZATION_KEY_CARD_LOCKED, DisplayArenaLevel);
	}

	private static int get_int(IDictionary data, string key, int fallback)
	{
		int value;
		return DictHelper.try_get_int(data, key, out value, false) ? value : fallback;
	}
	#endregion
}
