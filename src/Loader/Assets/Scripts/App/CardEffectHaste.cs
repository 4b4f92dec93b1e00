/*
 * Haste effect that reads nothing from its data; create sets its EffectType.
 */
using System.Collections;
using System.Collections.Generic;

public class CardEffectHaste : CardEffectBase
{
    public CardEffectHaste(IDictionary data) : base(data)
    {

    }
}
