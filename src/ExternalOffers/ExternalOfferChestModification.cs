/*
 * Offer that modifies a ranked chest; create builds it for both chest upgrades and timer
 * reductions. populate keeps game_data.chests as ChestData and finds the ranked chest whose
 * ChestID equals its chest_id. apply_data depends on Status: a pending offer pushes ChestData to
 * the chest manager as ranked chest data, a consumed one applies the whole response, and any other
 * status does nothing.
 */
using System.Collections;
using System.Collections.Generic;
/*! \sa ExternalOfferBase */
public class ExternalOfferChestModification : ExternalOfferBase
{
    private const string KEY_CHESTS = "chests";
    private const string KEY_CHEST_ID = "chest_id";
    private const string KEY_GAME_DATA = "game_data";

    /// <summary>
    /// A static cache shared by all instances; it is bypassed under unit tests.
    /// </summary>
    private static ChestManager s_chest_manager = null;

    public static ChestManager UnitTestChestManager { get; set; }

    public IDictionary ChestData { get; private set; }
    public ChestManager ChestManager
    {
        get
        {
            if (Main.IsRunningUnitTests)
                return UnitTestChestManager;

            if (s_chest_manager == null)
                s_chest_manager = MonoBehaviourSingleton<ChestManager>.Instance;

            return s_chest_manager;
        }
    }
    public ChestRanked Chest { get; private set; }

    public override void apply_data(Dictionary<string, object> data)
    {
        if (Status == ExternalOfferStatus.Pending)
        {
            MonoBehaviourSingleton<ChestManager>.Instance.apply_ranked_chest_data(ChestData);
        }
        else if (Status == ExternalOfferStatus.Consumed)
        {
            MonoBehaviourSingleton<ChestManager>.Instance.apply_data(data);
        }
    }

    public override void populate(string id, IDictionary data)
    {
        base.populate(id, data);

        if (!DictHelper.contains_all_keys(data, KEY_GAME_DATA))
            return;

        IDictionary game_data = data[KEY_GAME_DATA] as IDictionary;
        if (!DictHelper.contains_all_keys(game_data, KEY_CHESTS))
            return;

        ChestData = game_data[KEY_CHESTS] as IDictionary;
        if (ChestData == null || !DictHelper.contains_all_keys(ChestData, KEY_CHEST_ID))
            return;

        string chest_id = ChestData[KEY_CHEST_ID] as string;
        ChestRanked[] ranked_chests = ChestManager.RankedChests;
        // A null RankedChests array counts as empty.
        int ranked_chest_count = ranked_chests != null ? ranked_chests.Length : 0;
        ChestRanked found_chest = null;

        // The first match wins. With no match Chest becomes null, replacing any earlier value.
        for (int i = 0; i < ranked_chest_count; ++i)
        {
            ChestRanked ranked_chest = ranked_chests[i];
            if (ranked_chest != null && ranked_chest.ChestID == chest_id)
            {
                found_chest = ranked_chest;
                break;
            }
        }

        Chest = found_chest;
    }
}
