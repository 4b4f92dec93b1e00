/*
 * Hoard effect with no parsed fields; create sets only its EffectType.
 */
using System.Collections;
using System.Collections.Generic;

public class CardEffectHoard : CardEffectBase
{
    public CardEffectHoard(IDictionary data) : base(data)
    {

    }
}
