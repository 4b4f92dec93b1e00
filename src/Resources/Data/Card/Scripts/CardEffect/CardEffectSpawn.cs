/*
 * Builds the list of unit references a spawn effect produces, with one CardReferenceData per
 * element of the spawn_unit list, in list order; CardEffectReferenceSpawn later picks one entry
 * per card level.
 */
using GARNODORUtility;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Assertions;

public class CardEffectSpawn : CardEffectBase
{
    private const string KEY_SPAWN_UNIT = "spawn_unit";

    //---------------------------------------------------------------------------------------------
    // properties:
    //---------------------------------------------------------------------------------------------
    public List<CardReferenceData> SpawnedUnits { get; private set; }

    //---------------------------------------------------------------------------------------------
    public CardEffectSpawn(IDictionary data) : base(data)
    {
        if (!data.contains_all_keys(KEY_SPAWN_UNIT)) return;

        IList units = data[KEY_SPAWN_UNIT] as IList;
        // A missing key or a non-list value leaves SpawnedUnits null rather than empty.
        if (units == null) return;

        SpawnedUnits = new List<CardReferenceData>();
        foreach (var unit in units)
        {
            // An element that is not a dictionary becomes null here and is still passed on.
            IDictionary unit_data           = unit as IDictionary;
            CardReferenceData card_reference = new CardReferenceData(unit_data);
            SpawnedUnits.Add(card_reference);
        }
    }
}
