/*
 * Parses a property-modifying effect into a per-level duration, per-level attack damage and move
 * count changes from the properties dictionary, and a buff or debuff type from the top-level
 * action string. Without properties nothing is read. If properties is not a dictionary, only
 * Duration is set and ModifyType keeps its default.
 */
using System.Collections.Generic;
using System.Collections;

public class CardEffectModifyProperty : CardEffectBase
{
    #region     public

    public CardEffectModifyProperty(IDictionary data) : base(data)
    {
        if (!DictHelper.contains_all_keys(data, new string[] { KEY_PROPERTIES }))
        {
            //we don't know which properties to modify
            return;
        }

        Duration = ListHelper.to_array_int(data[KEY_DURATION] as IList);
        IDictionary properties = data[KEY_PROPERTIES] as IDictionary;
        if (properties == null)
        {
            return;
        }
        AttackDamage = ListHelper.to_array_int(properties[KEY_ATTACK_DAMAGE] as IList);
        MoveCount = ListHelper.to_array_int(properties[KEY_MOVE_COUNT] as IList);
        CardEffectModifyType modify_type;
        // The lookup result is not checked, so ModifyType takes whatever try_get_enum writes to
        // its out parameter when action is missing or unknown.
        DictHelper.try_get_enum(data, KEY_ACTION, ACTION_TYPES, out modify_type,true);
        ModifyType = modify_type;
    }

    public CardEffectModifyType ModifyType{ get; private set; }

    public int[] AttackDamage { get; private set; }

    public int[] Duration { get; private set; }

    public int[] MoveCount { get; private set; }

    #endregion public

    #region private

    private const string KEY_ACTION = "action";
    private const string KEY_ATTACK_DAMAGE = "attack_damage";
    private const string KEY_DURATION = "duration";
    private const string KEY_MOVE_COUNT = "move_count";
    private const string KEY_PROPERTIES = "properties";

    public static readonly Dictionary<string, CardEffectModifyType> ACTION_TYPES = new Dictionary<string, CardEffectModifyType>
    {
        {"buff", CardEffectModifyType.Buff },
        {"debuff", CardEffectModifyType.Debuff}
    };
    #endregion private
}
