using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Singleton that manages all of the different UI and user input interactions.
/// </summary>
public class UIManager : MonoBehaviourSingleton<UIManager>
{
	/// <summary>
	/// These lazily created instances are static, so they outlive this manager's own lifetime until
	/// Unity destroys them.
	/// </summary>
	private static DebugMenu s_debug_menu = null;
	private static HUDBottom s_hud_bottom = null;
	private static HUDTop s_hud_top = null;
	private static Toaster s_toaster = null;

	/// <summary>
	/// This is static and gates both load_language and OnLocalize.
	/// </summary>
	private static bool s_is_language_loaded = false;

	/// <summary>
	/// This stays null until Awake runs.
	/// </summary>
	public static SettingLanguage[] s_language_settings = null;

	#region Exposed to Inspector
	/// <summary>
	/// How often UI elements should refresh themselves about their data source.
	/// To be used whenever possible instead of using WaitForSeconds for consistency through the codebase.
	/// </summary>
	public const float UI_REFRESH_RATE = 0.1f;

	/// <summary>
	/// How long (in seconds) until a Timer's visible interval should expire.
	/// </summary>
	public const float TIME_OUT_INTERVAL = 5.0f;

	/// <summary>
	/// How often we should poll for a status instead of calling WaitForSeconds in a loop.
	/// </summary>
	public static readonly YieldInstruction WAIT_FOR_TIMER = new WaitForSeconds(TIMER_POLL_RATE);
	/// <summary>
	/// This is a const, so its value is fixed at compile time. WAIT_FOR_TIMER above can use it even
	/// though it is declared later.
	/// </summary>
	public const float TIMER_POLL_RATE = 0.5f;

	/// <summary>
	/// Adding more precision when we need it by polling more frequently.
	/// </summary>
	public static readonly YieldInstruction WAIT_FOR_TIMER_PRECISE = new WaitForSeconds(TIMER_POLL_RATE_PRECISE);
	public const float TIMER_POLL_RATE_PRECISE = 0.1f;

	/// <summary>
	/// To be used whenever possible instead of using WaitForSeconds for consistency through the codebase.
	/// </summary>
	public static readonly YieldInstruction WAIT_FOR_UI_REFRESH = new WaitForSeconds(UI_REFRESH_RATE);

	/// <summary>
	/// When UI elements use dynamic render queues they'll assume this value as a starting point and their own
	/// 'render_queue_offset' value as the final queue of each member of the root game object.
	/// Here: <c>m_renderQueue = STARTING_RENDER_QUEUE + loop_variable + render_queue_offset;</c>
	/// </summary>
	public const int STARTING_RENDER_QUEUE = 3000;

	/// <summary>
	/// Used to determine whether a friend or an adversary should use the Facebook icon.
	/// </summary>
	private const string ICON_FACEBOOK = "IconFacebook";

	/// <summary>
	/// Used to determine whether a friend or an adversary should use the Game Center icon.
	/// </summary>
	private const string ICON_GAME_CENTER = "";

	/// <summary>
	/// Used to determine whether a friend or an adversary should use the Google Play icon.
	/// </summary>
	private const string ICON_GOOGLE_PLAY = "IconGooglePlay";

	/// <summary>
	/// Used to store/retrieve the user-selected language via PlayerSettings.
	/// </summary>
	private const string SAVE_KEY_LANGUAGE = "UIManager::Language";

	[SerializeField]
	private Transform m_board_ui_root;                      // Handles 3D UI elements.
	[SerializeField]
	private Camera m_camera_2D;                             // Renders 2D UI elements.
	[SerializeField]
	private Camera m_camera_3D;                             // Renders 3D UI element drops.
	[SerializeField]
	private int m_chest_card_flyoff_limit = 10;				// 10 should typically only be hit by chests at end of tutorials.
	[SerializeField]
	private bool m_chest_card_flyoff_tutorials_only = true;	// Don't necessarily need all chest opens to be web requests to reward cards.

	[SerializeField]
	private GameObject m_display_waiting_spinner;   // Whether or not to display waiting spinner.

	[SerializeField]
	private Transform m_hud_root;                   // Root to parent HUD elements to.

	// Debug widgets for reporting errors.
	[SerializeField]
	private GameObject m_error_display;
	[SerializeField]
	private UIButton m_error_button;
	[SerializeField]
	private UILabel m_error_label;

	[SerializeField]
	private GameObject m_loading_display;
	[SerializeField]
	private UILabel m_loading_label;
	[SerializeField]
	private float m_long_press_delay = 0.2f;		// Longer than 100ms.
	[SerializeField]
	private Transform m_pool;		// Dynamically instantiated UI prefabs go here.

	// UITweenReferencePosition targets we want external scripts to be able to reference by enum.
	[SerializeField]
	private Transform m_tween_reference_target_none;
	[SerializeField]
	private Transform m_tween_reference_target_floating_card_badge;
	[SerializeField]
	private Transform m_tween_reference_target_unused_00;
	[SerializeField]
	private Transform m_tween_reference_target_unused_01;
	[SerializeField]
	private Transform m_tween_reference_target_unused_02;
	[SerializeField]
	private Transform m_tween_reference_target_unused_03;
	[SerializeField]
	private Transform m_tween_reference_target_unused_04;
	[SerializeField]
	private Transform m_tween_reference_target_unused_05;

	[SerializeField]
	private UITweener m_tween_fade_background_2D_show;
	[SerializeField]
	private UITweener m_tween_fade_background_2D_dismiss;
	[SerializeField]
	private UITweener m_tween_fade_background_3D_show;
	[SerializeField]
	private UITweener m_tween_fade_background_3D_dismiss;
	[SerializeField]
	private UITweener m_tween_fade_background_tutorial_show;
	[SerializeField]
	private UITweener m_tween_fade_background_tutorial_dismiss;
	#endregion

	// Requests for showing/hiding the waiting spinner.
	private List<MonoBehaviour> m_waiting_spinner_requests;
	// Requests for showing/hiding individual backgrounds.
	private Dictionary<FadedBackgroundType, List<MonoBehaviour>> m_faded_requests;

	#region Accessors
	/// <summary>
	/// Root object for UI colliders rendered by the 3D camera so NGUI can interact with our UI widgets as normal.
	/// </summary>
	public static Transform BoardUIRoot { get { return Instance.m_board_ui_root; } }

	/// <summary>
	/// 2D UI camera.
	/// </summary>
	public static Camera Camera2D { get { return Instance.m_camera_2D; } }

	/// <summary>
	/// 3D UI camera.
	/// </summary>
	public static Camera Camera3D { get { return Instance.m_camera_3D; } }

	/// <summary>
	/// Sets the chest card flyoff limit applied after chest open events.
	/// 
	/// Tutorial:	10
	/// Combat:		-1
	/// </summary>
	public static int ChestCardFlyoffLimit
	{
		set
		{
			Instance.m_chest_card_flyoff_limit = value;
		}
		get
		{
			return Instance.m_chest_card_flyoff_limit;
		}
	}

	/// <summary>
	/// Sets whether or not to disable all card flyoff effects in normal gameplay; only tutorial related effects will work.
	/// 
	/// Tutorial:	true
	/// Combat:		false
	/// </summary>
	public static bool ChestCardFlyoffTutorialsOnly
	{
		set
		{
			Instance.m_chest_card_flyoff_tutorials_only = value;
		}
		get
		{
			return Instance.m_chest_card_flyoff_tutorials_only;
		}
	}

	/// <summary>
	/// Instantiates an inactive instance of the debug menu from the UI prefabs if an instance
	/// hasn't already been instantiated.
	/// </summary>
	public static DebugMenu DebugMenu
	{
		get
		{
			// A destroyed Unity object compares equal to null, so a destroyed instance is
			// recreated on next access.
			if (s_debug_menu == null)
			{
				// Not instantiated as a child of this class so each type of UI elements is easily
				// distinguishable by the NGUI hierarchy panel.
				s_debug_menu = UIPrefabReferences.instantiate<DebugMenu>(true);
				s_debug_menu.transform.add_child_to_parent(Instance.m_hud_root);
			}
			return s_debug_menu;
		}
	}

	/// <summary>
	/// Sets and retrieves the language.
	/// 
	/// Note that this class is always expected to be running.
	/// </summary>
	public static string Language
    {
        set
        {
            // Validate against the actual supported languages, which are derived from Localization.knownLanguages.
            bool is_valid_language = false;
            // Names not in Localization.knownLanguages are silently ignored. Nothing is applied or
            // saved, and the previous language stays.
            for (int i = 0; i < Localization.knownLanguages.Length; ++i)
            {
                if (Localization.knownLanguages[i] == value)
                {
                    is_valid_language = true;
                    break;
                }
            }

            if (!is_valid_language)
            {
                return;
            }

            Localization.language = value;
            Main.PlayerSettingsManager.set_string(SAVE_KEY_LANGUAGE, value);
        }
        get
        {
            // This returns the saved value, not Localization.language. It is null or empty until
            // something has been saved, and load_language uses that to detect a first run.
            return Main.PlayerSettingsManager.get_string(SAVE_KEY_LANGUAGE);
        }
    }

	/// <summary>
	/// How long to wait to distinguish between a press and a long press for card maps.
	/// </summary>
	public static float LongPressDelay
    {
        get
        {
            return Instance.m_long_press_delay;
        }
    }

    /// <summary>
    /// Instantiates an inactive instance of the bottom HUD from the UI prefabs if an instance
    /// hasn't already been instantiated.
    /// </summary>
    public static HUDBottom HUDBottom
    {
        get
        {
            if (s_hud_bottom == null)
            {
                // Not instantiated as a child of this class so each type of UI elements is easily
                // distinguishable by the NGUI hierarchy panel.
                s_hud_bottom = UIPrefabReferences.instantiate<HUDBottom>(true);
                s_hud_bottom.transform.add_child_to_parent(Instance.m_hud_root);

				// The HUD starts inactive and appears only when show is called. DebugMenu and
				// Toaster are not deactivated this way.
				NGUITools.SetActive(s_hud_bottom, false);
            }
            return s_hud_bottom;
        }
    }

    /// <summary>
    /// Instantiates an inactive instance of the top HUD from the UI prefabs if an instance
    /// hasn't already been instantiated.
    /// </summary>
    public static HUDTop HUDTop
    {
        get
        {
            if (s_hud_top == null)
            {
                // Not instantiated as a child of this class so each type of UI elements is easily
                // distinguishable by the NGUI hierarchy panel.
                s_hud_top = UIPrefabReferences.instantiate<HUDTop>(true);
                s_hud_top.transform.add_child_to_parent(Instance.m_hud_root);

				NGUITools.SetActive(s_hud_top, false);
            }
            return s_hud_top;
        }
    }

	/// <summary>
	/// Gets the pool for UI elements.
	/// </summary>
	public static Transform Pool
	{
		get { return Instance.m_pool; }
	}

	/// <summary>
	/// Instantiates an inactive instance of the toaster from the UI prefabs if an instance
	/// hasn't already been instantiated.
	/// </summary>
	public static Toaster Toaster
	{
		get
		{
			if (s_toaster == null)
			{
				// Not instantiated as a child of this class so each type of UI elements is easily
				// distinguishable by the NGUI hierarchy panel.
				s_toaster = UIPrefabReferences.instantiate<Toaster>(true);
				s_toaster.transform.add_child_to_parent(Instance.m_hud_root);
			}
			return s_toaster;
		}
	}
	#endregion

	public static event Action on_localize_strings_event = null;

	#region MonoBehaviourSingleton+Overrides
	private void Awake()
	{
		// The static accessors all go through Instance, so none of them work before this Awake has
		// run.
		Instance = this;

		// Don't forget to update this array to reflect the known languages.
		s_language_settings = new SettingLanguage[]
		{
			new SettingLanguage("English",					Localization.Get("LANGUAGE_ENGLISH"),					0),
			new SettingLanguage("Chinese (Simplified)",		Localization.Get("LANGUAGE_CHINESE_SIMPLIFIED"),		1),
			new SettingLanguage("Chinese (Traditional)",	Localization.Get("LANGUAGE_CHINESE_TRADITIONAL"),		2),
			new SettingLanguage("Dutch",					Localization.Get("LANGUAGE_DUTCH"),						3),
			new SettingLanguage("French",					Localization.Get("LANGUAGE_FRENCH"),					4),
			new SettingLanguage("German",					Localization.Get("LANGUAGE_GERMAN"), 					5),
			new SettingLanguage("Italian",					Localization.Get("LANGUAGE_ITALIAN"),					6),
			new SettingLanguage("Japanese",					Localization.Get("LANGUAGE_JAPANESE"),					7),
			new SettingLanguage("Korean",					Localization.Get("LANGUAGE_KOREAN"),					8),
			new SettingLanguage("Norwegian",				Localization.Get("LANGUAGE_NORWEGIAN"),					9),
			new SettingLanguage("Portuguese",				Localization.Get("LANGUAGE_PORTUGUESE"),				10),
			new SettingLanguage("Russian",					Localization.Get("LANGUAGE_RUSSIAN"),					11),
			new SettingLanguage("Spanish",					Localization.Get("LANGUAGE_SPANISH"),					12),
			new SettingLanguage("Swedish",					Localization.Get("LANGUAGE_SWEDISH"),					13),
		};
	}

	/// <summary>
	/// This only sets up fields. Unity constructs MonoBehaviours outside the normal lifecycle, so
	/// nothing here may touch the Unity API.
	/// </summary>
	public UIManager()
	{
		m_waiting_spinner_requests = new List<MonoBehaviour>();
		// The fade methods index this dictionary without checking keys. Every background type
		// other than None needs an entry here, or a KeyNotFoundException is thrown.
		m_faded_requests = new Dictionary<FadedBackgroundType, List<MonoBehaviour>>(new EnumEqualityComparer<FadedBackgroundType>())
		{
			{ FadedBackgroundType._2D,		new List<MonoBehaviour>() },
			{ FadedBackgroundType._3D,		new List<MonoBehaviour>() },
			{ FadedBackgroundType.Tutorial, new List<MonoBehaviour>() }
		};
	}
	#endregion

	#region Public
	/// <summary>
	/// Gets the icon name for the given social account service.
	/// </summary>
	/// <param name="service_type">Account service of the friend or adversary.</param>
	/// <returns>Icon name, or <c>null</c> for an unknown service.</returns>
	public static string get_social_icon_name(AccountServiceType service_type)
	{
		switch (service_type)
		{
			case AccountServiceType.Facebook:
				return ICON_FACEBOOK;
			case AccountServiceType.GameCenter:
				return ICON_GAME_CENTER;
			case AccountServiceType.GooglePlay:
				return ICON_GOOGLE_PLAY;
		}

		// GameCenter has its own entry even though it maps to an empty icon name. Only services
		// not listed get null.
		return null;
	}

	/// <summary>
    /// Configures any states necessary post-initialization.
    /// </summary>
    public void setup()
	{
		add_listeners();

		MonoBehaviourSingleton<UIPrefabReferences>.Instance.setup();
		MonoBehaviourSingleton<ScreenManager>.Instance.setup();
		MonoBehaviourSingleton<PopupManager>.Instance.setup();
		MonoBehaviourSingleton<FlyoffManager>.Instance.setup();
		MonoBehaviourSingleton<TooltipManager>.Instance.setup();

		// The debug menu is initialised after a delay, only in debug builds.
		if (Debug.isDebugBuild)
		{
			// Need to wait one frame until ErrorManager has re-initialized itself.
			this.wait_to_call(() => UIManager.DebugMenu.init(), 0.1f);
		}
	}

	public IEnumerator show_coroutine()
    {
		ScreenLoading screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenLoading>();
        screen.show(UIShowSource.Untracked);
        // This waits one frame per iteration and never completes if the loading screen never
        // reports IsShowing.
        while (!screen.IsShowing)
        {
            yield return null;
        }
    }

	/// <summary>
	/// (DEBUG only) Toggles the visibility of the debug menu,
	/// otherwise activates it if an instance hasn't been instantiated.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_toggle_debug_menu()
	{
		if (s_debug_menu == null)
		{
			// Reading DebugMenu here creates the instance before init is called. These calls exist
			// only where DEBUG or UNITY_EDITOR is defined.
			DebugMenu.init();
		}
		else
		{
			DebugMenu.toggle_visibility();
		}
	}

    /// <summary>
    /// Gets the tooltip anchor from any active UI component (that should be) for the particular position.
    /// </summary>
    /// <param name="placement">Which anchor to retrieve.</param>
    /// <returns>Anchor object with relevant data for the requested position.</returns>
    public TooltipAnchor get_tooltip_anchor(TooltipPlacement placement)
    {
        TooltipAnchor anchor = null;

        // Layers are tried from top to bottom: tutorial, popup, screen, bottom HUD, top HUD. An
        // active layer that returns no anchor falls through to the next one.
        if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
        {
            anchor = MonoBehaviourSingleton<TutorialManager>.Instance.get_tooltip_anchor(placement);
        }

        if (anchor == null && MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
        {
            anchor = MonoBehaviourSingleton<PopupManager>.Instance.get_tooltip_anchor(placement);
        }

        if (anchor == null && MonoBehaviourSingleton<ScreenManager>.Instance.is_any_active())
        {
            anchor = MonoBehaviourSingleton<ScreenManager>.Instance.get_tooltip_anchor(placement);
        }

        if (anchor == null && is_active<HUDBottom>())
        {
            anchor = HUDBottom.get_tooltip_anchor(placement);
        }

        if (anchor == null && is_active<HUDTop>())
        {
            anchor = HUDTop.get_tooltip_anchor(placement);
        }

        return anchor;
    }

    /// <summary>
    /// Opens the desired URL if there is network connectivity.
    /// </summary>
    /// <param name="url">URL to open.</param>
    public void open_url(string url)
    {
        // Can't do anything about it.
        if (String.IsNullOrEmpty(url))
        {
            return;
        }

        if (NetworkStateManager.isConnected)
        {
            // A null or empty URL returns earlier. Without connectivity, a popup appears and the
            // URL is not opened.
            Application.OpenURL(url);
        }
        else
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show();
        }
    }

	/// <summary>
	/// Handles all navigation in a fashion similar to a mouse; what's made visible most recently
	/// gets navigated back first.
	/// </summary>
	public void navigate_backwards()
	{
		// Can't navigate back during loading.
		if (m_loading_display.activeSelf)
		{
			return;
		}

		// Only the topmost active layer handles back navigation, with no fall-through. The top HUD
		// never takes it.
		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.navigate_backwards();
		}
		else if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
		{
			MonoBehaviourSingleton<PopupManager>.Instance.navigate_backwards();
		}
		else if (MonoBehaviourSingleton<ScreenManager>.Instance.is_any_active())
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.navigate_backwards();
		}
		else if (is_active<HUDBottom>())
		{
			HUDBottom.navigate_backwards();
		}
	}

	/// <summary>
	/// Gets the top UI element being shown with preference to the following ChildType order:
	/// Tutorial, Popup, Screen
	/// </summary>
	/// <returns>The top UI element.</returns>
	public UIBase debug_get_top_ui()
	{
		// Release builds always get null here.
		if (!Debug.isDebugBuild)
		{
			return null;
		}

		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return MonoBehaviourSingleton<TutorialManager>.Instance.debug_get_top_tutorial();
		}
		if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
		{
			return MonoBehaviourSingleton<PopupManager>.Instance.debug_get_top_popup();
		}
		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_any_active())
		{
			return MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen();
		}

		return null;
	}

	/// <summary>
	/// Determines whether the screen element with the specified UIBase type is active.
	/// </summary>
	/// <returns><c>true</c> if the screen element is active; otherwise, <c>false</c>.</returns>
	/// <param name="root">Root to search for the desired UI element.</param>
	/// <typeparam name="T">UIBase type.</typeparam>
	public bool is_active<T>(Transform root = null) where T : UnityEngine.Component
	{
		if (root == null)
		{
			root = m_hud_root;
		}

		// Nothing to search.
		if (root == null)
		{
			return false;
		}

		if (typeof(T).IsSubclassOf(typeof(UIBase)))
		{
			// Array covariance lets a T[] with T deriving from UIBase be read as UIBase[], so this
			// cast succeeds. UIBase elements count as active only while IsShowing, while other
			// components use activeSelf. Only direct children of root are searched.
			UIBase[] elements = (object)GameHelper.get_components_in_direct_children<T>(root, true) as UIBase[];
			for (var i = 0; i < elements.Length; ++i)
			{
				if (elements[i].IsShowing)
				{
					return true;
				}
			}
		}
		else
		{
			T[] elements = GameHelper.get_components_in_direct_children<T>(root);
			for (var i = 0; i < elements.Length; ++i)
			{
				if (elements[i].gameObject.activeSelf)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Enables the waiting spinner.
	/// </summary>
	/// <param name="requester">Origin of the call.</param>
	public void enable_waiting_spinner(MonoBehaviour requester)
	{
		// The spinner is reference-counted by requester. It turns on when the list goes from empty
		// to one entry and turns off only when the list is empty again.
		if (!m_waiting_spinner_requests.add_unique(requester))
		{
			return;
		}

		if (m_waiting_spinner_requests.Count == 1)
		{
			NGUITools.SetActive(m_display_waiting_spinner, true);
		}
	}

	/// <summary>
	/// Disables the waiting spinner.
	/// </summary>
	/// <param name="requester">Origin of the call.</param>
	public void disable_waiting_spinner(MonoBehaviour requester)
	{
		// Null or unregistered requesters are ignored, so a stray disable cannot hide a spinner
		// that others still need.
		if (requester == null || !m_waiting_spinner_requests.Remove(requester))
		{
			return;
		}

		if (m_waiting_spinner_requests.Count == 0)
		{
			NGUITools.SetActive(m_display_waiting_spinner, false);
		}
	}

	/// <summary>
	/// Enables the requested faded background for the particular component.
	/// </summary>
	/// <param name="requester">Origin of the call.</param>
	/// <param name="faded_background_type">Background type.</param>
	public void enable_faded_background(MonoBehaviour requester, FadedBackgroundType faded_background_type)
	{
		// Nothing to do.
		if (faded_background_type == FadedBackgroundType.None)
		{
			return;
		}

		// Validate caller.
		if (requester == null || !requester.gameObject.activeSelf
			|| m_faded_requests[faded_background_type].Contains(requester))
		{
			return;
		}

		// Register the request.
		m_faded_requests[faded_background_type].Add(requester);
		// Reference-counted per background type. Only the first requester triggers a fade in, and
		// in disable_faded_background only the last removal triggers a fade out.
		if (m_faded_requests[faded_background_type].Count == 1)
		{
			// Handle topmost or popups/screens only if state's changed.
			toggle_faded_background(true, faded_background_type);
		}
	}

	/// <summary>
	/// Disables the requested faded background for the particular component.
	/// </summary>
	/// <param name="requester">Origin of the call.</param>
	/// <param name="faded_background_type">Background type.</param>
	public void disable_faded_background(MonoBehaviour requester, FadedBackgroundType faded_background_type)
	{
		// Don't need to do anything.
		if (faded_background_type == FadedBackgroundType.None)
		{
			return;
		}

		// Validate caller.
		if (requester == null || !m_faded_requests[faded_background_type].Contains(requester))
		{
			return;
		}

		// Deregister the request.
		m_faded_requests[faded_background_type].Remove(requester);
		// Fades out only once no requester is left for this type.
		if (m_faded_requests[faded_background_type].Count == 0)
		{
			// Handle topmost or popups/screens only if state's changed.
			toggle_faded_background(false, faded_background_type);
		}
	}

	public Transform get_tween_reference_target(TweenReferencePositionType type)
	{
		Transform target = null;
		switch (type)
		{
			// Unknown enum values fall back to the None target rather than null.
			default:
			case TweenReferencePositionType.None:
				target = m_tween_reference_target_none;
				break;
			case TweenReferencePositionType.FloatingCardBadge:
				target = m_tween_reference_target_floating_card_badge;
				break;
			case TweenReferencePositionType.Unused00:
				target = m_tween_reference_target_unused_00;
				break;
			case TweenReferencePositionType.Unused01:
				target = m_tween_reference_target_unused_01;
				break;
			case TweenReferencePositionType.Unused02:
				target = m_tween_reference_target_unused_02;
				break;
			case TweenReferencePositionType.Unused03:
				target = m_tween_reference_target_unused_03;
				break;
			case TweenReferencePositionType.Unused04:
				target = m_tween_reference_target_unused_04;
				break;
			case TweenReferencePositionType.Unused05:
				target = m_tween_reference_target_unused_05;
				break;
		}

		return target;
	}

	/// <summary>
	/// Loads the saved language, or picks one from the system language if none was saved.
	/// 
	/// Only needs to run once.
	/// </summary>
	public static void load_language()
	{
		// Nothing to do because we've already loaded our language settings.
		if (s_is_language_loaded)
		{
			return;
		}
		// The flag is set before the work. Repeat calls return at once, and from here on
		// OnLocalize stops ignoring language changes.
		s_is_language_loaded = true;

		// Write to PlayerSettings, where external classes can access via public UIManager.Language member
		// as well as via Localization.language.
		if (string.IsNullOrEmpty(Language))
		{
			switch (UnityEngine.Application.systemLanguage)
			{
				case SystemLanguage.ChineseSimplified:
					Language = "Chinese (Simplified)";
					break;
				// Plain Chinese is treated as Simplified.
				case SystemLanguage.Chinese:
					Language = "Chinese (Simplified)";
					break;
				case SystemLanguage.ChineseTraditional:
					Language = "Chinese (Traditional)";
					break;
				case SystemLanguage.Dutch:
					Language = "Dutch";
					break;
				case SystemLanguage.English:
					Language = "English";
					break;
				case SystemLanguage.French:
					Language = "French";
					break;
				case SystemLanguage.German:
					Language = "German";
					break;
				case SystemLanguage.Italian:
					Language = "Italian";
					break;
				case SystemLanguage.Japanese:
					Language = "Japanese";
					break;
				case SystemLanguage.Korean:
					Language = "Korean";
					break;
				case SystemLanguage.Norwegian:
					Language = "Norwegian";
					break;
				case SystemLanguage.Portuguese:
					Language = "Portuguese";
					break;
				case SystemLanguage.Russian:
					Language = "Russian";
					break;
				case SystemLanguage.Spanish:
					Language = "Spanish";
					break;
				case SystemLanguage.Swedish:
					Language = "Swedish";
					break;
				// Any system language without a matching entry falls back to English.
				default:
					Language = "English";
					break;
			}
		}
		else
		{
			// A saved language is applied straight to Localization, without the setter's check,
			// and is not saved again.
			Localization.language = Language;
		}

		// Static strings are rebuilt on both paths, after the language is set.
		StringDefinitions.setup();
	}
	#endregion

	#region Callbacks
	#region UI components
	/// <summary>
	/// Callback for debug error button.
	/// </summary>
	public void on_debug_error_click()
	{
		// The current error is dropped first. The next queued one is shown, or the panel hides
		// when none are left.
		ErrorManager.dismiss();
		if (ErrorManager.HasErrors)
		{
			debug_display_error(ErrorManager.peek());
		}
		else
		{
			NGUITools.SetActive(m_error_display, false);
		}
	}
	#endregion

	public void debug_display_error(ErrorManager.Error error)
	{
		// Leave the current context as-is.
		if (error == null)
		{
			return;
		}

		NGUITools.SetActive(m_error_display, true);

		// For example, a whitelisted developer exception gives "WHITELISTED || DEVELOPER ||
		// EXCEPTION:\n\n" followed by the message.
		string prefix = error.LogType.ToString().ToUpper() + ":\n\n";
		if (error.IsDevLog)
		{
			prefix = "DEVELOPER || " + prefix;
		}

		Color background_color = Color.red;
		// The whitelisted colour overrides the severity colour. Errors and exceptions are red and
		// everything else is orange, all at 0.75 alpha.
		if (error.IsWhitelisted)
		{
			prefix = "WHITELISTED || " + prefix;
			background_color = new Color(1.0f, 0.5f, 0.3125f, 0.75f);
		}
		else if (error.LogType == LogType.Error || error.LogType == LogType.Exception)
		{
			background_color = new Color(1.0f, 0.0f, 0.0f, 0.75f);
		}
		else
		{
			background_color = new Color(1.0f, 0.3125f, 0.0f, 0.75f);
		}

		m_error_button.defaultColor = background_color;
		m_error_label.text = prefix + error.Message;
	}
	#endregion

	#region Private
	private void show_loading_text()
    {
		// This returns early if the loading display is already up, so popups are dismissed and
		// flyoff depths hidden only once per loading display.
		if (m_loading_display.activeSelf)
		{
			return;
		}

		MonoBehaviourSingleton<PopupManager>.Instance.dismiss_all();
		MonoBehaviourSingleton<FlyoffManager>.Instance.toggle_all_depths(false);

		NGUITools.SetActive(m_loading_display, true);
		m_loading_label.text = StringDefinitions.get_loading_screen_string_meta();

		// These can still be explicitly requested during loading screen.
		if (is_active<HUDBottom>())
		{
			HUDBottom.dismiss();
		}

		if (is_active<HUDTop>())
		{
			HUDTop.dismiss();
		}

		if (is_active<Toaster>())
		{
			Toaster.dismiss();
		}
    }

	private void dismiss_loading_text()
	{
		// HUD parts come back only if the current screen requested them. Accessing HUDTop or
		// HUDBottom here creates them if needed.
		NGUITools.SetActive(m_loading_display, false);

		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_hud_top_requested())
		{
			HUDTop.show();
		}

		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_hud_bottom_requested())
		{
			HUDBottom.show();
		}

		// Show this hud element by default outside of battle.
		if (Main.BattleManager == null || !Main.BattleManager.IsInBattle)
		{
			// A missing BattleManager counts as being outside battle.
			Toaster.show();
		}

		MonoBehaviourSingleton<FlyoffManager>.Instance.toggle_all_depths(true);
	}

	private void toggle_faded_background(bool visible, FadedBackgroundType faded_background_type)
	{
		// Handle no background.
		if (faded_background_type == FadedBackgroundType.None)
		{
			return;
		}

		// The caller has already added or removed the request, so these counts include the change
		// being handled.
		bool is_tutorial_faded_background_showing	= m_faded_requests[FadedBackgroundType.Tutorial].Count > 0;
		bool is_2d_faded_background_showing			= m_faded_requests[FadedBackgroundType._2D].Count > 0;
		bool is_3d_faded_background_showing 		= m_faded_requests[FadedBackgroundType._3D].Count > 0;

		// Play what we need to at the lowest level; popups/screens are allowed to access all methods.
		if (faded_background_type == FadedBackgroundType._2D)
		{
			// Nothing higher at low level
			if (is_tutorial_faded_background_showing)
			{
				// The tutorial background sits above 2D and 3D. While it is up, a 2D change plays
				// nothing, and the new state shows once the tutorial background goes away.
				return;
			}
			else if (is_3d_faded_background_showing)
			{
				// Only one background plays at a time. Showing 2D fades out an active 3D
				// background, and dismissing 2D fades it back in.
				play_faded_background_tweens(!visible, FadedBackgroundType._3D);
			}
		}
		else if (faded_background_type == FadedBackgroundType._3D)
		{
			// Nothing higher at low level
			if (is_tutorial_faded_background_showing || is_2d_faded_background_showing)
			{
				// A 3D change stays hidden under an active tutorial or 2D background. Its request
				// is still counted, so it can reappear when the covering background is dismissed.
				return;
			}
		}
		else // Tutorial
		{
			if (is_2d_faded_background_showing)
			{
				// The tutorial background covers the next one down. It hides 2D, or 3D when no 2D
				// is requested, and dismissing the tutorial restores that same background.
				play_faded_background_tweens(!visible, FadedBackgroundType._2D);
			}
			else if (is_3d_faded_background_showing)
			{
				play_faded_background_tweens(!visible, FadedBackgroundType._3D);
			}
		}

		play_faded_background_tweens(visible, faded_background_type);
	}

	private void play_faded_background_tweens(bool visible, FadedBackgroundType faded_background_type)
	{
		// Handle no background.
		if (faded_background_type == FadedBackgroundType.None)
		{
			return;
		}

		UITweener tween = null;
		bool do_callbacks = true;
		if (faded_background_type == FadedBackgroundType._2D)
		{
			// Callbacks fire only when neither tween of this pair was running. Interrupting a fade
			// midway restarts it without firing them again.
			do_callbacks = !m_tween_fade_background_2D_show.enabled && !m_tween_fade_background_2D_dismiss.enabled;
			// Both tweens are stopped before one is picked, so show and dismiss never run together
			// on the same background.
			m_tween_fade_background_2D_show.enabled = false;
			m_tween_fade_background_2D_dismiss.enabled = false;
			tween = visible ? m_tween_fade_background_2D_show : m_tween_fade_background_2D_dismiss;
		}
		else if (faded_background_type == FadedBackgroundType._3D)
		{
			do_callbacks = !m_tween_fade_background_3D_show.enabled && !m_tween_fade_background_3D_dismiss.enabled;
			m_tween_fade_background_3D_show.enabled = false;
			m_tween_fade_background_3D_dismiss.enabled = false;
			tween = visible ? m_tween_fade_background_3D_show : m_tween_fade_background_3D_dismiss;
		}
		else // Tutorial
		{
			do_callbacks = !m_tween_fade_background_tutorial_show.enabled && !m_tween_fade_background_tutorial_dismiss.enabled;
			m_tween_fade_background_tutorial_show.enabled = false;
			m_tween_fade_background_tutorial_dismiss.enabled = false;
			tween = visible ? m_tween_fade_background_tutorial_show : m_tween_fade_background_tutorial_dismiss;
		}

		UIHelper.play_tween(tween, true, do_callbacks);
	}
	#endregion

	#region Private Callbacks
	private void add_listeners()
	{
		// Callbacks.
		InputHandler.on_android_back_button_event += on_android_back_button_listener;
		InputHandler.on_android_menu_button_event += on_android_menu_button_listener;
		ScreenBase.on_screen_show_event += on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
		ScreenChestOpen.on_screen_chest_open_event += on_screen_chest_open_listener;
		UIButton.on_unavailable_button_click += on_unavailable_button_listener;
		UICamera.onPress += on_touch_listener;

		// Had to wait for manager's initialization.
		if (Main.PlayerSettingsManager != null)
		{
			// If the settings manager does not exist yet, no subscription is made, and the
			// language is not loaded from this path.
			Main.PlayerSettingsManager.on_loaded_event += on_player_settings_manager_loaded_listener;
		}

		// Listen to debug logs directly.
		if (Debug.isDebugBuild)
		{
			// In debug builds both log sources feed debug_display_error. Each shows ErrorManager's
			// newest error, so duplicate calls show the same entry.
			DebugManager.OnLogEvent += on_debug_log_listener;
			Application.logMessageReceived += handle_log;
		}
	}

	private void on_android_menu_button_listener()
	{
		// Menu presses are ignored while loading.
		if (m_loading_display.activeSelf || MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>())
		{
			return;
		}

		// The sound plays on every press that gets past the loading check, including presses that
		// then do nothing.
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.ButtonDismiss00);

		// Settings works as a toggle. It opens only when top HUD input is enabled and no other
		// popup or tutorial is active.
		if (MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupSettings>())
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSettings>().dismiss();
		}
		else if (s_hud_top != null && s_hud_top.InputDisabled)
		{
			// Return right away to disable the menu button also.
			return;
		}
        else if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active() || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
        {
            return;
        }
        else
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSettings>().show();
		}
	}

	private void on_android_back_button_listener()
	{
		if (m_loading_display.activeSelf)
		{
			return;
		}

		// The back button is ignored during loading. Otherwise it plays a sound and goes to
		// navigate_backwards, which checks loading again.
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.ButtonDismiss00);
		navigate_backwards();
	}

	private void on_player_settings_manager_loaded_listener(IServerDataManager manager, bool success)
	{
		if (success)
		{
			// The listener unsubscribes only on success, so a failed load keeps listening and can
			// retry the language load.
			Main.PlayerSettingsManager.on_loaded_event -= on_player_settings_manager_loaded_listener;
			load_language();
		}
	}

	private void on_unavailable_button_listener()
	{
		// This handles only clicks coming from a UIButton.
		if (UIButton.current == null)
		{
			return;
		}

		UIBase ui_base = NGUITools.FindInParents<UIBase>(UIButton.current.transform);
		if (ui_base != null)
		{
			ui_base.validate_disable_input_requests();
		}

		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.ButtonUnavailable);
	}

	/// <summary>
	/// Responds to touch pressed events.
	/// </summary>
	/// <param name="game_object">Game object.</param>
	/// <param name="is_pressed">Is pressed.</param>
	private void on_touch_listener(GameObject game_object, bool is_pressed)
	{
		if (!is_pressed)
		{
			// The effect spawns on release, at the last NGUI event position projected through the
			// 2D camera.
			var world_position = Camera2D.ScreenToWorldPoint(UICamera.lastEventPosition);
			MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(VisualEffectType.TapInterface, world_position);
		}
	}
    	
	private void on_screen_show_listener(ScreenBase screen)
	{
        if (screen is ScreenLoading)
        {
			// The loading screen hides the HUD and toaster. dismiss_loading_text can show them, so
			// they are dismissed again right after it.
			dismiss_loading_text();

			if (is_active<HUDTop>())
			{
				HUDTop.dismiss();
			}
			if (is_active<HUDBottom>())
			{
				HUDBottom.dismiss();
			}
			if (is_active<Toaster>())
			{
				Toaster.dismiss();
			}

			return;
        }

		// Screens that have not finished showing are ignored.
		if (!screen.IsShowing)
		{
			return;
		}

		// Handle the HUD.
		if (screen.ShowHudTop)
		{
			// The top HUD's dismiss timer is cleared so an earlier timer cannot hide it on this
			// screen.
			HUDTop.clear_dismiss_timer();
			HUDTop.show_all_widgets();
		}
		else if (is_active<HUDTop>())
		{
			HUDTop.dismiss();
		}

		if (screen.ShowHudBottom)
		{
			HUDBottom.show();
		}
		else if (is_active<HUDBottom>())
		{
			HUDBottom.dismiss();
		}

		// The toaster is hidden on world and battle screens and shown on every other screen.
		if (screen is ScreenWorldBase || screen is ScreenBattle)
		{
			if (is_active<Toaster>())
			{
				Toaster.dismiss();
			}
		}
		else if (!is_active<Toaster>())
		{
			Toaster.show();
		}
	}

	private void on_screen_dismiss_listener(ScreenBase screen)
	{
		// The world flyoff depth is restored once the last screen has been dismissed.
		if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_any_active())
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.toggle_depth(FlyoffDepth.World, true);
		}
	}

	private void on_screen_chest_open_listener(ChestRewardData data)
	{
		// With the tutorials-only flag set, chests that are not tutorial chests add no pending
		// flyoffs.
		if (m_chest_card_flyoff_tutorials_only && !ChestBase.is_tutorial_chest(data.ChestType))
		{
			return;
		}

		int flyoff_card_count = 0;
		List<CardRewardData> card_rewards = data.CardRewards;
		// Amounts are summed, not rewards counted. Rewards with amounts 2, 1 and 5 give 8 flyoffs.
		for (int i = 0, count = card_rewards.Count; i < count; ++i)
		{
			flyoff_card_count += card_rewards[i].Amount;
		}

		// This replaces any pending count instead of adding to it.
		HUDBottom.PendingChestCardFlyoffs = flyoff_card_count;
	}

	private void on_debug_log_listener(LogLevel log_level, string message)
	{
		if (!Application.isPlaying)
		{
			return;
		}

		// Only errors and exceptions refresh the panel from this source.
		if (log_level == LogLevel.ERROR || log_level == LogLevel.EXCEPTION)
		{
			debug_display_error(ErrorManager.peek());
		}
	}
	#endregion

	private void handle_log(string message, string stack_trace, LogType log_type)
	{
		// Warnings are skipped, while every other log type refreshes the error panel.
		if (!Application.isPlaying || log_type == LogType.Warning)
		{
			return;
		}
		// The ErrorManager gets updated before UIManager so only the Errors popped last-to-first
		// are relevant.
		debug_display_error(ErrorManager.peek());
	}

	/// <summary>
	/// Unity calls this by message name, because NGUI broadcasts OnLocalize when
	/// Localization.language changes.
	/// </summary>
	private void OnLocalize()
	{
		// This does nothing until load_language has run. Static strings are rebuilt before the
		// managers and subscribers below run, so anything they read from StringDefinitions is
		// already in the new language.
		if (!s_is_language_loaded)
		{
			return;
		}

		// Reload all static strings to be localised.
		StringDefinitions.setup();

        // Localizes the text's actual strings after the language has been changed.
        Main.AchievementManager.localize_strings();
        MonoBehaviourSingleton<ClanManager>.Instance.localize_strings();
        Main.CardManager.localize_strings();
        MonoBehaviourSingleton<ChatManager>.Instance.localize_strings();
		MonoBehaviourSingleton<ChestManager>.Instance.localize_strings();
		MonoBehaviourSingleton<ArenaManager>.Instance.localize_strings();
        MonoBehaviourSingleton<ProductManager>.Instance.localize_strings();
        MonoBehaviourSingleton<InboxManager>.Instance.localize_strings();

		// This is null when nothing has subscribed.
		if (on_localize_strings_event != null)
		{
			on_localize_strings_event();
		}
	}
}
