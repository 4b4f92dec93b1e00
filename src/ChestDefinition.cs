/*
 * Builds one chest's reward definition for an arena and chest type from a parsed dictionary. The
 * constructor checks for the required keys and converts the currency ranges, card count and unlock
 * duration to numbers. It also records per-rarity minimum card totals, which get_card_total_min
 * later reads back, giving 0 for any rarity absent from the data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The loot chest json root object. Manages total reward min/max calcs
/// </summary>
public class ChestDefinition
{
    private const string KEY_PREMIUM_MAX = "premium_max";
    private const string KEY_PREMIUM_MIN = "premium_min";
    private const string KEY_SOFT_MAX = "soft_max";
    private const string KEY_SOFT_MIN = "soft_min";
    private const string KEY_TIMER = "timer";
    private const string KEY_DISPLAY_TIMER = "display_timer";
    private const string KEY_TOTAL_CARDS = "total_cards";

    // card min totals used to calc card total min
    private static readonly Dictionary<CardRarity, string> KEYS_CARD_MIN_TOTALS = new Dictionary<CardRarity, string>(new EnumEqualityComparer<CardRarity>())
    {
        { CardRarity.Rare, "rare_min_total" },
        { CardRarity.Epic, "epic_min_total" },
        { CardRarity.Legendary, "legendary_min_total" },
    };

    /// <summary>
    /// Filled only by the constructor, and only for rarities whose key appeared in the data.
    /// </summary>
    private Dictionary<CardRarity, int> m_card_totals_min = new Dictionary<CardRarity, int>(new EnumEqualityComparer<CardRarity>());

    public ChestDefinition(int arena, ChestType chest_type, IDictionary data)
    {
        // data checks
        if (data == null || !DictHelper.contains_all_keys(data, KEY_PREMIUM_MAX, KEY_PREMIUM_MIN,
                KEY_SOFT_MAX, KEY_SOFT_MIN, KEY_TIMER, KEY_TOTAL_CARDS))
        {
            // Returning here leaves every numeric property at zero and the card minimums empty, so
            // a rejected entry still produces an object.
            return;
        }

        // init
        Arena = arena;
        ChestType = chest_type;

        // store data
        CurrencyPremiumMax = System.Convert.ToInt32(data[KEY_PREMIUM_MAX]);
        CurrencyPremiumMin = System.Convert.ToInt32(data[KEY_PREMIUM_MIN]);
        CurrencySoftMax = System.Convert.ToInt32(data[KEY_SOFT_MAX]);
        CurrencySoftMin = System.Convert.ToInt32(data[KEY_SOFT_MIN]);
        TotalCards = System.Convert.ToInt32(data[KEY_TOTAL_CARDS]);
        // ChestType must already be assigned above, because IsTutorialChest reads it; tutorial
        // chests take their duration from ABVariables.TUTORIAL_CHEST_TIMERS instead of the
        // display_timer entry.
        UnlockDuration = IsTutorialChest ?
            ABVariables.TUTORIAL_CHEST_TIMERS.Value : System.Convert.ToSingle(data[KEY_DISPLAY_TIMER]);

        // card min totals
        foreach(KeyValuePair<CardRarity, string> kv in KEYS_CARD_MIN_TOTALS)
        {
            // Each rarity key is optional: data holding only rare_min_total stores a value for
            // Rare and leaves Epic and Legendary unset.
            if (data.Contains(kv.Value)) { m_card_totals_min[kv.Key] = System.Convert.ToInt32(data[kv.Value]); }
        }
    }
	
    #region Properties

    public int Arena { get; private set; }
    public ChestType ChestType { get; private set; }
    public int CurrencyPremiumMax { get; private set; }
    public int CurrencyPremiumMin { get; private set; }
    public int CurrencySoftMax { get; private set; }
    public int CurrencySoftMin { get; private set; }
    public int TotalCards { get; private set; }
    public float UnlockDuration { get; private set; }

    public bool IsTutorialChest
    {
        get
        {
            switch(ChestType)
            {
                case ChestType.Tutorial01:
                case ChestType.Tutorial02:
                case ChestType.Tutorial03:
                case ChestType.Tutorial04:
                case ChestType.Tutorial05:
                case ChestType.Tutorial06:
                    return true;

                default: return false;
            }
        }
    }

    public string DisplayName { get { return StringDefinitions.DISPLAY_NAMES_CHEST[ChestType]; } }

    #endregion

	public int get_card_total_min(CardRarity card_rarity)
    {
        int total = 0;
        // A rarity with no stored entry returns 0; for example, Epic with no epic_min_total in the
        // data gives 0.
        return m_card_totals_min.TryGetValue(card_rarity, out total) ? total : 0;
    }
}
