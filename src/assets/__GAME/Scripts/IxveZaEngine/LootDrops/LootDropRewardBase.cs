/*
 * Turns a server loot payload into reward objects. create_rewards walks the "loot" list and passes
 * each entry to create_reward, which picks a constructor from the CREATE_LOOT_REWARD table by the
 * entry's single key; entries that yield null are left out.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class LootDropRewardBase
{
  private const string KEY_CARDS = "cards";
  private const string KEY_CURRENCIES = "currencies";
  private const string KEY_LOOT = "loot";

  /// <summary>
  /// Maps each payload key to the subclass constructor that parses that entry.
  /// </summary>
  private static readonly Dictionary<string, Func<IDictionary, LootDropRewardBase>> CREATE_LOOT_REWARD = new Dictionary<string, Func<IDictionary, LootDropRewardBase>>
  {
    { KEY_CARDS, (IDictionary data) => new LootDropRewardCards(data) },
    { KEY_CURRENCIES, (IDictionary data) => new LootDropRewardCurrency(data) }
  };

  public static List<LootDropRewardBase> create_rewards(IDictionary data)
  {
    List<LootDropRewardBase> rewards = new List<LootDropRewardBase>();

    IList loot = (data[KEY_LOOT]) as IList;
    for (int i = 0; i < loot.Count; ++i)
    {
      LootDropRewardBase reward = create_reward(loot[i] as IDictionary);
      if (reward == null)
      {
        continue;
      }

      rewards.Add(reward);
    }

    return rewards;
  }

  public static LootDropRewardBase create_reward(IDictionary data)
  {
    // An entry holding both "cards" and "currencies" returns null.
    if (data.Keys.Count != 1)
    {
      return null;
    }

    foreach (KeyValuePair<string, Func<IDictionary, LootDropRewardBase>> creator in CREATE_LOOT_REWARD)
    {
      if (data.Contains(creator.Key))
      {
        return creator.Value(data);
      }
    }

    // An unknown key also yields null.
    return null;
  }
}
