/*
 * Level-bound view of a flag effect. EffectFlag lazily casts the assigned CardEffectBase and
 * caches it, and the display table adds nothing to the base's empty dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardEffectReferenceFlag : CardEffectReferenceBase
{
    public CardEffectReferenceFlag(int level, CardEffectBase effect) : base(level)
    {

    }

    #region     public

    public CardEffectFlag EffectFlag
    {
        get
        {
            if (m_effect_flag == null)
            {
                m_effect_flag = CardEffectBase as CardEffectFlag;
            }
            return m_effect_flag;
        }
    }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> table = base.get_display_values_table();

        return table;
    }
    #endregion public

    #region private

    private CardEffectFlag m_effect_flag;

    #endregion private
}
