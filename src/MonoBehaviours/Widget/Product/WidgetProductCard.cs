/*
 * Card shop widget. On top of the base display, it puts the card into a card slot and tints the
 * background and side sprites with a per-rarity gradient set in the inspector. refresh toggles the
 * maxed, new, price and sold-out badges from the product's stock and the player's card inventory.
 * It reruns when the card inventory finishes updating, when the matching card's inventory changes,
 * or when a purchase prediction is raised for this product. A click either shows a max-copies
 * error or opens the card product popup.
 */
using UnityEngine;
using System;

public class WidgetProductCard : WidgetProductBase
{
    /// <summary>
    /// Colors for one rarity; populate uses the first entry whose rarity matches the card.
    /// </summary>
    [Serializable]
    private class RarityGradient
    {
        // Stuff that applies to the sprites:

        [SerializeField] public CardRarity m_rarity = CardRarity.Invalid;
        [SerializeField] public Color m_color_bottom = Color.white;
        [SerializeField] public Color m_color_top = Color.white;
        [SerializeField] public Color m_color_sides_bottom = Color.white;
        [SerializeField] public Color m_color_sides_top = Color.white;
        [SerializeField] public Color m_color_bottom_edge = Color.white;
    }

    // Stuff that relates to the rarity backgrounds for the Card Pack store offer.
    [SerializeField] RarityGradient[] m_rarity_gradients;
    [SerializeField] UISprite m_sprite_background;
    [SerializeField] UISprite m_sprite_edge_left;
    [SerializeField] UISprite m_sprite_edge_right;
    [SerializeField] UISprite m_sprite_edge_bottom;

    [SerializeField] WidgetCardSlotInventory m_card_slot;
    [SerializeField] GameObject m_display_maxed;
    [SerializeField] GameObject m_display_new;
    [SerializeField] GameObject m_display_price;
    [SerializeField] GameObject m_display_sold_out;

    /// <summary>
    /// Empty, so the confirmation popup has the product name as title and no description text.
    /// </summary>
    public string ConfirmDescription { get { return string.Empty; } }
    public override UIShowSource ProductShowSource { get { return UIShowSource.Untracked; } }
    public ProductCard Product { get { return Data as ProductCard; } }

    public override bool is_product_valid(ProductBase product)
    {
        return product is ProductCard;
    }

    public override void localize_strings()
    {
        base.localize_strings();
        m_card_slot.localize_strings();
    }

    public override void populate(object data)
    {
        // base.populate hides the widget for non-product data and already runs this class's
        // refresh before the card slot is set, so refresh runs again below once the slot holds the
        // card.
        base.populate(data);

        ProductCard product = data as ProductCard;
        // The widget is also hidden when the data is a product but not a card, or when the slot
        // rejects the card.
        if (product == null || !m_card_slot.set_card(product.CardReference, false))
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }
        refresh();

        // Determine if the rarity gradient should be applied.
        CardRarity rarity = product.CardDefinition.Rarity;
        // Array.Find returns the first matching entry or null; with no match the gradient flags
        // are turned off on all three sprites.
        RarityGradient gradient = Array.Find(m_rarity_gradients, x => x.m_rarity == rarity);
        // The bottom edge has no gradient flag; it only takes the solid bottom-edge color when a
        // match exists.
        m_sprite_background.applyGradient = gradient != null;
        m_sprite_edge_left.applyGradient = m_sprite_background.applyGradient;
        m_sprite_edge_right.applyGradient = m_sprite_background.applyGradient;

        // Apply gradient color stuff.
        if (m_sprite_background.applyGradient)
        {
            m_sprite_background.gradientBottom = gradient.m_color_bottom;
            m_sprite_background.gradientTop = gradient.m_color_top;
            m_sprite_edge_left.gradientBottom = gradient.m_color_sides_bottom;
            m_sprite_edge_left.gradientTop = gradient.m_color_sides_top;
            m_sprite_edge_right.gradientBottom = gradient.m_color_sides_bottom;
            m_sprite_edge_right.gradientTop = gradient.m_color_sides_top;
            m_sprite_edge_bottom.color = gradient.m_color_bottom_edge;
        }
    }

    public override void refresh()
    {
        base.refresh();

        if (Product == null)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }
        ProductCard product = Product;
        CardInventory inventory;
        // A card the player does not own has no inventory entry and counts as not maxed; the out
        // inventory is not used here.
        bool has_max_cards = has_max_allowed_cards(product, out inventory);
        // Sold out means stock of exactly zero; the maxed badge takes priority over both the new
        // and sold-out badges.
        bool is_sold_out = product.Inventory == 0;
        // E.g. stock 0 and not maxed shows only the sold-out badge and hides price and slot
        // controller; stock 3 and maxed shows only the maxed badge.
        bool can_purchase = !is_sold_out && !has_max_cards;

        NGUITools.SetActive(m_display_maxed, has_max_cards);
        NGUITools.SetActive(m_display_new, product.IsNewlyAvailable && !has_max_cards);
        NGUITools.SetActive(m_display_price, can_purchase);
        NGUITools.SetActive(m_display_sold_out, is_sold_out && !has_max_cards);
        NGUITools.SetActive(m_card_slot.Controller, can_purchase);
    }

    public override void on_purchase_click()
    {
        // Checked again at click time instead of relying on the last refresh, so this path does
        // not open the popup for a maxed card.
        if (has_max_allowed_cards(Product))
        {
            UIBase.show_error_flyoff(m_parent_ui, Localization.Get("DESCRIPTION_MAX_CARD_COPIES"));
            return;
        }
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupProductCard>().show(Product);
    }

    protected override void confirm_purchase(PlayerResourceChangeData price)
    {
        // Ignores the price argument; the title is the product name and the description is empty.
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmationPremium>().show(Product.DisplayName, ConfirmDescription, purchase, null, ProductShowSource);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        CardManager.on_card_inventory_update_finished_event += on_card_inventory_update_finished_listener;
        CardInventory.on_inventory_updated_event += on_inventory_updated_listener;
        ProductCard.on_shop_card_purchase_prediction_event += on_shop_card_purchase_prediction_listener;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CardManager.on_card_inventory_update_finished_event -= on_card_inventory_update_finished_listener;
        CardInventory.on_inventory_updated_event -= on_inventory_updated_listener;
        ProductCard.on_shop_card_purchase_prediction_event -= on_shop_card_purchase_prediction_listener;
    }

    private void on_card_inventory_update_finished_listener(int num_new_cards)
    {
        refresh();
    }

    private void on_inventory_updated_listener(CardInventory card_inventory)
    {
        if (Product == null || Product.CardDefinition == null)
        {
            return;
        }
        // Matches on BaseID, the same key used to look up the inventory in has_max_allowed_cards.
        if (Product.CardDefinition.BaseID == card_inventory.ID)
        {
            refresh();
        }
    }

    private void on_shop_card_purchase_prediction_listener(ProductCard product)
    {
        // Only a prediction for this widget's own product triggers a refresh.
        if (product != Product)
        {
            return;
        }
        refresh();
    }

    private static bool has_max_allowed_cards(ProductCard product)
    {
        CardInventory inventory;
        return has_max_allowed_cards(product, out inventory);
    }

    private static bool has_max_allowed_cards(ProductCard product, out CardInventory inventory)
    {
        bool has_max_cards = false;
        // The inventory dictionary is keyed by BaseID; a missing key leaves inventory at its
        // default and the result false.
        if (Main.CardManager.Inventory.TryGetValue(product.CardDefinition.BaseID, out inventory))
        {
            has_max_cards = inventory.has_max_allowed_cards();
        }
        return has_max_cards;
    }
}
