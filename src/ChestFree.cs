using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Free chest placed on the world exploration map
/// </summary>
public class ChestFree : ChestBase
{
    public const string KEY_DELTA_AVAILABLE = "delta_available";

    #region Properties

    // the delta available ticks on the exploration map when the chest is earned
    public bool ContainsDeltaRewards { get; private set; }
    /// <summary>
    /// A delta flag overrides whatever type the base data set.
    /// </summary>
    public override ChestType ChestType { get { return ContainsDeltaRewards ? ChestType.FreeDelta : base.ChestType; } }

    #endregion

    #region Public

    public override bool apply_data(IDictionary data)
    {
        // On base failure the delta flag is not read, so ContainsDeltaRewards keeps its previous
        // value.
        if (!base.apply_data(data)) { return false; }

        // check for delta
        bool delta_available = false;
        // A missing key counts as no delta rewards.
        DictHelper.try_get_bool(data, KEY_DELTA_AVAILABLE, out delta_available, false);
        ContainsDeltaRewards = delta_available;

        return true;
    }

    #endregion
}
