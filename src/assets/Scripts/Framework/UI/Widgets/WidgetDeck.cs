/*
 * Fills a grid of card slots from a deck: tower cards go to their own slot, the other cards fill
 * the grid's slots in child order, leftover slots are emptied and a label shows the average mana
 * cost. A null deck empties every slot.
 */
using UnityEngine;

public class WidgetDeck : MonoBehaviour
{
  [SerializeField] private UIGrid m_grid_deck;
  [SerializeField] private UILabel m_label_average_mana_cost;
  [SerializeField] private WidgetCardSlot m_tower_card_slot;

  private WidgetCardSlot[] m_card_slots;

  private Deck m_deck;

  public void populate(Deck deck)
  {
    m_deck = deck;

    if (m_deck == null)
    {
      for (int i = 0; i < m_card_slots.Length; ++i)
      {
        m_card_slots[i].set_card(null, false);
      }

      m_tower_card_slot.set_card(null, false);
      return;
    }

    show_deck(m_deck);
  }

  private void show_deck(Deck deck)
  {
    int i = 0;
    float mana_sum = 0;

    foreach (CardReferenceBase c in deck.Cards)
    {
      if (c.CardType == CardType.Tower)
      {
        m_tower_card_slot.set_card(c, false);
      }
      else
      {
        // The tower slot may be one of the grid's children, so it is stepped over and normal cards
        // don't land in it.
        if (m_card_slots.is_index_valid(i) && m_card_slots[i] == m_tower_card_slot)
        {
          i++;
        }

        // Cards beyond the last slot are not shown.
        if (m_card_slots.is_index_valid(i) == false)
        {
          break;
        }

        m_card_slots[i++].set_card(c, false);
      }

      mana_sum += c.ManaCost;
    }

    for (; i < m_card_slots.Length; ++i)
    {
      m_card_slots[i].set_card(null, false);
    }

    if (m_label_average_mana_cost != null && deck.Cards.Count > 0)
    {
      m_label_average_mana_cost.text = (mana_sum / deck.Cards.Count).ToString("0.0");
    }

    m_grid_deck.Reposition();
  }

  private void Awake()
  {
    // Slots are only collected here, so populate must not run before Awake.
    m_card_slots = m_grid_deck.get_sorted_components_in_direct_children<WidgetCardSlot>();
  }
}
