/*
 * Builds a pending currency grant from one server entry, requiring a non-empty id, an integer
 * amount and a type string, and returning null when any of them fails. The server's type id is
 * turned into a PlayerResourceType through PlayerResourceManager.
 */
using System.Collections;
using UnityEngine;

public class PendingCurrency : PendingItemBase
{
    const string KEY_AMOUNT = "amount";
    const string KEY_TYPE = "type";

    public int Amount { get; private set; }
    public PlayerResourceType Type { get; private set; }

    public PendingCurrency() { }

    public static PendingCurrency create(string id, IDictionary data)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        // Both keys must be present before either is read.
        if (!DictHelper.contains_all_keys(data, KEY_AMOUNT, KEY_TYPE))
        {
            return null;
        }

        int amount = 0;
        if (!DictHelper.try_get_int(data, KEY_AMOUNT, out amount, true))
        {
            return null;
        }

        string resource_type_str = data[KEY_TYPE] as string;
        if (!DictHelper.try_get_object(data, KEY_TYPE, out resource_type_str, true))
        {
            return null;
        }

        PlayerResourceType type = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_player_resource_type_from_server_id(resource_type_str);

        return new PendingCurrency { ID = id, Amount = amount, Type = type };
    }
}
