/*
 * Clan creation form. Each time it is enabled it clears the inputs, picks a random emblem, resets
 * the type, trophy and region settings and shows the soft currency cost, which is read from an AB
 * variable. on_create_click checks the name and region data, and a currency shortfall goes through
 * the not-enough-currency popup, whose callback then creates the clan. create passes the form
 * values to ClanManager, whose events reset the form on success or write a profanity error into
 * the offending field.
 */
using UnityEngine;

public class WidgetClanCreate : ResourceBase {
    const string KEY_DESCRIPTION = "description";
    const string KEY_NAME = "name";

    /// <summary>
    /// Static and rebuilt in every Awake, so all instances share the most recently read cost.
    /// </summary>
    static PlayerResourceChangeData s_cost = null;
    static string s_cost_display = string.Empty;

    [SerializeField] private UIButton m_button_create_clan;
    [SerializeField] private UIInput m_input_clan_name;
    [SerializeField] private UIInput m_input_description;
    [SerializeField] private UILabel m_label_cost;
    [SerializeField] private WidgetClanSettingEmblem m_widget_setting_emblem;
    [SerializeField] private WidgetClanSettingRegion m_widget_setting_region;
    [SerializeField] private WidgetClanSettingTrophy m_widget_setting_trophy;
    [SerializeField] private WidgetClanSettingType m_widget_setting_type;

    private UIBase m_ui_parent;

    public override void localize_strings() {
        base.localize_strings();

        m_input_clan_name.defaultText = Localization.Get("PHRASE_TYPE_IN_YOUR_CLAN_NAME");
        m_input_clan_name.apply_inactive_color();
    }

    /// <summary>
    /// The name is checked first, with an error flyoff; missing region data returns silently; the
    /// currency cost is checked last.
    /// </summary>
    public void on_create_click() {
        if (!is_clan_name_valid()) {
            UIBase.show_error_flyoff(UIParent, Localization.Get("DESCRIPTION_CLAN_NAME_REQUIRED"));
            return;
        }

		if (!MonoBehaviourSingleton<ClanManager>.Instance.IsClanRegionDataLoaded) {
			return;
    	}  

		if (!MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(s_cost)) {
			// The popup's callback calls create, so creation can still go ahead from the popup.
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().show(s_cost, PlayerResourceSource.Invalid, null, UIShowSource.Untracked, () => {
                create();
            });
			return;
		}

		create();
    }

    /// <summary>
    /// Found on first use and cached; if no parent is found, the lookup runs again on later calls.
    /// </summary>
    private UIBase UIParent {
        get {
            if (m_ui_parent == null) {
                m_ui_parent = GetComponentInParent<UIBase>();
            }

            return m_ui_parent;
        }
    }

    private void refresh_button() {
        m_button_create_clan.IsAvailable = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(s_cost);
    }

    private void Awake() {
        s_cost = new PlayerResourceChangeData(PlayerResourceType.CurrencySoft, ABVariables.CLANS_CREATION_SOFT_CURRENCY_COST.Value);
        s_cost_display = s_cost.Amount.ToString();
        refresh_button();
    }

    /// <summary>
    /// Sets up the form each time it becomes visible, then listens for creation results until it is
    /// disabled.
    /// </summary>
    private void OnEnable() {
        m_label_cost.text = s_cost_display;
        reset();
        refresh_button();
        localize_strings();
        ClanManager.on_clan_create_failed_event += on_clan_create_failed_listener;
        ClanManager.on_clan_created_event += on_clan_created_listener;
    }

    private void OnDisable() {
        ClanManager.on_clan_create_failed_event -= on_clan_create_failed_listener;
        ClanManager.on_clan_created_event -= on_clan_created_listener;
    }

    private bool is_clan_name_valid() {
        return !GameHelperTacticz.is_null_or_white_space(m_input_clan_name.value);
    }

    /// <summary>
    /// Only PROFANE_TEXT is handled: the server's message replaces the text of the named field,
    /// description or name, and a matching flyoff is shown. Other errors and field names are
    /// ignored here.
    /// </summary>
    private void on_clan_create_failed_listener(RESTfulServerCallBase.ErrorCode error_code, string error_message, string field_name) {        
        if (error_code != RESTfulServerCallBase.ErrorCode.PROFANE_TEXT) {
            return;
        }

        if (field_name == KEY_DESCRIPTION) {
            m_input_description.value = error_message;
            MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_INVALID_DESCRIPTION"));
        }
        else if (field_name == KEY_NAME) {
            m_input_clan_name.value = error_message;
            MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_INVALID_NAME"));
        }
    }

    private void on_clan_created_listener(bool success, Clan clan) {
        if (success) {
            reset();
        }
    }

    private void reset() {
        m_input_clan_name.value = string.Empty;
        m_input_description.value = string.Empty;

        // Random.Range with int arguments excludes the upper bound, so i is a valid emblem index.
        int i = Random.Range(0, MonoBehaviourSingleton<ClanManager>.Instance.ClanEmblems.Length);
        m_widget_setting_emblem.set_value(MonoBehaviourSingleton<ClanManager>.Instance.ClanEmblems[i]);
        m_widget_setting_type.reset();
        m_widget_setting_trophy.reset();
        m_widget_setting_region.reset();
    }

    private void create() {
        MonoBehaviourSingleton<ClanManager>.Instance.create_clan(
            m_input_clan_name.value,
            m_input_description.value,
            m_widget_setting_emblem.Value,
            m_widget_setting_type.Value,
            m_widget_setting_trophy.Value,
            m_widget_setting_region.Value
        );
    }
}
