/*
 * Adds static, argument-free notifications to the confirmation popup. Each one fires after the
 * base handler has run the stored callback and done any dismissal.
 */
using System;

public class PopupConfirmationPremium : PopupConfirmation
{
	#region Events & Delegates

	public static event Action	on_popup_confirmation_premium_confirm_event = null;
	public static event Action	on_popup_confirmation_premium_decline_event = null;

	#endregion



	#region Methods

	public override void on_confirm_click()
	{
		base.on_confirm_click();

		if (on_popup_confirmation_premium_confirm_event != null)
		{
			on_popup_confirmation_premium_confirm_event();
		}
	}

	public override void on_decline_click()
	{
		base.on_decline_click();

		if (on_popup_confirmation_premium_decline_event != null)
		{
			on_popup_confirmation_premium_decline_event();
		}
	}

	#endregion
}
