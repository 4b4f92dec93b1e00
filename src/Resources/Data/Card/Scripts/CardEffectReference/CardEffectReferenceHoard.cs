/*
 * Ties a card level to a hoard effect, which is cast from the base class's CardEffectBase on first
 * access and cached. Hoard contributes no display values, so the base table passes through
 * untouched.
 */
using GARNODORUtility;
using System.Collections.Generic;

public class CardEffectReferenceHoard : CardEffectReferenceBase
{
    private CardEffectHoard m_effect_hoard;

    //============================================================================
    // public:
    //============================================================================
    public CardEffectReferenceHoard(int level, CardEffectBase effect) : base(level) {}

    public CardEffectHoard EffectHoard
    {
        get
        {
            if (m_effect_hoard == null) m_effect_hoard = CardEffectBase as CardEffectHoard;
            return m_effect_hoard;
        }
    }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> ret = base.get_display_values_table();

        return ret;
    }
}
