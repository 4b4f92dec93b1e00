/*
 * Parses a heal effect into per-level heal amounts for all, tower and troop targets, taken from
 * the heal_amount dictionary, and a per-level range taken from target_range. Without heal_amount
 * nothing is read and every array stays null. If heal_amount is not a dictionary, only HealRange
 * is set.
 */
using System.Collections;
using System.Collections.Generic;

public class CardEffectHeal : CardEffectBase
{
    private const string KEY_ALL = "all";
    private const string KEY_HEAL_AMOUNT = "heal_amount";
    /// <summary>
    /// HealRange is read from target_range, not from range as in damage effects.
    /// </summary>
    private const string KEY_RANGE = "target_range";
    private const string KEY_TOWER = "tower";
    private const string KEY_TROOP = "troop";

    public CardEffectHeal(IDictionary data) : base(data)
    {
        if (!DictHelper.contains_all_keys(data, new string[] { KEY_HEAL_AMOUNT }))
        {
            //we don't know what kind of healing to do
            return;
        }

        HealRange = ListHelper.to_array_int(data[KEY_RANGE] as IList);
        IDictionary damage_amount = data[KEY_HEAL_AMOUNT] as IDictionary;
        if (damage_amount == null)
        {
            return;
        }
        HealAmountAll = ListHelper.to_array_int(damage_amount[KEY_ALL] as IList);
        HealAmountTower = ListHelper.to_array_int(damage_amount[KEY_TOWER] as IList);
        HealAmountTroop = ListHelper.to_array_int(damage_amount[KEY_TROOP] as IList);
    }

    #region     public

    public int[] HealAmountAll { get; private set; }

    public int[] HealAmountTower { get; private set; }

    public int[] HealAmountTroop { get; private set; }

    public int[] HealRange { get; private set; }

    #endregion public
}
