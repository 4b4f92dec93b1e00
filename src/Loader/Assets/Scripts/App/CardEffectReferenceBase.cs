/*
 * Binds a shared, level-independent CardEffectBase to one card level, so subclasses can read that
 * level's values. create turns a list of effects into references by looking up each effect's
 * EffectType in CREATE_EFFECTS, constructing the matching subclass with the level and then
 * assigning CardEffectBase. Because that assignment happens after the constructor returns,
 * subclasses read the effect through lazy getters rather than in their constructors. The two
 * virtual methods return fresh empty collections, which overrides start from and add to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardEffectReferenceBase
{
    #region     public

    public CardEffectReferenceBase(int level)
    {
        Level = level;
    }

    /// <summary>
    /// Set only by create; null for references built directly with a constructor.
    /// </summary>
    public CardEffectBase CardEffectBase { get; private set; }

    public int Level { get; private set; }

    public virtual Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> table = new Dictionary<string, string>();
        return table;
    }

    /// <summary>
    /// The base returns an empty list; overrides append one entry for each stat that differs
    /// between the two references.
    /// </summary>
    public virtual List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase ability_original, CardEffectReferenceBase ability_upgraded)
    {
        List<CardUpgradeData> stats = new List<CardUpgradeData>();
        return stats;
    }
    #endregion public

    #region static
    private static readonly Dictionary<CardEffectType, Func<int, CardEffectBase, CardEffectReferenceBase>> CREATE_EFFECTS =
        new Dictionary<CardEffectType, Func<int, CardEffectBase, CardEffectReferenceBase>>(new EnumEqualityComparer<CardEffectType>())
        {
            { CardEffectType.ApplyEffect, (level, effect) => { return new CardEffectReferenceApplyEffect(level, effect);} },
            { CardEffectType.Damage, (level, effect) => { return new CardEffectReferenceDamage(level, effect);} },
            { CardEffectType.Flag, (level, effect) => { return new CardEffectReferenceFlag(level, effect);} },
            { CardEffectType.Freeze, (level, effect) => { return new CardEffectReferenceFreeze(level, effect);} },
            { CardEffectType.Haste, (level, effect) => { return new CardEffectReferenceHaste(level, effect);} },
            { CardEffectType.Heal, (level, effect) => { return new CardEffectReferenceHeal(level, effect);} },
            { CardEffectType.Hoard, (level, effect) => { return new CardEffectReferenceHoard(level, effect);} },
            { CardEffectType.Knockback, (level, effect) => { return new CardEffectReferenceKnockback(level, effect);} },
            { CardEffectType.ModifyProperty, (level, effect) => { return new CardEffectReferenceModifyProperty(level, effect);} },
            { CardEffectType.Spawn, (level, effect) => { return new CardEffectReferenceSpawn(level, effect);} },
            { CardEffectType.SerialEffect, (level, effect) => { return new CardEffectReferenceSerial(level, effect);} },
            { CardEffectType.Splash, (level, effect) => { return new CardEffectReferenceSplash(level, effect);} },
            { CardEffectType.Wildfire, (level, effect) => { return new CardEffectReferenceWildfire(level, effect);} }
        };

    /// <summary>
    /// Keeps input order. Effects whose type has no factory, or whose factory returns null, are
    /// skipped, so the result may be shorter than effects.
    /// </summary>
    public static List<CardEffectReferenceBase> create(int level, List<CardEffectBase> effects)
    {
        List<CardEffectReferenceBase> references = new List<CardEffectReferenceBase>();
        foreach(CardEffectBase effect in effects)
        {
            Func<int, CardEffectBase, CardEffectReferenceBase> create_delegate;
            if (!CREATE_EFFECTS.TryGetValue(effect.EffectType, out create_delegate))
            {
                continue;
            }
            CardEffectReferenceBase reference = create_delegate(level, effect);
            if (reference == null)
            {
                continue;
            }
            // Assigned here, after construction, which is why subclass constructors ignore their
            // effect argument.
            reference.CardEffectBase = effect;
            references.Add(reference);
        }
        return references;
    }
    #endregion static
}
