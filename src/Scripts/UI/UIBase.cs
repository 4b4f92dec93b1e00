/*
 * Base behaviour for screens, popups and tutorials. It manages a show, dismiss and tombstone
 * lifecycle, a per-requester input lock, a delayed waiting spinner and an optional countdown
 * label. show sets the flags, activates the object, optionally pauses the world and stamps static
 * show times, then on_show_start plays sound, music and tweens and schedules on_show_complete.
 * dismiss stamps dismiss times and marks a dismiss as pending. on_dismiss_start defers
 * on_dismiss_complete, which calls revert_states to clear input locks and deactivate the object.
 * Subclasses must supply verify_tombstone_request and can override the empty hooks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class UIBase : MonoBehaviour
{
	/// <summary>
	/// The spinner and faded background appear only if a response takes longer than 0.65 seconds;
	/// shorter waits only lock input.
	/// </summary>
	private static readonly WaitForSeconds WAIT_FOR_SECONDS_WAITING_FOR_RESPONSE_LOADING_WHEEL_DELAY = new WaitForSeconds(0.65f);
	public static event System.Action<UIBase> on_feedback_click_event = null;

	/// <summary>
	/// Keyed by concrete type and also by the category types PopupBase, ScreenBase, TutorialBase
	/// and UIBase, so callers can ask when any popup was last dismissed; values are scaled
	/// Time.time.
	/// </summary>
	private static Dictionary<System.Type, float> s_time_dismiss = new Dictionary<System.Type, float>();
	private static Dictionary<System.Type, float> s_time_show = new Dictionary<System.Type, float>();

	[SerializeField] protected UILabel m_label_timer;
	[SerializeField] private bool m_pauses_world;
	[SerializeField] protected bool m_pull_currency_premium;
	[SerializeField] protected bool m_pull_currency_soft;
	[SerializeField] protected bool m_pull_xp;
	[SerializeField] protected PlaySoundData m_play_sound_data;
	[SerializeField] protected PlayMusicData m_play_music_data;
	[SerializeField] protected UITweener[] m_show_tweens;
	/// <summary>
	/// Minimum unscaled seconds between two error flyoffs from this UI; Awake sets
	/// m_last_flyoff_time to minus this value so the first flyoff is not suppressed.
	/// </summary>
	[SerializeField] [Range(0.0f, 30.0f)] protected float m_flyoff_cooldown = 1.5f;
	[SerializeField] protected bool m_timer_numeric_only;
	[SerializeField] protected bool m_timer_hide_on_complete;
	[SerializeField] protected Transform m_transform_dismiss;
	[SerializeField] protected bool m_use_precise_timer;
	[SerializeField] protected UITweener[] m_waiting_for_response_tweens;

	private UIButton[] m_buttons;
	private string m_class_name;
	private Coroutine m_coroutine_timer;
	private bool m_dismiss_in_progress;
	protected UIPanel m_panel;
	/// <summary>
	/// GameObjects currently blocking input, each held once; destroyed or inactive entries are
	/// pruned by validate_disable_input_requests.
	/// </summary>
	protected List<GameObject> m_disable_input_requests = new List<GameObject>();
	protected ParticleSystem[] m_particle_systems;
	protected double m_seconds;
	/// <summary>
	/// Unscaled time at which the longest show tween ends; it keeps its old value when no show
	/// tween plays.
	/// </summary>
	private float m_show_complete_time;
	protected float m_last_flyoff_time = -1.0f;
	/// <summary>
	/// Holds the label text seen before a timer write; on_timer_changed fires when the next
	/// pre-write text differs from it.
	/// </summary>
	protected string m_text_timer_previous;
	private Dictionary<TooltipPlacement, TooltipAnchor> m_tooltip_anchors;
	protected Transform m_transform_timer;
	private YieldInstruction m_wait_for_timer;
	private Coroutine m_waiting_for_response_coroutine;
	/// <summary>
	/// Nesting count for start_waiting_for_response and stop_waiting_for_response; reset to zero on
	/// show and, when positive, on dismiss.
	/// </summary>
	private int m_waiting_for_response_requests;
	protected WidgetPopupTextLocked m_widget_unavailable_info;

	public bool IsShowing { get; private set; }
	public bool IsTombstoned { get; private set; }
	public UIShowSource ShowSource { get; private set; }
	public Transform TransformPanel { get; private set; }

	public string ClassName
	{
		get
		{
			// Cached on first use, so GetType().ToString() runs once per instance.
			if (m_class_name == null)
			{
				m_class_name = GetType().ToString();
			}
            return m_class_name;
        }
	}

	public bool DismissInProgress { get { return m_dismiss_in_progress; } }
	public bool PullCurrencyPremium { get { return m_pull_currency_premium; } }

	public bool PullCurrencySoft
	{
		get
		{
			return m_pull_currency_soft;
		}

		set
		{
			m_pull_currency_soft = value;
		}
	}

	public bool PullXP { get { return m_pull_xp; } }

	public bool InputDisabled
	{
		get
		{
			validate_disable_input_requests();
			// A hidden UI counts as input-disabled even with no requests; pruning first means a
			// destroyed requester cannot keep it locked.
			return m_disable_input_requests.Count > 0 || !IsShowing;
		}
	}

	public bool IsWaitingForResponse { get { return m_waiting_for_response_requests != 0; } }
	public Transform TransformDismiss { get { return m_transform_dismiss; } }

	#region StringGenerations

	[ContextMenu("Validate Localization")]
	protected void context_menu_validate_localization()
	{
		
	}

	#endregion

	#region Statics

	/// <summary>
	/// Returns 0 for a type never shown; T may be a category type, because show writes those keys
	/// too.
	/// </summary>
	public static float get_time_show<T>() where T : UIBase
	{
		float t = 0.0f;
		s_time_show.TryGetValue(typeof(T), out t);
		return t;
	}

	public static float get_time_dismiss<T>() where T : UIBase
	{
		float t = 0.0f;
		s_time_dismiss.TryGetValue(typeof(T), out t);
		return t;
	}

	#endregion

	#region Virtuals

    public virtual void localize_strings()
    {
    }
	
    /// <summary>
    /// When offline, the no-internet popup is shown and listeners are not notified. Otherwise the
    /// feedback popup opens, or a mail link if that popup is unavailable, and then
    /// on_feedback_click_event is raised.
    /// </summary>
    public void on_feedback_click()
	{
		if (!NetworkStateManager.isConnected)
		{
			PopupManager.Instance.get<PopupNoInternet>().show();
			return;
		}

		if (PopupSendFeedback.IsAvailable)
		{
			PopupManager.Instance.get<PopupSendFeedback>().show();
		}
		else
		{
			UIManager.Instance.open_url("mailto:support@studio.example?subject=ClashTactics&body=Support");
		}

		if (on_feedback_click_event != null)
		{
			on_feedback_click_event(this);
		}
    }
	
    /// <summary>
    /// Only one info widget is kept: a repeat for the same anchor is ignored, and a different
    /// anchor hides the old widget first. The parent defaults to the anchor, and the hide callback
    /// returns the widget to its pool.
    /// </summary>
    public void show_widget_unavailable_info(Transform anchor, string text, Transform parent = null)
    {
        if (m_widget_unavailable_info != null)
        {
            if(m_widget_unavailable_info.Anchor == anchor)
            {
                return;
            }
            m_widget_unavailable_info.hide();
        }
        if (parent == null)
        {
            parent = anchor;
        }
        m_widget_unavailable_info = ResourceManager.create<WidgetPopupTextLocked>(UIPrefabReferences.fetch_pool_resrouce_id<WidgetPopupTextLocked>(), parent);
        m_widget_unavailable_info.show(anchor, text, on_widget_unavailable_info_hide_complete);
    }

	public void show(UIShowSource source = UIShowSource.Untracked)
    {
        // Showing while visible or while a dismiss is pending does nothing; a tombstoned UI passes
        // because IsShowing is false.
        if (IsShowing || m_dismiss_in_progress)
        {
            return;
        }

		// If the source is Untracked and we are tombstoned, prefer the tombstone source.
		if (source != UIShowSource.Untracked || !IsTombstoned)
		{
			ShowSource = source;
		}

		IsShowing = true;
		IsTombstoned = false;
		NGUITools.SetActive(gameObject, true);
		if (m_pauses_world)
		{
			Main.pause_world(this);
		}

		// Only the first matching category is stamped, while UIBase and the concrete type always
		// are. For example, a popup shown at Time.time 12.5 writes 12.5 under PopupBase, UIBase
		// and its own type.
		if (this is PopupBase)
		{
			s_time_show[typeof(PopupBase)] = Time.time;
		}
		else if (this is ScreenBase)
		{
			s_time_show[typeof(ScreenBase)] = Time.time;
		}
		else if (this is TutorialBase)
		{
			s_time_show[typeof(TutorialBase)] = Time.time;
		}
		s_time_show[typeof(UIBase)] = Time.time;
		s_time_show[GetType()] = Time.time;
		on_show_start();
	}

    public void dismiss()
    {
		// Already hidden and not tombstoned: with no dismiss pending, revert_states forces
		// deactivation; with one pending, it is left to finish.
		if (!IsShowing && !IsTombstoned)
		{
			if (!m_dismiss_in_progress)
			{
				revert_states();
			}
            
            return;
        }

        IsShowing = false;
		ShowSource = UIShowSource.Untracked;

		if (m_pauses_world)
		{
			Main.unpause_world(this);
		}
		if (this is PopupBase)
		{
			s_time_dismiss[typeof(PopupBase)] = Time.time;
		}
		else if (this is ScreenBase)
		{
			s_time_dismiss[typeof(ScreenBase)] = Time.time;
		}
		else if (this is TutorialBase)
		{
			s_time_dismiss[typeof(TutorialBase)] = Time.time;
		}

		s_time_dismiss[typeof(UIBase)] = Time.time;
		s_time_dismiss[GetType()] = Time.time;

		// Make sure to explicitly hide the unavailable widget since it is a shared widget.
		if (m_widget_unavailable_info != null)
		{
			// Returned straight to the pool rather than hidden through its own callback.
			m_widget_unavailable_info.return_to_pool();
			m_widget_unavailable_info = null;
		}

		// Stays true until on_dismiss_complete calls revert_states, so show is refused in between.
		m_dismiss_in_progress = true;
		on_dismiss_start();
    }

	/// <summary>
	/// Hides without the dismiss path: no dismiss stamp and no on_dismiss_start. IsTombstoned lets
	/// a later Untracked show keep the old ShowSource, and lets dismiss still run. The subclass
	/// check can refuse the request.
	/// </summary>
	public void tombstone(MonoBehaviour requester)
	{
		if (!IsShowing)
		{
			return;
		}

		if (!verify_tombstone_request(requester))
		{
			return;
		}

		IsShowing = false;
		IsTombstoned = true;

		if (m_pauses_world)
		{
			Main.unpause_world(this);
		}
		revert_states();
	}

    /// <summary>
    /// Refused while any live input request remains; returns true after dismissing so the caller
    /// treats back as handled.
    /// </summary>
    public virtual bool navigate_backwards()
    {
		validate_disable_input_requests();
		if (m_disable_input_requests.Count > 0)
		{
			return false;
		}

		dismiss();
        return true;
    }

	public virtual bool on_web_redirect_complete(int points = 0)
	{
		return false;
	}

	protected abstract bool verify_tombstone_request(MonoBehaviour requester);

	#endregion

	#region Public

	public void validate_disable_input_requests()
	{
		if (m_disable_input_requests.Count == 0)
		{
			return;
		}

		// Destroyed objects compare equal to null in Unity, so they are removed before the second
		// pass reads activeInHierarchy.
		m_disable_input_requests.RemoveAll(x => x == null);
		m_disable_input_requests.RemoveAll(x => !x.activeInHierarchy);

		// Buttons are restored only when pruning empties the list; an already empty list returned
		// early above.
		if (m_disable_input_requests.Count == 0)
		{
			toggle_all_buttons_available(true);
			toggle_additional_input(true);
		}
	}

	public void disable_input(MonoBehaviour requester)
	{
		if (requester != null)
		{
			disable_input(requester.gameObject);
		}
	}

	public void disable_input(GameObject requester)
	{
		// Ignored while this object is inactive, and repeats are ignored, so one requester counts
		// once. Only the change from zero to one request disables the buttons.
		if (requester == null || !gameObject.activeSelf || m_disable_input_requests.Contains(requester))
		{
			return;
		}

		m_disable_input_requests.Add(requester);
		if (m_disable_input_requests.Count == 1)
		{
			toggle_all_buttons_available(false);
			toggle_additional_input(false);
		}
	}

	public void enable_input(MonoBehaviour requester)
	{
		if (requester != null)
		{
			enable_input(requester.gameObject);
		}
		else
		{
			validate_disable_input_requests();
		}
	}

	public void enable_input(GameObject requester)
	{
		// An unknown or null requester still triggers a prune, so stale entries can release the
		// lock.
		if (requester == null || !gameObject.activeSelf || !m_disable_input_requests.Contains(requester))
		{
			validate_disable_input_requests();
			return;
		}

		m_disable_input_requests.Remove(requester);
		if (m_disable_input_requests.Count == 0)
		{
			toggle_all_buttons_available(true);
			toggle_additional_input(true);
		}
	}

	public void enable_input(MonoBehaviour requester, float delay)
	{
		if (requester != null)
		{
			enable_input(requester.gameObject, delay);
		}
		else
		{
			validate_disable_input_requests();
		}
	}

	public void enable_input(GameObject requester, float delay)
	{
		// The delayed call is hosted on UIManager.Instance, and the requester is captured by the
		// lambda until it runs.
		GameHelper.wait_to_call(UIManager.Instance, () =>
		{
			enable_input(requester);
		}, delay);
	}

	public TooltipAnchor get_tooltip_anchor(TooltipPlacement placement)
	{
		TooltipAnchor tooltip_anchor = null;
		// Returns null for a placement with no child anchor; with duplicates, the last anchor
		// found in Awake wins.
		return m_tooltip_anchors.TryGetValue(placement, out tooltip_anchor) ? tooltip_anchor : null;
	}

	public float get_seconds_until_show_complete()
	{
		// Negative once the show tweens have ended.
		return (m_show_complete_time - Time.unscaledTime);
	}

	public void refresh_button_list()
	{
		// Includes inactive children; call again after adding buttons at runtime, or
		// toggle_all_buttons_available will miss them.
		m_buttons = GetComponentsInChildren<UIButton>(true);
	}

	public void show_error_flyoff<T>(string text, Transform origin = null, Vector3 offset = new Vector3()) where T : FlyoffTextUp
	{
		// Example: with a cooldown of 1.5 and the last flyoff at 10.0, a call at 11.0 gives 1.0 <
		// 1.5 and is dropped, while a call at 11.6 is shown and becomes the new timestamp.
		if (Time.unscaledTime - m_last_flyoff_time < m_flyoff_cooldown)
		{
			return;
		}

		FlyoffManager.Instance.show_text_flyoff<T>(text, origin, offset);
		m_last_flyoff_time = Time.unscaledTime;
	}

    public void show_error_flyoff(string text, Transform origin = null, Vector3 offset = new Vector3())
    {
		show_error_flyoff<FlyoffScreenTextUpLarge>(text, origin, offset);
    }

    /// <summary>
    /// With a null owner the flyoff goes straight to FlyoffManager and skips any cooldown.
    /// </summary>
    public static void show_error_flyoff(UIBase ui_base, string text, Transform origin = null, Vector3 offset = new Vector3())
    {
		if (ui_base == null)
		{
            FlyoffManager.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(text, origin, offset);
		}
		else
		{
			ui_base.show_error_flyoff<FlyoffScreenTextUpLarge>(text, origin, offset);
		}
    }

	public static void show_error_flyoff<T>(UIBase ui_base, string text, Transform origin = null, Vector3 offset = new Vector3()) where T : FlyoffTextUp
	{
		if (ui_base == null)
		{
			FlyoffManager.Instance.show_text_flyoff<T>(text, origin, offset);
		}
		else
		{
			ui_base.show_error_flyoff<T>(text, origin, offset);
		}
	}

	/// <summary>
	/// Only the first request locks this UI and both HUDs and starts the delayed spinner coroutine;
	/// nested calls only increment the count.
	/// </summary>
	public void start_waiting_for_response()
	{
		++m_waiting_for_response_requests;
		if (m_waiting_for_response_requests != 1)
		{
			return;
		}

		disable_input(this);
		UIManager.HUDTop.disable_input(this);
		UIManager.HUDBottom.disable_input(this);

		if (m_waiting_for_response_coroutine == null)
		{
			m_waiting_for_response_coroutine = StartCoroutine(waiting_for_response_coroutine());
		}
	}

	/// <summary>
	/// A failure plays the waiting tweens on every call, nested or not. Input is released only when
	/// the count returns to zero. If the spinner coroutine has already run, the spinner and
	/// background are turned off; if it is still pending, stopping it means they never appear.
	/// </summary>
	public void stop_waiting_for_response(bool success)
	{
		if (!success)
		{
			UIHelper.play_tweens(m_waiting_for_response_tweens, true, true);
		}

		--m_waiting_for_response_requests;
		if (m_waiting_for_response_requests != 0)
		{
			return;
		}

		enable_input(this);
		UIManager.HUDTop.enable_input(this);
		UIManager.HUDBottom.enable_input(this);

		if (m_waiting_for_response_coroutine == null)
		{
			UIManager.Instance.disable_waiting_spinner(this);
			UIManager.Instance.disable_faded_background(this, FadedBackgroundType._2D);
		}
		else
		{
			StopCoroutine(m_waiting_for_response_coroutine);
			m_waiting_for_response_coroutine = null;
		}
	}

	#endregion

	#region Protected

	protected virtual bool can_play_music()
	{
		return IsShowing;
	}

	protected virtual void toggle_additional_input(bool available)
	{

	}

	protected virtual void on_show_start()
	{
		localize_strings();

		// Cleared so a count left from an earlier showing does not carry over.
		m_waiting_for_response_requests = 0;
		SoundManager.Instance.play_sound(m_play_sound_data);
		SoundManager.Instance.play_music(m_play_music_data);
		UITweener longest_tween = UIHelper.play_tweens(m_show_tweens, true, true);
		if (longest_tween != null)
		{
			// Example: the longest tween has delay 0.2 and duration 0.3, so show completes at
			// unscaledTime + 0.5 and the hook fires at 0.51, after the tweens end.
			float tween_time = longest_tween.delay + longest_tween.duration;
			m_show_complete_time = Time.unscaledTime + tween_time;
			GameHelper.wait_to_call(this, on_show_tweens_complete, tween_time + 0.01f);
		}

		// on_show_complete runs one frame later, regardless of tween length.
		StartCoroutine(wait_for_show_complete_coroutine());
	}

	protected virtual void on_dismiss_start()
	{
		// Pending waits are cancelled and the spinner calls are undone, even if the spinner never
		// appeared.
		if (m_waiting_for_response_requests > 0)
		{
			UIManager.Instance.disable_waiting_spinner(this);
			UIManager.Instance.disable_faded_background(this, FadedBackgroundType._2D);
			m_waiting_for_response_requests = 0;
		}

		// A tombstoned UI was already deactivated by revert_states, so the deferred completion is
		// hosted on UIManager.Instance instead of this object.
		if (IsTombstoned)
		{
			GameHelper.wait_to_call(UIManager.Instance, on_dismiss_complete);
		}
		else
		{
			GameHelper.wait_to_call(this, on_dismiss_complete);
		}
	}

	protected virtual void on_show_complete()
	{

	}

	protected virtual void on_show_tweens_complete()
	{
		int length = m_show_tweens.Length;
		for (int i = 0; i < length; ++i)
		{
			UITweener tween = m_show_tweens[i];
			if (tween == null)
			{
				continue;
			}

			Transform transform = tween.transform;
			// Resets each tweened transform's local values once its tween has ended, and the
			// MarkAsChanged broadcast asks NGUI widgets beneath it to refresh.
			GameHelper.reset_locals(transform);
			transform.BroadcastMessage("MarkAsChanged", SendMessageOptions.DontRequireReceiver);
		}
	}

	protected virtual void on_dismiss_complete()
	{
		IsShowing = false;
		IsTombstoned = false;
		revert_states();
	}

	protected virtual IEnumerator wait_for_show_complete_coroutine()
	{
		yield return null;
		
		on_show_complete();
	}

	/// <summary>
	/// Shared teardown for dismiss completion and tombstone. It forgets the timer handle, clears
	/// the pending-dismiss flag, drops every input request, restores the buttons and deactivates
	/// the object.
	/// </summary>
	private void revert_states()
	{
		m_seconds = 0.0;
		m_coroutine_timer = null;
		m_dismiss_in_progress = false;
		m_disable_input_requests.Clear();
		toggle_all_buttons_available(true);
		toggle_additional_input(true);
		NGUITools.SetActive(gameObject, false);
	}

	private void toggle_all_buttons_available(bool available)
	{
		int length = m_buttons.Length;
		for (int i = 0; i < length; ++i)
		{
			UIButton button = m_buttons[i];
			if (button == null)
			{
				continue;
			}

			if (available)
			{
				// Each button gets back the availability stored when it was locked; a button with
				// no stored value becomes available.
				button.IsAvailable = button.WasAvailable.HasValue ? button.WasAvailable.Value : available;
                button.WasAvailable = null;
                button.DisableRequests = null;
			}
			else
			{
				// Buttons share the live request list, so they can see which requesters are
				// blocking them.
				button.DisableRequests = m_disable_input_requests;
				button.WasAvailable = button.IsAvailable;
				button.IsAvailable = false;
			}
		}
	}

	#endregion

	#region Timer

	protected virtual void on_timer_changed()
	{

	}

	protected virtual void on_timer_complete()
	{
		m_seconds = 0.0;
	}

	protected virtual void fetch_seconds()
	{

	}

	#endregion

	#region Private

	private IEnumerator waiting_for_response_coroutine()
	{
		yield return WAIT_FOR_SECONDS_WAITING_FOR_RESPONSE_LOADING_WHEEL_DELAY;
		UIManager.Instance.enable_waiting_spinner(this);
		UIManager.Instance.enable_faded_background(this, FadedBackgroundType._2D);
		m_waiting_for_response_coroutine = null;
	}

	protected void start_timer()
	{
		if (m_coroutine_timer == null)
		{
			m_coroutine_timer = StartCoroutine(timer_coroutine());
		}
	}

	protected void stop_timer()
	{
		if (m_coroutine_timer != null)
		{
			StopCoroutine(m_coroutine_timer);
			m_coroutine_timer = null;
		}
	}

	/// <summary>
	/// Reads the seconds first, and a value of zero or less ends at once without showing the label.
	/// Each tick refetches the value, writes the formatted text and waits m_wait_for_timer. At the
	/// end, the label can be hidden and on_timer_complete runs.
	/// </summary>
	private IEnumerator timer_coroutine()
	{
		fetch_seconds();
		if (m_seconds <= 0.0)
		{
			m_coroutine_timer = null;
			yield break;
		}

		NGUITools.SetActive(m_label_timer, true);
		m_transform_timer = m_label_timer.transform;
		while (m_seconds > 0.0)
		{
			fetch_seconds();
			string previous_text = m_label_timer.text;
			m_label_timer.text = m_timer_numeric_only ? StringDefinitions.build_timer_numeric_only(m_seconds) : StringDefinitions.build_timer(m_seconds);
			if (!string.Equals(m_text_timer_previous, previous_text))
			{
				m_text_timer_previous = previous_text;
				on_timer_changed();
			}
			yield return m_wait_for_timer;
			// On reaching zero the value is fetched once more, so a subclass can extend the
			// countdown before the loop condition is checked.
			if (m_seconds <= 0.0)
			{
				fetch_seconds();
			}
		}

		if (m_timer_hide_on_complete)
		{
			NGUITools.SetActive(m_label_timer, false);
		}

		m_coroutine_timer = null;
		on_timer_complete();
	}

	#endregion

	#region Callback Handlers

	protected virtual void add_listeners()
	{
		AdSystem.OnInterstitialDismissedEvent += on_interstitial_dismissed_listener;
		AdSystem.OnInterstitialDisplayedEvent += on_interstitial_displayed_listener;
	}

    protected virtual void Awake()
    {
        // Subscribes to ad events, then caches particle systems, buttons, tooltip anchors and the
        // panel. Sound and music are gated on can_play_music, which by default requires IsShowing.
        add_listeners();
        m_last_flyoff_time = -m_flyoff_cooldown;
        ShowSource = UIShowSource.Untracked;
        m_particle_systems = GetComponentsInChildren<ParticleSystem>(true);
        m_play_sound_data.Condition = can_play_music;
        m_play_music_data.Condition = can_play_music;
        refresh_button_list();
        TooltipAnchor[] tooltip_anchors = GetComponentsInChildren<TooltipAnchor>(true);
        m_tooltip_anchors = new Dictionary<TooltipPlacement, TooltipAnchor>(tooltip_anchors.Length, new EnumEqualityComparer<TooltipPlacement>());
        for(int i = 0; i < tooltip_anchors.Length; i++)
        {
            m_tooltip_anchors[tooltip_anchors[i].Placement] = tooltip_anchors[i];
        }
        if (m_use_precise_timer)
        {
            m_wait_for_timer = UIManager.WAIT_FOR_TIMER_PRECISE;
        }
        else
        {
            m_wait_for_timer = UIManager.WAIT_FOR_TIMER;
        }
        m_panel = GetComponentInChildren<UIPanel>();
        if (m_panel != null)
        {
            TransformPanel = m_panel.transform;
        }
    }

	private void on_interstitial_displayed_listener(string provider, string placement_alias)
	{
		if (!IsShowing)
		{
			return;
		}

		// Interstitials whose provider name contains this marker do not lock input.
		if (provider.Contains("InternalInterstitial"))
		{
			return;
		}

		disable_input(this);
	}

	private void on_interstitial_dismissed_listener(string provider, string placement_alias)
	{
		// Only a showing UI releases its lock here.
		if (IsShowing)
		{
			enable_input(this);
		}
	}

    protected virtual void OnDestroy()
    {
		remove_listeners();
    }

	protected virtual void remove_listeners()
	{
		AdSystem.OnInterstitialDismissedEvent -= on_interstitial_dismissed_listener;
		AdSystem.OnInterstitialDisplayedEvent -= on_interstitial_displayed_listener;
	}

	private void on_widget_unavailable_info_hide_complete(WidgetPopupTextLocked widget)
	{
		// The field is cleared only if it still refers to this widget, because a newer widget may
		// have replaced it; the hidden widget is pooled either way.
		if (widget == m_widget_unavailable_info)
		{
			m_widget_unavailable_info = null;
		}
		widget.return_to_pool();
	}
	#endregion
}
