/*
 * Base for popups built on UIBase. On show it sets the back button, calls the registered show
 * callback, and enables the faded background. On dismiss it stops particles and disables that
 * background. Completion raises static show and dismiss events. A popup can dismiss itself when a
 * press is released outside it, and it offers a purchase confirmation flow that calls purchase on
 * confirm.
 */
using System;
using UnityEngine;

public abstract class PopupBase : UIBase
{
	public static event Action<PopupBase> on_popup_show_event = null;
	public static event Action<PopupBase> on_popup_dismiss_event = null;

	[SerializeField] protected UIButton m_button_back;
	[SerializeField] protected bool m_dismiss_if_clicked_outside;
	[SerializeField] protected FadedBackgroundType m_faded_background_type = FadedBackgroundType._2D;

	public FadedBackgroundType FadedBackgroundType
	{
		get	{ return m_faded_background_type; }
	}

	private Transform m_transform;

	/// <summary>
	/// A single static slot shared by every popup; register_on_show replaces any earlier callback.
	/// </summary>
	private static Action<PopupBase> on_show_start_callback = null;

	public static void register_on_show(Action<PopupBase> callback)
	{
		on_show_start_callback = callback;
	}

	public void dismiss_all()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.dismiss_all();
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		UICamera.onPress += on_ui_press_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		UICamera.onPress -= on_ui_press_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		// Whether the back button shows depends on PopupManager.is_any_active, with this popup
		// passed in.
		NGUITools.SetActive(m_button_back, MonoBehaviourSingleton<PopupManager>.Instance.is_any_active(true, this));
		
		// Called without checking for null, so a callback must be registered before the first
		// popup shows.
		on_show_start_callback(this);

		MonoBehaviourSingleton<UIManager>.Instance.enable_faded_background(this, FadedBackgroundType);
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		UIHelper.stop_particles(m_particle_systems, true);

		MonoBehaviourSingleton<UIManager>.Instance.disable_faded_background(this, FadedBackgroundType);
    }

	protected sealed override void on_show_complete()
	{
		if (on_popup_show_event != null)
			on_popup_show_event(this);
	}

	protected sealed override void on_dismiss_complete()
	{
		base.on_dismiss_complete();

		if (on_popup_dismiss_event != null)
			on_popup_dismiss_event(this);
	}

	/// <summary>
	/// Only PopupManager may make tombstone requests for a popup.
	/// </summary>
	protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
	{
		return requester is PopupManager;
	}

	protected virtual void purchase() {}

	/// <summary>
	/// Dismisses this popup before the confirmation opens. Premium-currency prices use
	/// PopupConfirmationPremium and other prices use PopupConfirmation; both receive purchase as
	/// the confirm action.
	/// </summary>
	protected virtual void confirm_purchase(string product, PlayerResourceChangeData price, UIShowSource source)
	{
		dismiss();

		string desc = Localization.Format("DESCRIPTION_CONFIRM_PURCHASE", product, StringDefinitions.build_string(price, 0, 2, true));

		if (price.PlayerResourceType == PlayerResourceType.CurrencyPremium)
		{
			PopupConfirmationPremium popup_purchase_confirmation = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmationPremium>();
			popup_purchase_confirmation.show(
				Localization.Get("TITLE_PURCHASE"),
				desc,
				purchase,
				null,
				source);
		}
		else
		{
			PopupConfirmation popup_purchase_confirmation = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmation>();
			popup_purchase_confirmation.show(
				Localization.Get("TITLE_PURCHASE"),
				desc,
				purchase,
				null,
				source);
		}
	}

	/// <summary>
	/// Acts on release, not on press. Releasing on any object outside this popup's transform
	/// hierarchy dismisses it, but only when m_dismiss_if_clicked_outside is set.
	/// </summary>
	protected virtual void on_ui_press_listener(GameObject game_object, bool is_pressed)
	{
		if (!IsShowing || !m_dismiss_if_clicked_outside || is_pressed)
			return;

		if (!game_object.transform.IsChildOf(m_transform))
			dismiss();
	}

	protected override void Awake()
	{
		base.Awake();

		// Caches the transform for the IsChildOf test in on_ui_press_listener.
		m_transform = transform;
	}
}
