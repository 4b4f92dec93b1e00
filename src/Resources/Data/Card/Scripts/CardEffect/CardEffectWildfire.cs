/*
 * Effect with no fields of its own; only the base constructor reads data.
 */
using GARNODORUtility;
using System.Collections;
using UnityEngine.Assertions;

public class CardEffectWildfire : CardEffectBase
{
    public CardEffectWildfire(IDictionary data) : base(data)
    {
    }
}
