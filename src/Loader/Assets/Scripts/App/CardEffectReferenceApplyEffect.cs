/*
 * Level-bound view of an apply-effect. EffectApplyEffect lazily casts the CardEffectBase that
 * CardEffectReferenceBase.create assigns after construction, and returns null if that is another
 * effect type.
 */
using UnityEngine;

public class CardEffectReferenceApplyEffect : CardEffectReferenceBase
{
    public CardEffectReferenceApplyEffect(int level, CardEffectBase effect) : base(level)
    {

    }

    #region     public

    public CardEffectApplyEffect EffectApplyEffect
    {
        get
        {
            if (m_effect_apply_effect == null)
            {
                m_effect_apply_effect = CardEffectBase as CardEffectApplyEffect;
            }
            return m_effect_apply_effect;
        }
    }

    #endregion public

    #region private

    private CardEffectApplyEffect m_effect_apply_effect;

    #endregion private
}
