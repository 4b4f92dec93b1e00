/*
 * Fills a chest detail panel from a ChestDefinition: the soft-currency range, the total card count
 * and the minimum number of rare, epic and legendary cards. Each rarity row whose minimum is zero
 * is hidden. Clicks are forwarded through a static event shared by all instances, so a listener
 * gets the clicked widget and can read its ChestDefinition.
 */
using System;
using UnityEngine;

public class WidgetArenaChestDetail : ResourceBase
{
  /*================
  * Public Members
  *================*/
  public static Action<WidgetArenaChestDetail> on_widget_arena_chest_detail_clicked_event = null;

  /*================
  * Private Fields - Serialized
  *================*/
  [SerializeField]
  private UIGrid m_grid_cards;

  [SerializeField]
  private UILabel m_label_currency_soft;

  [SerializeField]
  private UILabel m_label_min_epic;

  [SerializeField]
  private UILabel m_label_min_legendary;

  [SerializeField]
  private UILabel m_label_min_rare;

  [SerializeField]
  private UILabel m_label_num_cards;

  [SerializeField]
  private GameObject m_parent_min_epic;

  [SerializeField]
  private GameObject m_parent_min_legendary;

  [SerializeField]
  private GameObject m_parent_min_rare;

  /*================
  * Properties
  *================*/
  public ChestDefinition ChestDefinition { get; private set; }

  /*================
  * Public Methods
  *================*/
  public void populate(ChestDefinition definition)
  {
    ChestDefinition = definition;

    var arena_epic = definition.get_card_total_min(CardRarity.Epic);
    var arena_legendary = definition.get_card_total_min(CardRarity.Legendary);
    var arena_rare = definition.get_card_total_min(CardRarity.Rare);

    // Shows a single number when min and max are equal, such as 50, and otherwise a range such as
    // 50 - 120.
    if (definition.CurrencySoftMin == definition.CurrencySoftMax)
      m_label_currency_soft.text = definition.CurrencySoftMin.ToString();
    else
      m_label_currency_soft.text = string.Format("{0} - {1}", definition.CurrencySoftMin, definition.CurrencySoftMax);

    m_label_min_epic.text = arena_epic.ToString();
    m_label_min_legendary.text = arena_legendary.ToString();
    m_label_min_rare.text = arena_rare.ToString();
    m_label_num_cards.text = definition.TotalCards.ToString();

    NGUITools.SetActive(m_parent_min_epic, arena_epic > 0);
    NGUITools.SetActive(m_parent_min_legendary, arena_legendary > 0);
    NGUITools.SetActive(m_parent_min_rare, arena_rare > 0);

    // Repositions after the rows are shown or hidden, so the layout reflects the new visibility.
    m_grid_cards.Reposition();
  }

  public void OnClick()
  {
    if (null != on_widget_arena_chest_detail_clicked_event)
      on_widget_arena_chest_detail_clicked_event(this);
  }
}
