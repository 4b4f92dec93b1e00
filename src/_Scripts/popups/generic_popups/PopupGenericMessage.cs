/*
 * Shows a title, a message and one confirm button. It keeps an optional callback that
 * on_dismiss_start runs once and then clears.
 */
using UnityEngine;

public class PopupGenericMessage : PopupBase
{
	#region Sub-Classes & Enums

	#endregion



	#region Consts & Readonlys

	#endregion



	#region Events & Delegates

	#endregion



	#region Properties

	#endregion



	#region Fields

	[SerializeField]
	protected UILabel				m_label_title = null;
	[SerializeField]
	protected UILabel[]				m_label_message = null;
	[SerializeField]
	protected UILabel[]				m_label_confirm = null;

	protected System.Action			m_on_dismiss = null;

	#endregion



	#region Methods

	public void show(string title, string message, System.Action on_dismiss = null, UIShowSource source = UIShowSource.Untracked)
	{
		show(title, message, null, on_dismiss, source);
	}

	public void show(string title, string message, string text_confirm, System.Action on_dismiss = null, UIShowSource source = UIShowSource.Untracked)
	{
		show(source);
		m_on_dismiss = on_dismiss;

		// A null or empty title leaves the label's current text in place.
		if (m_label_title != null && !string.IsNullOrEmpty(title))
		{
			m_label_title.text = title;
		}
		if (m_label_message != null)
		{
			// Message labels are hidden when the message is null or empty.
			NGUITools.SetActive(m_label_message, !string.IsNullOrEmpty(message));
			UIHelper.set_text(m_label_message, message);
		}
		if (m_label_confirm != null)
		{
			// Null means the localized OK text; the confirm labels are only touched when the array
			// is assigned.
			if (text_confirm == null)
			{
				text_confirm = Localization.Get("LABEL_OK");
			}
			UIHelper.set_text(m_label_confirm, text_confirm);
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		// Cleared after the call so a second dismissal does not run it again.
		if (m_on_dismiss != null)
		{
			m_on_dismiss();
			m_on_dismiss = null;
		}
	}

	#endregion
}
