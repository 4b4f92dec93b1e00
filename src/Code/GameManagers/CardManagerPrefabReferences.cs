/*
 * Unity singleton that holds inspector-assigned card definitions for the premium and soft
 * currencies and the mana coin, plus the widget resource ids for each kind of card. Awake
 * registers the instance and groups the type-and-rarity ids into a nested map.
 * get_widget_resource_id first compares a definition against the three special definitions and
 * then looks up external definitions by type and rarity. Any other input gives null, and lookups
 * depend on Awake having run.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardManagerPrefabReferences : MonoBehaviourSingleton<CardManagerPrefabReferences>
{
    //=========================================================================
    // Editor Exposed Members
    //=========================================================================
#pragma warning disable 0649

    [SerializeField] CardDefinitionInternal m_card_currency_premium;
    /// <summary>
    /// Matched against incoming definitions with == before any type or rarity lookup.
    /// </summary>
    [SerializeField] CardDefinitionInternal m_card_currency_soft;
    [SerializeField] CardDefinitionInternal m_card_mana_coin;

    // CardDefinition to ResourceID translation
    [SerializeField] ResourceID m_resource_id_card_currency_premium;
    /// <summary>
    /// Resource ids indexed by card type and rarity once Awake builds m_resource_ids.
    /// </summary>
    [SerializeField] ResourceID m_resource_id_card_currency_soft;
    [SerializeField] ResourceID m_resource_id_card_mana_coin;
    [SerializeField] ResourceID m_resource_id_card_spell_common;
    [SerializeField] ResourceID m_resource_id_card_spell_rare;
    [SerializeField] ResourceID m_resource_id_card_spell_epic;
    [SerializeField] ResourceID m_resource_id_card_spell_legendary;
    [SerializeField] ResourceID m_resource_id_card_tower_common;
    [SerializeField] ResourceID m_resource_id_card_tower_rare;
    [SerializeField] ResourceID m_resource_id_card_tower_epic;
    [SerializeField] ResourceID m_resource_id_card_tower_legendary;
    [SerializeField] ResourceID m_resource_id_card_unit_common;
    [SerializeField] ResourceID m_resource_id_card_unit_rare;
    [SerializeField] ResourceID m_resource_id_card_unit_epic;
    [SerializeField] ResourceID m_resource_id_card_unit_legendary;

#pragma warning restore 0649

    //=========================================================================
    // Members
    //=========================================================================
    Dictionary<CardType, Dictionary<CardRarity, ResourceID>> m_resource_ids;

    //=========================================================================
    // Properties
    //=========================================================================
    public CardDefinitionInternal CurrencyPremium { get { return m_card_currency_premium; } }
    public CardDefinitionInternal CurrencySoft { get { return m_card_currency_soft; } }
    public CardDefinitionInternal ManaCoin { get { return m_card_mana_coin; } }

    //=========================================================================
    // Methods
    //=========================================================================
    public ResourceID get_widget_resource_id(CardDefinitionBase card_definition)
    {
        // Null input gives null rather than throwing.
        if (card_definition == null)
        {
            return null;
        }

        // The three special definitions are checked first and return their dedicated ids.
        if (card_definition == m_card_currency_premium)
        {
            return m_resource_id_card_currency_premium;
        }

        if (card_definition == m_card_currency_soft)
        {
            return m_resource_id_card_currency_soft;
        }

        if (card_definition == m_card_mana_coin)
        {
            return m_resource_id_card_mana_coin;
        }

        // Definitions that are neither special nor external have no widget id and give null.
        CardDefinitionExternalBase external_def = card_definition as CardDefinitionExternalBase;
        if (external_def == null)
        {
            return null;
        }

        CardType card_type = external_def.CardType;
        CardRarity card_rarity = external_def.Rarity;

        Dictionary<CardRarity, ResourceID> type_ids = null;
        // Gives null when the type has no map (for example Invalid) or the rarity is not one of
        // the four listed.
        if (m_resource_ids.TryGetValue(card_type, out type_ids))
        {
            ResourceID resource_id = null;
            if (type_ids.TryGetValue(card_rarity, out resource_id))
            {
                return resource_id;
            }
        }

        return null;
    }

    //=========================================================================
    // Unity Specific
    //=========================================================================
    void Awake()
    {
        // The instance is registered first, so other code can reach it through
        // MonoBehaviourSingleton.
        MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance = this;

        // Twelve entries: three types times four rarities. A field left unassigned in the
        // inspector is stored as a null value, so that combination yields null.
        m_resource_ids = new Dictionary<CardType, Dictionary<CardRarity, ResourceID>>()
        {
            {
                CardType.Spell, new Dictionary<CardRarity, ResourceID>()
                {
                    { CardRarity.Common,    m_resource_id_card_spell_common     },
                    { CardRarity.Rare,      m_resource_id_card_spell_rare       },
                    { CardRarity.Epic,      m_resource_id_card_spell_epic       },
                    { CardRarity.Legendary, m_resource_id_card_spell_legendary  },
                }
            },
            {
                CardType.Tower, new Dictionary<CardRarity, ResourceID>()
                {
                    { CardRarity.Common,    m_resource_id_card_tower_common     },
                    { CardRarity.Rare,      m_resource_id_card_tower_rare       },
                    { CardRarity.Epic,      m_resource_id_card_tower_epic       },
                    { CardRarity.Legendary, m_resource_id_card_tower_legendary  },
                }
            },
            {
                CardType.Unit, new Dictionary<CardRarity, ResourceID>()
                {
                    { CardRarity.Common,    m_resource_id_card_unit_common      },
                    { CardRarity.Rare,      m_resource_id_card_unit_rare        },
                    { CardRarity.Epic,      m_resource_id_card_unit_epic        },
                    { CardRarity.Legendary, m_resource_id_card_unit_legendary   },
                }
            },
        };
    }
}
