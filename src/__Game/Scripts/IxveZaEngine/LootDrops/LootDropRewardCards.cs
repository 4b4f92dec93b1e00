#define UNITY_ASSERTIONS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
#if UNITY_5_5_OR_NEWER
using UnityEngine.Profiling;
#endif

public class LootDropRewardCards : LootDropRewardBase
{
  private const string KEY_AMOUNT = "amount";
  private const string KEY_CARDS = "cards";
  private const string KEY_ID = "id";

  public LootDropRewardCards(CardDefinitionExternalBase card, int amount)
  {
    Amount = amount;
    Card = card;
  }

  public LootDropRewardCards(IDictionary data)
  {
    if (!data.Contains(KEY_CARDS))
    {
      return;
    }

    IList card_containers = data[KEY_CARDS] as IList;
    if (card_containers == null)
    {
      return;
    }

    if (card_containers.Count != 1)
    {
      return;
    }

    IDictionary card_container = card_containers[0] as IDictionary;
    if (!DictHelper.contains_all_keys(card_container, new string[] {
      KEY_AMOUNT,
      KEY_ID
    }))
    {
      return;
    }

    string card_id = card_container[KEY_ID] as string;
    if (!Main.CardManager.DefinitionsExternal.ContainsKey(card_id))
    {
      return;
    }

    Amount = Convert.ToInt32(card_container[KEY_AMOUNT]);
    Card = Main.CardManager.DefinitionsExternal[card_id];
  }

  public int Amount { get; private set; }

  public CardDefinitionExternalBase Card { get; private set; }
}
