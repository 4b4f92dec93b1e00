/*
 * Shows a soft-currency external offer as an amount, a display name and an attached visual. On
 * confirm, it plays resource flyoffs from that visual and then dismisses the enclosing popup.
 * populate must run before on_confirm, because on_confirm reads the stored offer and the anchor
 * that populate filled.
 */
using UnityEngine;

/// <summary>
/// Displays the PlayerCurrencySoft a player will receive from an External Offer.
/// </summary>
public class WidgetOfferPlayerCurrencySoft : WidgetOfferBase
{
    [SerializeField] UILabel m_label_amount;
    [SerializeField] UILabel m_label_display_name;
    [SerializeField] Transform m_anchor_visual;
    [SerializeField] Vector3 m_scale_visual = MathHelper.VECTOR3_ONE;

    private ExternalOfferCurrencySoft m_offer;

    public void populate(ExternalOfferCurrencySoft offer)
    {
        NGUITools.SetActive(this, true);

        m_offer = offer;
        // The display name and visual come from the product manager's video soft-currency target,
        // not from the offer; only the amount is read from the offer.
        ProductStandardCurrencySoft product = MonoBehaviourSingleton<ProductManager>.Instance.ProductVideoCurrencySoftTarget;
        m_label_amount.text = StringDefinitions.double_to_string(offer.ChangeData.Amount);
        m_label_display_name.text = product.DisplayName;

        GameObject game_object = UIHelper.attach_widget(product.WidgetID, m_anchor_visual);
        game_object.transform.localScale = m_scale_visual;
    }

    public override void on_confirm()
    {
        PopupBase popup = NGUITools.FindInParents<PopupBase>(gameObject);
        // Popup input stays disabled from here until the delayed dismiss; nothing in this method
        // turns it back on.
        popup.disable_input(this);

        // The returned value is the wait time handed to wait_to_call, so the popup closes only
        // after the flyoffs have played.
        float wait_time = MonoBehaviourSingleton<FlyoffManager>.Instance.show_resource_flyoffs<FlyoffPopupCurrencySoft00>(m_offer.ChangeData.Amount, 0.0f, m_anchor_visual, false, true);

        // This has to be delayed until the flyoff finishes.
        GameHelper.wait_to_call(this, delegate () {
            popup.dismiss();
        }, wait_time);
    }
}
