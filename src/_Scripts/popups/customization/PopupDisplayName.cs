/*
 * Asks the player for a display name and keeps OK unavailable while the input is blank or
 * whitespace. It then sends the name to the player profile manager while showing a waiting state.
 * The manager's display-name event closes the popup on success; for profane text, it puts the
 * returned text into the input and shows a flyoff. When name creation is forced, back navigation
 * and the dismiss button do nothing.
 */
using UnityEngine;

public class PopupDisplayName : PopupBase
{
	#region Sub-Classes & Enums

	#endregion



	#region Consts & Readonlys

	#endregion



	#region Events & Delegates

	#endregion



	#region Properties

	/// <summary>
	/// Debug builds only: makes the next display-name response wait five seconds before it is
	/// handled, then resets itself after one use.
	/// </summary>
	public static bool		DebugForceDelay { get; set; }

	#endregion



	#region Fields

	[SerializeField]
	private UIButton		m_button_ok = null;
	[SerializeField]
	private UIInput			m_input_display_name = null;
	[SerializeField]
	private UISprite		m_dismiss_button = null;

	private bool			m_force_name_creation = false;

	#endregion



	#region Methods

	/// <summary>
	/// Returning false for a forced name blocks back navigation; the base behaviour is not called
	/// here.
	/// </summary>
	public override bool navigate_backwards()
	{
		return !m_force_name_creation;
	}

	public void show(bool force_name_creation, UIShowSource source = UIShowSource.Untracked)
	{
		// show() runs first, so on_show_start has already cleared the input and disabled OK before
		// the force flag is set.
		show();
		m_force_name_creation = force_name_creation;
		m_dismiss_button.enabled = !force_name_creation;
	}
	
	public void on_input_display_name_changed()
	{
		m_button_ok.IsAvailable = !GameHelperTacticz.is_null_or_white_space(m_input_display_name.value);
	}

	public void on_dismiss_click()
	{
		if (!m_force_name_creation)
		{
			dismiss();
		}
	}

	public void on_ok_click()
	{
		if (GameHelperTacticz.is_null_or_white_space(m_input_display_name.value))
		{
			return;
		}

		start_waiting_for_response();
		Main.PlayerProfileManager.set_display_name(m_input_display_name.value);
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		Main.PlayerProfileManager.on_display_name_set_event += on_display_name_set_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		Main.PlayerProfileManager.on_display_name_set_event -= on_display_name_set_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		m_button_ok.IsAvailable = false;
		m_input_display_name.value = string.Empty;
	}

	/// <summary>
	/// Any other error only ends the waiting state and leaves the popup open for another try.
	/// </summary>
	private void on_display_name_set(RESTfulServerCallBase.ErrorCode error_code, string error_message)
	{
		bool success = error_code == RESTfulServerCallBase.ErrorCode.None;
		stop_waiting_for_response(success);

		if (success)
		{
			dismiss();
		}
		else if (error_code == RESTfulServerCallBase.ErrorCode.PROFANE_TEXT)
		{
			m_input_display_name.value = error_message;
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_INVALID_NAME"));
		}
	}

	private void on_display_name_set_listener(RESTfulServerCallBase.ErrorCode error_code, string error_message)
	{
		if (!IsShowing)
		{
			return;
		}

		if (Debug.isDebugBuild && DebugForceDelay)
		{
			DebugForceDelay = false;
			GameHelper.wait_to_call(this, () => { on_display_name_set(error_code, error_message); }, 5f, false);
		}
		else
		{
			on_display_name_set(error_code, error_message);
		}
	}

	/// <summary>
	/// Returning '\0' rejects the typed character. A whitespace at position 0 and '#' anywhere are
	/// refused, so typing ' A#b' leaves 'Ab'.
	/// </summary>
	private char on_display_name_validate(string text, int char_index, char added_char)
	{
		if ((char_index == 0) && char.IsWhiteSpace(added_char))
		{
			return '\0';
		}

		if (added_char == '#')
		{
			return '\0';
		}

		return added_char;
	}

	protected override void Awake()
	{
		base.Awake();

		m_input_display_name.onValidate = on_display_name_validate;
	}

	#endregion
}
