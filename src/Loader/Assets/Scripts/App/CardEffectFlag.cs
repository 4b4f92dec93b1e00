/*
 * Flag effect with no parsed data beyond the EffectType that CardEffectBase.create sets.
 */
using System.Collections;
using System.Collections.Generic;

public class CardEffectFlag : CardEffectBase
{
    public CardEffectFlag(IDictionary data) : base(data)
    {

    }
}
