/*
 * Builds a pending chest from one server entry keyed by its id. It returns null when the id is
 * empty or the type value is empty, not a string, or not mapped by s_chest_types.
 */
using System.Collections;
using System.Collections.Generic;

public class PendingChest : PendingItemBase
{
    const string KEY_BATTLE_TOKEN = "battle_token";
    const string KEY_TYPE = "type";

    /// <summary>
    /// Only "quest" maps to a chest type, so every other type string is rejected.
    /// </summary>
    static readonly Dictionary<string, ChestType> s_chest_types = new Dictionary<string, ChestType>{ { "quest", ChestType.Quest } };

    public string BattleToken { get; private set; }
    public ChestType ChestType { get; private set; }

    public PendingChest() { }

    public static PendingChest create(string id, IDictionary data)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        string type_str = data[KEY_TYPE] as string;
        ChestType type = ChestType.Invalid;
        if (string.IsNullOrEmpty(type_str) || !s_chest_types.TryGetValue(type_str, out type))
        {
            return null;
        }

        // BattleToken is not checked, so it can be null.
        return new PendingChest { ID = id, ChestType = type, BattleToken = data[KEY_BATTLE_TOKEN] as string };
    }
}
