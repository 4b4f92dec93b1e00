/*
 * Ties a card level to a knockback effect, cast from the base class's CardEffectBase on first
 * access and cached. Knockback adds nothing to the display table, which is returned exactly as the
 * base class builds it.
 */
using GARNODORUtility;
using System.Collections.Generic;

/// <summary>
/// Knockback 카드의 효과를 찾기 위한 클래스입니다.
/// </summary>
public class CardEffectReferenceKnockback : CardEffectReferenceBase
{
    private CardEffectKnockback m_effect_knockback;

    //============================================================================
    // public:
    //============================================================================
    public CardEffectReferenceKnockback(int level, CardEffectBase effect) : base(level) {}

    public CardEffectKnockback EffectKnockback
    {
        get
        {
            // A failed cast leaves the field null, so the cast is retried on each access.
            if (m_effect_knockback == null) m_effect_knockback = CardEffectBase as CardEffectKnockback;
            return m_effect_knockback;
        }
    }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> ret = base.get_display_values_table();

        return ret;
    }
}
