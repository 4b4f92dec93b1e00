/*
 * Ties a card level to a freeze effect, which is cast from the base class's CardEffectBase on
 * first access and then cached. Freeze adds no values of its own, so the display table comes back
 * from the base class unchanged.
 */
using GARNODORUtility;
using System.Collections.Generic;

public class CardEffectReferenceFreeze : CardEffectReferenceBase
{
    private CardEffectFreeze m_effect_freeze;

    //============================================================================
    // public:
    //============================================================================
    public CardEffectReferenceFreeze(int level, CardEffectBase effect) : base(level) {}

    public CardEffectFreeze EffectFreeze
    {
        get
        {
            if (m_effect_freeze == null) m_effect_freeze = CardEffectBase as CardEffectFreeze;
            return m_effect_freeze;
        }
    }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> ret = base.get_display_values_table();

        return ret;
    }
}
