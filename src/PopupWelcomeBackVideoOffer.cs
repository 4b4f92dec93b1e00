using UnityEngine;

/// <summary>
/// Offers a returning player a reward for watching a video (the shop info's welcome back video offer). Shown once per
/// offer, from PopupManager's pending popups, while a main screen shows and no tutorial runs; watching it plays the video
/// (ProductVideoOfferBase.purchase), and the reward comes as an external offer.
/// </summary>
public class PopupWelcomeBackVideoOffer : PopupBase
{
	#region Fields
	[SerializeField]
	private WidgetProductVideoOffer m_widget_offer;

	private static ProductVideoOfferBase s_shown_product;

	private ProductVideoOfferBase m_product;
	#endregion

	#region Public
	public static bool show_if_pending()
	{
		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return false;
		}

		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}

		ProductVideoOfferBase product = MonoBehaviourSingleton<ProductManager>.Instance.get_available_product_welcome_back_video_offer();
		if (product == null || product == s_shown_product)
		{
			return false;
		}

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupWelcomeBackVideoOffer>().show(product);
		return true;
	}

	public void show(ProductVideoOfferBase product)
	{
		if (product == null)
		{
			return;
		}

		m_product = product;
		s_shown_product = product;
		show();
	}

	/// <summary>Plays the offer's video.</summary>
	public void on_watch_click()
	{
		ProductVideoOfferBase product = m_product;
		dismiss();
		if (product != null && !product.IsComplete)
		{
			product.purchase(ProductSource.Interstitial);
		}
	}
	#endregion

	#region Protected
	protected override void on_show_start()
	{
		base.on_show_start();
		if (m_widget_offer != null)
		{
			m_widget_offer.populate(m_product);
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		m_product = null;
	}
	#endregion
}
