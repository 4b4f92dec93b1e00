/*
 * Knockback effect with no parsed fields; create sets only its EffectType.
 */
using System.Collections;
using System.Collections.Generic;

public class CardEffectKnockback : CardEffectBase
{
    public CardEffectKnockback(IDictionary data) : base(data)
    {

    }
}
