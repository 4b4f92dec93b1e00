/*
 * Ties a card level to a haste effect, cast from the base class's CardEffectBase when first read
 * and then kept. Haste adds no display values, so the table is the base class's table as it is.
 */
using GARNODORUtility;
using System.Collections.Generic;

public class CardEffectReferenceHaste : CardEffectReferenceBase
{
    private CardEffectHaste m_effect_haste;

    //============================================================================
    // public:
    //============================================================================
    public CardEffectReferenceHaste(int level, CardEffectBase effect) : base(level) {}

    public CardEffectHaste EffectHaste
    {
        get
        {
            if (m_effect_haste == null) m_effect_haste = CardEffectBase as CardEffectHaste;
            return m_effect_haste;
        }
    }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> ret = base.get_display_values_table();

        return ret;
    }
}
