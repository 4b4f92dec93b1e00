/*
 * Freeze effect with no parsed fields; only its EffectType tells it apart.
 */
using System.Collections;
using System.Collections.Generic;

public class CardEffectFreeze : CardEffectBase
{
    public CardEffectFreeze(IDictionary data) : base(data)
    {

    }
}
