/*
 * Parses the apply_effects list into per-level Duration, Chance and SelfDamage arrays. Each item
 * must be a dictionary with duration, plus a settings dictionary holding chance and self_damage;
 * each valid item overwrites the values of the one before it, so the last valid item wins. Parsing
 * stops at the first malformed item and keeps whatever earlier items set; without apply_effects
 * all three arrays stay null.
 */
using System.Collections;
using System.Collections.Generic;

public class CardEffectApplyEffect : CardEffectBase
{
    private const string KEY_APPLY_EFFECTS = "apply_effects";
    private const string KEY_DURATION = "duration";
    private const string KEY_SETTINGS = "settings";
    private const string KEY_CHANCE = "chance";
    private const string KEY_SELF_DAMAGE = "self_damage";

    public CardEffectApplyEffect(IDictionary data) : base(data)
    {
        if (!DictHelper.contains_all_keys(data, new string[] { KEY_APPLY_EFFECTS }))
        {
            //we don't know how to apply effects
            return;
        }

        IList apply_effects = data[KEY_APPLY_EFFECTS] as IList;
        foreach(object apply_effects_object in apply_effects)
        {
            IDictionary apply_effect = apply_effects_object as IDictionary;
            if ((apply_effect == null) || (!DictHelper.contains_all_keys(apply_effect, new string[] { KEY_DURATION })))
            {
                //the effect is missing keys, cannot create it
                return;
            }

            // Duration is set before settings are checked, so an item with bad settings still
            // replaces Duration while Chance and SelfDamage keep their earlier values.
            Duration = ListHelper.to_array_int(apply_effect[KEY_DURATION] as IList);

            IDictionary settings = apply_effect[KEY_SETTINGS] as IDictionary;
            if ((settings == null) || (!DictHelper.contains_all_keys(settings, new string[] { KEY_CHANCE, KEY_SELF_DAMAGE })))
            {
                //the effect is missing keys, cannot create it
                return;
            }
            Chance = ListHelper.to_array_int(settings[KEY_CHANCE] as IList);
            SelfDamage = ListHelper.to_array_int(settings[KEY_SELF_DAMAGE] as IList);
        }
    }

    #region     public

    public int[] Duration { get; private set; }

    public int[] Chance { get; private set; }

    public int[] SelfDamage { get; private set; }
    
    #endregion public
}
