/*
 * Builds effect objects from raw dictionaries through two lookup tables: the type string maps to a
 * CardEffectType, and that type maps to a constructor for the matching subclass. create returns
 * null when the type string is not found or has no constructor. Otherwise it sets EffectType on
 * the new object after construction. Because of that order, subclass constructors see only the
 * default EffectType and take everything else from the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CardEffectBase
{
    public const string KEY_TYPE = "type";
    /// <summary>
    /// Type names as they appear under the type key; a name must be in this table and its type in
    /// CREATE_EFFECTS for create to build it.
    /// </summary>
    private static readonly Dictionary<string, CardEffectType> EFFECT_TYPES = new Dictionary<string, CardEffectType>
    {
        { "applyEffect", CardEffectType.ApplyEffect },
        { "damage", CardEffectType.Damage },
        { "flag", CardEffectType.Flag },
        { "freeze", CardEffectType.Freeze },
        { "haste", CardEffectType.Haste },
        { "heal", CardEffectType.Heal },
        { "hoard", CardEffectType.Hoard },
        { "knockback", CardEffectType.Knockback },
        { "modifyProperty", CardEffectType.ModifyProperty },
        { "spawn", CardEffectType.Spawn },
        { "serialEffect", CardEffectType.SerialEffect },
        { "splash", CardEffectType.Splash },
        { "wildfire", CardEffectType.Wildfire }
    };
    
    private static readonly Dictionary<CardEffectType, Func<IDictionary, CardEffectBase>> CREATE_EFFECTS =
    new Dictionary<CardEffectType, Func<IDictionary, CardEffectBase>>(new EnumEqualityComparer<CardEffectType>())
    {
        { CardEffectType.ApplyEffect, (data) => { return new CardEffectApplyEffect(data); } },
        { CardEffectType.Damage, (data) => { return new CardEffectDamage(data); } },
        { CardEffectType.Flag, (data) => { return new CardEffectFlag(data); } },
        { CardEffectType.Freeze, (data) => { return new CardEffectFreeze(data); } },
        { CardEffectType.Haste, (data) => { return new CardEffectHaste(data); } },
        { CardEffectType.Heal, (data) => { return new CardEffectHeal(data); } },
        { CardEffectType.Hoard, (data) => { return new CardEffectHoard(data); } },
        { CardEffectType.Knockback, (data) => { return new CardEffectKnockback(data); } },
        { CardEffectType.ModifyProperty, (data) => { return new CardEffectModifyProperty(data); } },
        { CardEffectType.Spawn, (data) => { return new CardEffectSpawn(data); } },
        { CardEffectType.SerialEffect, (data) => { return new CardEffectSerial(data); } },
        { CardEffectType.Splash, (data) => { return new CardEffectSplash(data); } },
        { CardEffectType.Wildfire, (data) => { return new CardEffectWildfire(data); } },
    };

    /// <summary>
    /// The base constructor ignores data; each subclass parses its own keys.
    /// </summary>
    public CardEffectBase(IDictionary data)
    { 
    }

    #region     public

    public CardEffectType EffectType { get; private set; }
    
    public static CardEffectBase create(IDictionary data)
    {
        CardEffectType effect_type = CardEffectType.Damage;
        if (!DictHelper.try_get_enum(data, KEY_TYPE, EFFECT_TYPES, out effect_type, false))
        {
            return null;
        }
        Func<IDictionary, CardEffectBase> create_delegate;
        if (!CREATE_EFFECTS.TryGetValue(effect_type, out create_delegate))
        {
            return null;
        }
        CardEffectBase effect = create_delegate(data);
        // EffectType is set here rather than in constructors; CardEffectReferenceBase.create later
        // picks the reference class from it.
        effect.EffectType = effect_type;
        return effect;
    }

    #endregion public
}
