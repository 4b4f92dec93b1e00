/*
 * Edits an existing clan's description, emblem, type, required trophies and region. show records
 * the clan as the baseline and fills the widgets, and the save button stays disabled until
 * recalculate_dirty finds a value that differs from it. Region data may still be loading; if so,
 * the region widget is disabled until a one-shot listener fills it. Saving waits for the edit
 * response, which closes the popup on success or restores server text for a profane description.
 */
using UnityEngine;

public class PopupClanSettings : PopupBase
{
	#region Sub-Classes & Enums

	#endregion



	#region Consts & Readonlys

	/// <summary>
	/// Matched against the field name in an edit response to tell whether a profane-text error is
	/// about the description.
	/// </summary>
	private const string KEY_DESCRIPTION = "description";
	/// <summary>
	/// Used here only to format the placeholder text.
	/// </summary>
	private const int MAX_CHARACTERS_DESCRIPTION = 140;

	#endregion



	#region Events & Delegates

	#endregion



	#region Properties

	#endregion



	#region Fields

	[SerializeField]
	private UIButton					m_button_save = null;
	[SerializeField]
	private UIInput						m_input_description = null;
	[SerializeField]
	private UILabel						m_label_clan_name = null;
	[SerializeField]
	private WidgetClanSettingEmblem		m_widget_setting_emblem = null;
	[SerializeField]
	private WidgetClanSettingRegion		m_widget_setting_region = null;
	[SerializeField]
	private WidgetClanSettingTrophy		m_widget_setting_trophy = null;
	[SerializeField]
	private WidgetClanSettingType		m_widget_setting_type = null;

	private Clan						m_clan_init = null;

	#endregion



	#region Methods

	public override void localize_strings()
	{
		base.localize_strings();

		m_input_description.defaultText = Localization.Format("PHRASE_DESCRIPTION_CHARACTERS_MAX", MAX_CHARACTERS_DESCRIPTION);
		m_input_description.apply_inactive_color();
	}

	public void show(Clan clan)
	{
		// A null or invalid clan is ignored, and the popup is not shown.
		if (clan == null || !clan.IsValid)
		{
			return;
		}

		m_clan_init = clan;
		m_label_clan_name.text = clan.ClanName;
		m_widget_setting_emblem.set_value(clan.ClanEmblem);
		m_input_description.value = clan.ClanDescription;
		m_widget_setting_type.Value = clan.ClanType;
		m_widget_setting_trophy.Value = clan.ClanRequiredTrophies;
		if (MonoBehaviourSingleton<ClanManager>.Instance.load_clan_locations())
		{
			m_widget_setting_region.set_value(clan.ClanRegion);
		}
		else
		{
			m_widget_setting_region.set_enabled(false);
			// Subscribed here rather than in add_listeners, so it stays in place until the regions
			// load, even across dismissal; the listener removes itself.
			ClanManager.on_clan_regions_loaded_event += on_clan_regions_loaded_listener;
		}
		m_button_save.isEnabled = false;
		show();
	}

	public void on_save_click()
	{
		// Saving is refused while regions are unloaded, because the region widget has not yet been
		// set from the clan.
		if (!MonoBehaviourSingleton<ClanManager>.Instance.IsClanRegionDataLoaded)
		{
			return;
		}

		start_waiting_for_response();
		MonoBehaviourSingleton<ClanManager>.Instance.edit_clan(m_input_description.value,
						m_widget_setting_emblem.Value,
						m_widget_setting_type.Value,
						m_widget_setting_trophy.Value,
						m_widget_setting_region.Value);
	}

	public void recalculate_dirty()
	{
		if (!IsShowing)
		{
			return;
		}

		// Compares by ID, except for description and trophies. For example, raising trophies from
		// 1000 to 1200 enables save, and setting it back to 1000 with nothing else changed
		// disables it again.
		m_button_save.isEnabled = m_input_description.value != m_clan_init.ClanDescription
				|| m_widget_setting_emblem.Value.ID != m_clan_init.ClanEmblem.ID
				|| m_widget_setting_region.Value.ID != m_clan_init.ClanRegion.ID
				|| m_widget_setting_trophy.Value != m_clan_init.ClanRequiredTrophies
				|| m_widget_setting_type.Value.ID != m_clan_init.ClanType.ID;
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		ClanManager.on_clan_edit_response_event += on_clan_edit_response_listener;

		m_widget_setting_emblem.on_choose_event += recalculate_dirty;
		m_widget_setting_region.on_choose_event += recalculate_dirty;
		m_widget_setting_trophy.on_choose_event += recalculate_dirty;
		m_widget_setting_type.on_choose_event += recalculate_dirty;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		ClanManager.on_clan_edit_response_event -= on_clan_edit_response_listener;

		m_widget_setting_emblem.on_choose_event -= recalculate_dirty;
		m_widget_setting_region.on_choose_event -= recalculate_dirty;
		m_widget_setting_trophy.on_choose_event -= recalculate_dirty;
		m_widget_setting_type.on_choose_event -= recalculate_dirty;
	}

	private void on_clan_regions_loaded_listener()
	{
		ClanManager.on_clan_regions_loaded_event -= on_clan_regions_loaded_listener;
		m_widget_setting_region.set_value(m_clan_init.ClanRegion);
		m_widget_setting_region.set_enabled(true);
	}

	private void on_clan_edit_response_listener(RESTfulServerCallBase.ErrorCode error_code, string error_message, string field_name)
	{
		if (!IsShowing)
		{
			return;
		}

		bool success = error_code == RESTfulServerCallBase.ErrorCode.None;
		stop_waiting_for_response(success);

		if (success)
		{
			dismiss();
		}
		else if (error_code == RESTfulServerCallBase.ErrorCode.PROFANE_TEXT && field_name == KEY_DESCRIPTION)
		{
			// Only a profane description is handled this way: the server's text replaces the
			// input. Other errors just end the waiting state.
			m_input_description.value = error_message;
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_INVALID_DESCRIPTION"));
		}
	}

	#endregion
}
