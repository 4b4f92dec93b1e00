/*
 * A chest that adds nothing beyond ChestBase's parameterless construction.
 */
using UnityEngine;

public class ChestExternalOfferReward : ChestBase
{
    public ChestExternalOfferReward() : base() {}
}
