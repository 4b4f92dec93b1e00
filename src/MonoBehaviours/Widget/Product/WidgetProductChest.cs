/*
 * Chest shop widget: it renames the attached chest visual, shows the chest's arena level, and on
 * click opens the chest product popup. populate and refresh hide the widget when the data is not a
 * ProductChest.
 */
using UnityEngine;
using System.Linq;

public class WidgetProductChest : WidgetProductBase
{
    [SerializeField] protected UILabel m_label_arena_name;

    public string ConfirmDescription { get { return string.Empty; } }
    public override UIShowSource ProductShowSource { get { return UIShowSource.Untracked; } }
    public ProductChest Product { get { return Data as ProductChest; } }

    public override bool is_product_valid(ProductBase product)
    {
        return product is ProductChest;
    }

    public override void localize_strings()
    {
        base.localize_strings();
        if (m_label_arena_name != null)
        {
            ProductChest product = Product;
            // FirstOrDefault picks the first arena whose ID equals the chest's arena.
            Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == product.Chest.Arena);
            m_label_arena_name.text = arena.DisplayArenaLevel;
        }
    }

    public override void populate(object data)
    {
        base.populate(data);
        if (m_game_object != null)
        {
            // m_game_object is the visual attached by base.populate; it gets the fixed name
            // "Chest" for any chest product.
            m_game_object.name = "Chest";
        }

        ProductChest product = data as ProductChest;
        if (product == null)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }
        // base.populate has already localized through refresh; this repeats it after the visual is
        // renamed.
        localize_strings();
    }

    public override void refresh()
    {
        base.refresh();
        if (Product == null)
        {
            NGUITools.SetActive(gameObject, false);
        }
    }

    public override void on_purchase_click()
    {
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupProductChest>().show(Product);
    }

    protected override void confirm_purchase(PlayerResourceChangeData price)
    {
        // The price argument is unused; the popup shows the product name and an empty description.
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmationPremium>().show(Product.DisplayName, ConfirmDescription, purchase, null, ProductShowSource);
    }
}
