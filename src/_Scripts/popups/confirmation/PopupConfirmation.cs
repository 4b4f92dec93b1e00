/*
 * Shows a yes/no popup built on the generic message popup. The show overloads fold their arguments
 * into a PopupConfirmationSettings, fill in default button texts and sprites, and keep the confirm
 * and decline callbacks. They then hand the title, message and confirm text to the base show. The
 * button handlers run the stored callback and then dismiss: decline always dismisses, while
 * confirm dismisses only when configured to. Back navigation counts as a decline, and
 * on_dismiss_start drops both callbacks.
 */
using UnityEngine;

public class PopupConfirmation : PopupGenericMessage
{
	#region Sub-Classes & Enums

	#endregion



	#region Consts & Readonlys

	/// <summary>
	/// Starting values for the convenience show overloads. Null button texts become localized
	/// yes/no in show(settings), the confirm button gets the Red sprite and decline gets Green.
	/// </summary>
	public static readonly PopupConfirmationSettings DEFAULT_SETTINGS = new PopupConfirmationSettings()
	{
		Title = "DEFAULT_TITLE",
		Message = "DEFAULT_MESSAGE",
		TextConfirm = null,
		TextDecline = null,
		SpriteConfirm = ButtonSpriteType.Red,
		SpriteDecline = ButtonSpriteType.Green,
		OnConfirm = null,
		OnDecline = null,
		Source = UIShowSource.Untracked
	};

	#endregion



	#region Events & Delegates

	/// <summary>
	/// Both tracking events carry the title text and the first message label's text.
	/// </summary>
	public static event System.Action<string, string>	editor_on_popup_confirmation_confirm_event = null;
	public static event System.Action<string, string>	editor_on_popup_confirmation_decline_event = null;

	#endregion



	#region Properties

	public Transform ButtonConfirmTransform
	{
		get
		{
			return m_button_confirm != null ? m_button_confirm.transform : null;
		}
	}

	#endregion



	#region Fields

	/// <summary>
	/// When false, confirming leaves the popup open; declining dismisses either way.
	/// </summary>
	[SerializeField]
	private bool				m_dismiss_on_confirm = false;

	[SerializeField]
	private UIButton			m_button_confirm = null;
	[SerializeField]
	private UILabel[]			m_label_decline = null;
	[SerializeField]
	private UISprite			m_sprite_confirm = null;
	[SerializeField]
	private UISprite			m_sprite_decline = null;

	protected System.Action		m_on_confirm = null;
	protected System.Action		m_on_decline = null;

	#endregion



	#region Methods

	public void show(PopupConfirmationSettings settings)
	{
		if (m_sprite_confirm != null)
		{
			m_sprite_confirm.spriteName = get_sprite_name(settings.SpriteConfirm);
		}
		if (m_sprite_decline != null)
		{
			m_sprite_decline.spriteName = get_sprite_name(settings.SpriteDecline);
		}
		// Only null means use the localized default; an empty string is kept as given.
		if (settings.TextConfirm == null)
		{
			settings.TextConfirm = Localization.Get("LABEL_YES");
		}
		if (settings.TextDecline == null)
		{
			settings.TextDecline = Localization.Get("LABEL_NO");
		}
		UIHelper.set_text(m_label_decline, settings.TextDecline);

		m_on_confirm = settings.OnConfirm;
		m_on_decline = settings.OnDecline;

		// The confirm text reaches m_label_confirm through the base show. Null is passed as its
		// dismiss callback, so any earlier m_on_dismiss is replaced.
		show(settings.Title, settings.Message, settings.TextConfirm, null, settings.Source);
	}

	public void show(string title, string message, System.Action on_confirm, System.Action on_decline = null, UIShowSource source =
		UIShowSource.Untracked)
	{
		PopupConfirmationSettings settings = DEFAULT_SETTINGS;
		settings.Title = title;
		settings.Message = message;
		settings.OnConfirm = on_confirm;
		settings.OnDecline = on_decline;
		settings.Source = source;
		show(settings);
	}

	public void show(string title, string message, string text_confirm, string text_decline, System.Action on_confirm, System.Action on_decline = null, UIShowSource source = UIShowSource.Untracked)
	{
		PopupConfirmationSettings settings = DEFAULT_SETTINGS;
		settings.Title = title;
		settings.Message = message;
		settings.TextConfirm = text_confirm;
		settings.TextDecline = text_decline;
		settings.OnConfirm = on_confirm;
		settings.OnDecline = on_decline;
		settings.Source = source;
		show(settings);
	}

	public virtual void on_confirm_click()
	{
		if (m_on_confirm != null)
		{
			m_on_confirm();
		}

		if (m_dismiss_on_confirm)
		{
			dismiss();
		}

		// Editor Tracker
		if (m_label_title != null && m_label_message.Length > 0)
		{
			// Fires only in the editor and only with subscribers; the check above keeps an empty
			// message array from being indexed.
			if (Application.isEditor && editor_on_popup_confirmation_confirm_event != null)
			{
				editor_on_popup_confirmation_confirm_event(m_label_title.text, m_label_message[0].text);
			}
		}
	}

	public virtual void on_decline_click()
	{
		if (m_on_decline != null)
		{
			m_on_decline();
		}
		dismiss();

		// Editor Tracker
		if (m_label_title != null && m_label_message.Length > 0)
		{
			if (Application.isEditor && editor_on_popup_confirmation_decline_event != null)
			{
				editor_on_popup_confirmation_decline_event(m_label_title.text, m_label_message[0].text);
			}
		}
	}

	/// <summary>
	/// Back navigation that the base accepts is handled exactly like pressing decline, so the
	/// decline callback runs and the popup dismisses.
	/// </summary>
	public override bool navigate_backwards()
	{
		if (base.navigate_backwards())
		{
			on_decline_click();
			return true;
		}
		return false;
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		// Once dismissal starts, a later button press finds no callback to run.
		m_on_confirm = null;
		m_on_decline = null;
	}

	/// <summary>
	/// Maps a button colour to an atlas sprite name, and any value without a case yields an empty
	/// string. For example, DEFAULT_SETTINGS gives the confirm sprite Red's name and the decline
	/// sprite Green's.
	/// </summary>
	public static string get_sprite_name(ButtonSpriteType type)
	{
		switch (type)
		{
			case ButtonSpriteType.Red:		return "Button31";
			case ButtonSpriteType.Yellow:	return "Button22";
			case ButtonSpriteType.Green:	return "Button12";
		}
		return string.Empty;
	}

	#endregion
}
