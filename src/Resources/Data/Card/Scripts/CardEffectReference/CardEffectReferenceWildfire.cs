/*
 * Ties a card level to a wildfire effect, which is cast from the base class's CardEffectBase on
 * first access and then cached. A wildfire effect parses no values of its own, so the display
 * table is the base table unchanged.
 */
using GARNODORUtility;
using System.Collections.Generic;

public class CardEffectReferenceWildfire : CardEffectReferenceBase
{
    private CardEffectWildfire m_effect_wildfire;

    //============================================================================
    // public:
    //============================================================================
    public CardEffectReferenceWildfire(int level, CardEffectBase effect) : base(level) {}

    public CardEffectWildfire EffectWildfire
    {
        get
        {
            if (m_effect_wildfire == null) m_effect_wildfire = CardEffectBase as CardEffectWildfire;
            return m_effect_wildfire;
        }
    }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> ret = base.get_display_values_table();

        return ret;
    }
}
