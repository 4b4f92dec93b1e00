/*
 * Lists the language settings held in UIManager in a scrollable popup. Clicking one sets
 * UIManager.Language to that setting's ID and closes the popup.
 */
using UnityEngine;

public class PopupLanguageSelection : PopupScrollable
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
	private UIScrollableGrid	m_scrollable_grid = null;

	#endregion



	#region Methods

	protected override void on_show_start()
	{
		base.on_show_start();

		fetch_data();
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		WidgetScrollableSettingLanguage.on_language_clicked_event += on_language_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		WidgetScrollableSettingLanguage.on_language_clicked_event -= on_language_clicked_listener;
	}

	protected override void fetch_data()
	{
		// The data is already held locally, so it is passed on at once rather than fetched.
		on_data_available(UIManager.s_language_settings);
	}

	private void on_language_clicked_listener(SettingLanguage setting)
	{
		// The click event is static, so clicks are ignored unless this popup is showing.
		if (!IsShowing)
		{
			return;
		}

		UIManager.Language = setting.ID;
		dismiss();
	}

	protected override void Awake()
	{
		base.Awake();

		m_scrollable_grid.setup();
	}

	#endregion
}
