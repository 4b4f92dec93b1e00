#define UNITY_ASSERTIONS

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
#if UNITY_5_5_OR_NEWER
using UnityEngine.Profiling;
#endif

public class LootDropRewardCurrency : LootDropRewardBase
{
  private const string KEY_CURRENCIES = "currencies";
  private const string KEY_GEMS = "gems";
  private const string KEY_SOFT = "soft";

  public LootDropRewardCurrency(PlayerResourceType resource_type, int amount)
  {
    ChangeData = new PlayerResourceChangeData(resource_type, amount);
  }

  public LootDropRewardCurrency(IDictionary data)
  {
    if (!data.Contains(KEY_CURRENCIES))
    {
      return;
    }

    IDictionary currencies = data[KEY_CURRENCIES] as IDictionary;

    PlayerResourceType resource_type = PlayerResourceType.Invalid;
    int amount = 0;

    if (currencies.Contains(KEY_GEMS))
    {
      amount = Convert.ToInt32(currencies[KEY_GEMS]);
      resource_type = PlayerResourceType.CurrencyPremium;
    }
    else if (currencies.Contains(KEY_SOFT))
    {
      amount = Convert.ToInt32(currencies[KEY_SOFT]);
      resource_type = PlayerResourceType.CurrencySoft;
    }

    ChangeData = new PlayerResourceChangeData(resource_type, amount);
  }

  public PlayerResourceChangeData ChangeData { get; private set; }
}
