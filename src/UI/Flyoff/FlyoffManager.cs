using System;
using System.Collections.Generic;
using UnityEngine;

public class FlyoffManager : MonoBehaviourSingleton<FlyoffManager> {
	/// <summary>
	/// Depths are hidden by shrinking the panel rather than deactivating it, so flyoffs under it
	/// keep running while hidden.
	/// </summary>
	public static readonly Vector3 HIDDEN_SCALE	= new Vector3(0.0001f, 0.0001f, 0.0001f);

	#region Data
	[SerializeField] private Transform m_panel_transform_popups;
	[SerializeField] private Transform m_panel_transform_screens;
	[SerializeField] private Transform m_panel_transform_world;

	[SerializeField] private float m_spawn_delay;
	[SerializeField] private float m_bonus_text_delay;

	/// <summary>
	/// Count curve: amounts up to m_count_linear_cap map one to one. Above that, the excess is
	/// raised to m_count_exponent and capped at m_count_max.
	/// </summary>
	[SerializeField] private float m_count_exponent;
	[SerializeField] private int m_count_max;
	[SerializeField] private int m_count_linear_cap;
	/// <summary>
	/// Caps resource flyoffs against m_num_active_flyoffs, which counts all active non-text
	/// flyoffs.
	/// </summary>
	[SerializeField] private int m_total_resource_max;

	/// <summary>
	/// Reaching either cap only makes a type reuse its own oldest active flyoff.
	/// </summary>
	[SerializeField] private int m_global_max;
	[SerializeField] private int m_global_max_text;

	private Dictionary<FlyoffDepth, Transform> m_panel_transforms = new Dictionary<FlyoffDepth, Transform>(new EnumEqualityComparer<FlyoffDepth>());

	private Dictionary<Type, List<FlyoffBase>> m_active_flyoffs = new Dictionary<Type, List<FlyoffBase>>();
	private Choreography.Options m_flyoff_options = new Choreography.Options();
	private Dictionary<Type, List<FlyoffBase>> m_flyoff_pool = new Dictionary<Type, List<FlyoffBase>>();
	private Dictionary<Type, PlayerResourceType> m_flyoff_to_player_resource = new Dictionary<Type, PlayerResourceType>();
	private Dictionary<Type, float> m_durations = new Dictionary<Type, float>();
	private List<Type> m_bonus_types = new List<Type>(20);

	/// <summary>
	/// Every resource type is pre-seeded because the indexer += and -= throw on a missing key. A
	/// new PlayerResourceType needs an entry here.
	/// </summary>
	private Dictionary<PlayerResourceType, int> m_num_flyoffs_resource = new Dictionary<PlayerResourceType, int>(new EnumEqualityComparer<PlayerResourceType>()) {
		{ PlayerResourceType.Invalid, 0 },
		{ PlayerResourceType.Card, 0 },
		{ PlayerResourceType.CurrencyPremium, 0 },
		{ PlayerResourceType.CurrencySoft, 0 },
		{ PlayerResourceType.XP, 0 },
	};

	/// <summary>
	/// Text and non-text flyoffs are counted separately, so each has its own cap.
	/// </summary>
	private int m_num_active_flyoffs;
	private int m_num_active_flyoffs_text;
	#endregion

	#region Properties
	public float SpawnDelay						{ get { return m_spawn_delay; } }
	/// <summary>
	/// Built once in Awake from m_spawn_delay, so later changes to the delay do not reach it.
	/// </summary>
	public WaitForSeconds SpawnDelayWaitForSeconds	{ get { return m_spawn_delay_wait_for_seconds; } }
	#endregion

	/// <summary>
	/// Until this runs, nothing is subscribed to dismiss events. Dismissed flyoffs then stay in the
	/// active lists and are not pooled.
	/// </summary>
	public void setup() {
		add_listeners();
	}

	/// <summary>
	/// Gets the shared empty flyoff options (call reset as needed for reusability)
	/// </summary>
	public Choreography.Options get_empty_flyoff_options() {
		// Returns one shared instance that every show call also resets. Callers must not hold it
		// across another flyoff call.
		m_flyoff_options.reset();
		return m_flyoff_options;
	}

	/// <summary>
	/// Toggle a Flyoff depth (hide or show)
	/// </summary>
	public void toggle_depth(FlyoffDepth depth, bool visible) {
		// Only the three depths mapped in Awake exist. Any other depth, or a call before Awake,
		// throws.
		m_panel_transforms[depth].localScale = visible ? Vector3.one : HIDDEN_SCALE;
	}

	/// <summary>
	/// Toggle all Flyoff depths (hide or show)
	/// </summary>
	public void toggle_all_depths(bool visible) {
		toggle_depth(FlyoffDepth.Popups, visible);
		toggle_depth(FlyoffDepth.Screens, visible);
		toggle_depth(FlyoffDepth.World, visible);
	}

	/// <summary>
	/// Registers a duration for a specific Flyoff
	/// </summary>
	public void register_duration(Type type, float duration) {
		// The last registration for a type wins.
		m_durations[type] = duration;
	}

	/// <summary>
	/// Registers a PlayerResourceType for a specific Flyoff
	/// </summary>
	public void register_resource(Type type, PlayerResourceType player_resource_type) {
		m_flyoff_to_player_resource[type] = player_resource_type;
	}

	public void register_bonus(Type type) {
		// Duplicates are harmless because this list is only ever checked with Contains.
		m_bonus_types.Add(type);
	}

	/// <summary>
	/// Matches the exact type, so active subclasses of T are not counted.
	/// </summary>
	public bool is_active<T>() where T : FlyoffBase {
		List<FlyoffBase> active_flyoffs = null;
		if (m_active_flyoffs.TryGetValue(typeof(T), out active_flyoffs)) {
			return active_flyoffs.Count > 0;
		}

		return false;
	}

	/// <summary>
	/// Exclusions match exact types only.
	/// </summary>
	public bool is_any_active(List<Type> exclusions = null) {
		foreach (KeyValuePair<Type, List<FlyoffBase>> kvp in m_active_flyoffs) {
			if (exclusions != null && exclusions.Contains(kvp.Key)) {
				continue;
			}

			if (kvp.Value.Count > 0) {
				return true;
			}
		}

		return false;
	}

	public bool is_any_active(PlayerResourceType player_resource_type) {
		// Seeded keys mean this lookup does not throw for the five listed values.
		return m_num_flyoffs_resource[player_resource_type] > 0;
	}
		
	// show multiple flyoffs (using explicit templates and counts)
	/// <returns>The duration of the call (not including delay offset)</returns>
	public float show_flyoffs<T>(Choreography.Options options_template, int flyoff_count, float delay = 0.0f) where T : FlyoffBase {
		// Each flyoff starts one spawn delay after the previous one. Example: delay 0, spawn delay
		// 0.1 and count 3 give show delays 0, 0.1 and 0.2.
		for (int i = 0; i < flyoff_count; ++i) {
			Choreography.Options flyoff_options = options_template;
			flyoff_options.ShowDelay = delay;
			show_flyoff<T>(flyoff_options);

			delay += m_spawn_delay;
		}

		// The starting delay is not included, matching the returns note.
		return get_spawn_duration<T>(flyoff_count);
	}

	// show a single flyoff
	public T show_flyoff<T>(Choreography.Options options) where T : FlyoffBase {
		List<FlyoffBase> active_flyoffs = null;

		Type type = typeof(T);
		T flyoff = null;

		bool do_register = true;

		bool is_text = type.IsSubclassOf(typeof(FlyoffTextUp));
		// The cap forces reuse only when this same type already has an active flyoff. Otherwise a
		// pooled or new flyoff is still shown past the cap.
		if (is_at_max(is_text) && m_active_flyoffs.TryGetValue(type, out active_flyoffs) && active_flyoffs.Count > 0) {
			// A reused flyoff is already counted and listed, so the counters are not bumped again.
			do_register = false;

			// reuse the oldest active one if at max
			// do NOT remove it from the active list (since it isn't going into the pool)
			flyoff = active_flyoffs.first() as T;

			// hide it so that when play is called, it is shown again
			NGUITools.SetActive(flyoff, false);
		}
		else if (m_flyoff_pool.TryGetValue(type, out active_flyoffs)) { // get a flyoff from the pool to use
			flyoff = active_flyoffs.pop() as T;
		}
		
		// if we couldn't grab a flyoff from the pool or from the active list, instantiate one
		if (flyoff == null) {
			flyoff = UIPrefabReferences.instantiate<T>();
			// The parent must be the depth panel, because the dismiss listener only pools flyoffs
			// parented directly to it.
			GameHelper.add_child_to_parent(flyoff.transform, m_panel_transforms[flyoff.Depth], true);
		}

		// register for dismiss events when the flyoff is first created
		if (do_register) {
			// if the flyoff is a player resource, track it specifically
			FlyoffPlayerResource flyoff_pr = flyoff as FlyoffPlayerResource;
			if (flyoff_pr != null) {
				// Incremented only on this path. The dismiss listener decrements it.
				m_num_flyoffs_resource[flyoff_pr.PlayerResourceType] += 1;
			}

			// move the flyoff into the active list
			if (m_active_flyoffs.TryGetValue(type, out active_flyoffs) == false) {
				active_flyoffs = new List<FlyoffBase>(20);
				m_active_flyoffs[type] = active_flyoffs;
			}
			active_flyoffs.Add(flyoff);

			if (is_text) {
				m_num_active_flyoffs_text += 1;
			}
			else {
				m_num_active_flyoffs += 1;
			}
		}

		// Plays immediately, so a caller may reset the shared options as soon as this returns.
		flyoff.play(options);

		return flyoff;
	}

	public bool is_at_max(bool is_text) {
		if (is_text) {
			// The cap is reached at equality. A cap of 0 makes every type with an active flyoff
			// reuse it.
			return m_num_active_flyoffs_text >= m_global_max_text;
		}

		return m_num_active_flyoffs >= m_global_max;
	}

	/// <summary>
	/// Spawns and plays flyoffs for a resource gain or loss
	/// </summary>
	/// <returns>The duration of the call (not including delay offset)</returns>
	public float show_popup_resource_flyoffs(MonoBehaviour requestor, PlayerResourceChangeData change_data, float delay = 0.0f, Transform start = null) {
		return show_popup_resource_flyoffs(requestor, change_data.PlayerResourceType, change_data.Amount, delay, start);
	}

	public float show_popup_resource_flyoffs(MonoBehaviour requestor, PlayerResourceType player_resource_type, double amount, float delay = 0.0f, Transform start = null) {
		// disable taps and auto-enable a bit later
		UIBase ui_base = requestor is UIBase ? requestor as UIBase : NGUITools.FindInParents<UIBase>(requestor.transform);
		// Cards fly to the bottom HUD and every other type to the top HUD, so both the disable and
		// the enable must pick the same HUD.
		if (player_resource_type == PlayerResourceType.Card) {
			UIManager.HUDBottom.disable_input(ui_base);
		}
		else {
			UIManager.HUDTop.disable_input(ui_base);
		}

		float duration = 0.0f;
		// Any other type spawns nothing, so the duration is just the text flyoff's.
		switch (player_resource_type) {
			case PlayerResourceType.Card: duration = show_resource_flyoffs<FlyoffPopupCard>(amount, delay: delay, start: start, pull_widget: true); break;
			case PlayerResourceType.CurrencyPremium: duration = show_resource_flyoffs<FlyoffPopupCurrencyPremium00>(amount, delay: delay, start: start, pull_widget: true); break;
			case PlayerResourceType.CurrencySoft: duration = show_resource_flyoffs<FlyoffPopupCurrencySoft00>(amount, delay: delay, start: start, pull_widget: true); break;
			case PlayerResourceType.XP: duration = show_resource_flyoffs<FlyoffPopupXP00>(amount, delay: delay, start: start, pull_widget: true); break;
		}

		// Adds the resource text flyoff's length, because that text starts after the resource
		// flyoffs finish.
		duration += get_flyoff_duration<FlyoffTextUpPlayerResource>();

		// reenable taps (restore the interface)
		if (player_resource_type == PlayerResourceType.Card) {
			UIManager.HUDBottom.enable_input(ui_base, duration);
		}
		else {
			UIManager.HUDTop.enable_input(ui_base, duration);
		}

		return duration;
	}

	/// <summary>
	/// Spawns and plays flyoffs for a resource gain or loss
	/// </summary>
	/// <returns>The duration of the call (not including delay offset)</returns>
	public float show_resource_flyoffs<T>(double amount, float delay = 0.0f, object start = null, bool pull_widget = false, bool show_text = true, bool is_end_moving = false) where T : FlyoffPlayerResource {
		// make sure the flyoff is registered with its corresponding resource type
		Type type = typeof(T);
		// First use instantiates one hidden instance, which the dismiss listener parks in the
		// pool. If the mapping is still missing afterward, this returns -1.
		if (m_flyoff_to_player_resource.ContainsKey(type) == false) {
			register_flyoff<T>();
		}

		PlayerResourceType player_resource_type = PlayerResourceType.Invalid;
		if (m_flyoff_to_player_resource.TryGetValue(type, out player_resource_type) == false) {
			return -1;
		}

		// At least one flyoff is always shown. Example: linear cap 5, exponent 0.5, max 12 and
		// amount 10 give 5 + ceil(√5) = 8. With a resource max of 20 and 18 active, that drops to
		// 2. Zero or negative amounts give 1.
		int count = Mathf.Max(1, Mathf.Min(get_flyoff_count(amount), m_total_resource_max - m_num_active_flyoffs));
		// The duration uses the capped count, so it matches what actually spawns.
		float duration = get_spawn_duration<T>(count);

		WidgetPlayerResource widget = null;
		Transform end = null;
		if (player_resource_type == PlayerResourceType.Card) {
			end = UIManager.HUDBottom.ButtonCardsFlyoffTarget;
		}
		else {
			widget = UIManager.HUDTop.get_widget(player_resource_type);
			if (widget == null) {
				return -1.0f;
			}

			end = widget.FlyoffDestination;

			// pause widget animation until the first flyoff dismisses
			if (is_any_active(player_resource_type) == false && widget.IsPaused == false) {
				widget.pause(-1);
			}

			// make sure the widget appears over the shared flyoff panel
			if (pull_widget) {
				// Deferred by the starting delay so the widget rises as the first flyoff appears.
				GameHelper.wait_to_call(this, () => { widget.pull_to_foreground(); }, delay, false);
			}

			// show the text flyoff
			if (show_text) {
				// The text waits for the whole batch (duration + delay). It is shown before the
				// loop so the shared options are consumed before the loop resets them.
				show_flyoff<FlyoffTextUpPlayerResource>(get_resource_text_options<T>(widget, player_resource_type, amount, duration + delay));
			}
		}

		for (int i = 0; i < count; ++i) {
			m_flyoff_options.reset();
			m_flyoff_options.ShowDelay = delay;
			m_flyoff_options.BezierOptions.Start = start;
			m_flyoff_options.BezierOptions.End = end;
			m_flyoff_options.BezierOptions.IsEndMoving = is_end_moving;

			// Only the first flyoff's options get unpause attached.
			if (i == 0 && widget != null) {
				m_flyoff_options.BezierOptions.OnFinishedEvent += widget.unpause;
			}

			show_flyoff<T>(m_flyoff_options);

			delay += m_spawn_delay;
		}

		if (pull_widget && widget != null) {
			// Waits until the batch and its text have finished before undoing the
			// pull_to_foreground.
			GameHelper.wait_to_call(this, () => { resolve_widget_depth(widget); }, duration + (show_text ? get_flyoff_duration<FlyoffTextUpPlayerResource>() : 0.0f), false);
		}
		
		return duration;
	}

	public T show_text_flyoff<T>(string text, Transform origin = null, float delay = 0.0f) where T : FlyoffTextUp {
		return show_text_flyoff<T>(text, origin, Vector3.zero, delay);
	}

	public T show_text_flyoff<T>(string text, Transform origin, Vector3 offset, float delay = 0.0f) where T : FlyoffTextUp {
		m_flyoff_options.reset();
		m_flyoff_options.ShowDelay = delay;
		m_flyoff_options.ChoreographyOrigin = origin;
		m_flyoff_options.ChoreographyOriginOffset = offset;
		m_flyoff_options.Text = text;
		return show_flyoff<T>(m_flyoff_options);
	}

	/// <summary>
	/// The int overload skips the early m_count_max return but still caps through the curve.
	/// </summary>
	public float get_flyoff_duration<T>(int amount = 1) where T : FlyoffBase {
		return get_spawn_duration<T>(get_flyoff_count(amount));
	}

	/// <summary>
	/// Returns the length of that many flyoffs spawned one spawn delay apart
	/// </summary>
	private float get_spawn_duration<T>(int flyoff_count) where T : FlyoffBase {
		Type type = typeof(T);

		if (m_durations.ContainsKey(type) == false) {
			register_flyoff<T>();
		}

		float duration = 0.0f;
		if (m_durations.TryGetValue(type, out duration) == false) {
			return -1.0f;
		}

		return duration + (flyoff_count * m_spawn_delay);
	}

	/// <summary>
	/// Returns the expected length of a flyoff for the given player resource type and amount
	/// </summary>
	/// <returns>The expected length of a flyoff appended to an update of the player resource type</returns>
	public float get_flyoff_duration(PlayerResourceType player_resource_type) {
		// Only the currencies have a trailing flyoff here. Every other type returns 0.
		switch (player_resource_type) {
			case PlayerResourceType.CurrencyPremium:
				return get_flyoff_duration<FlyoffPopupCurrencyPremium00>();
			case PlayerResourceType.CurrencySoft:
				return get_flyoff_duration<FlyoffPopupCurrencySoft00>();
			default:
				return 0;
		}
	}

	/// <summary>
	/// Return the appropriate number of flyoffs for a given amount
	/// </summary>
	private int get_flyoff_count(double amount) {
		// Amounts above m_count_max return m_count_max directly, without the curve.
		if (amount > m_count_max) {
			return m_count_max;
		}

		// The cast truncates, so 4.9 counts as 4.
		return get_flyoff_count((int)amount);
	}

	/// <summary>
	/// Return the appropriate number of flyoffs for a given amount
	/// </summary>
	private int get_flyoff_count(int amount) {
		// exponential function is applied after a designated point
		return amount <= m_count_linear_cap ? amount : Mathf.Min(Mathf.CeilToInt(Mathf.Pow(amount - m_count_linear_cap, m_count_exponent)) + m_count_linear_cap, m_count_max);
	}

	/// <summary>
	/// Overwrites the shared options; the caller passes the result to show_flyoff before anything
	/// else resets it.
	/// </summary>
	private Choreography.Options get_resource_text_options<T>(WidgetPlayerResource widget, PlayerResourceType player_resource_type, double amount, float delay) where T : FlyoffPlayerResource {
		m_flyoff_options.reset();
		m_flyoff_options.ShowDelay = delay;

		m_flyoff_options.ChoreographyOrigin = widget.FlyoffTextOrigin;

		// show bonus text and add some delay if this is a bonus flyoff
		if (m_bonus_types.Contains(typeof(T))) {
			m_flyoff_options.Text = StringDefinitions.build_bonus_string(player_resource_type, amount);
			// Bonus text starts an extra m_bonus_text_delay after a regular one would.
			m_flyoff_options.ShowDelay += m_bonus_text_delay;
		}
		else {
			m_flyoff_options.Text = StringDefinitions.build_string(player_resource_type, amount);
		}

		return m_flyoff_options;
	}

	#region UI Spawning
	/// <summary>
	/// Creates a hidden instance and runs it through the dismiss handler. Its parent is the depth
	/// panel, so it lands in the pool.
	/// </summary>
	private T register_flyoff<T>() where T : FlyoffBase {
		T flyoff = UIPrefabReferences.instantiate<T>();
		GameHelper.add_child_to_parent(flyoff.transform, m_panel_transforms[flyoff.Depth], true);
		NGUITools.SetActive(flyoff, false);

		on_flyoff_dimsiss_listener(flyoff);

		return flyoff;
	}

	private void resolve_widget_depth(WidgetPlayerResource widget) {
		// if a flyoff added a popup or screen on top of the bucket icon, and the popup doesn't need the bucket gone, don't do anything

		if (widget.PlayerResourceType == PlayerResourceType.CurrencyPremium) {
			// Leaves the widget in the foreground while a popup or screen has asked for that
			// currency.
			if (MonoBehaviourSingleton<PopupManager>.Instance.is_currency_premium_requested() || MonoBehaviourSingleton<ScreenManager>.Instance.is_currency_premium_requested()) {
				return;
			}
		}
		else if (widget.PlayerResourceType == PlayerResourceType.CurrencySoft) {
			if (MonoBehaviourSingleton<PopupManager>.Instance.is_currency_soft_requested() || MonoBehaviourSingleton<ScreenManager>.Instance.is_currency_soft_requested()) {
				return;
			}
		}

		// Reached for every other resource type as well.
		widget.restore_parent();
	}
	#endregion // UI Spawing

	#region Event Listeners
	private void add_listeners() {
		ChatManager.on_profanity_filter_event += on_profanity_filter_listener;
		BattleManager.on_match_making_end_event += on_match_making_end_listener;
		ClanManager.on_clan_kicked_event += on_clan_kicked_listener;
		// This subscription is what returns dismissed flyoffs to the pools and decrements the
		// active counters.
		FlyoffBase.on_dismiss_event += on_flyoff_dimsiss_listener;
		FriendlyBattleManager.on_battle_cancel_success_event += on_battle_cancel_success_listener;
		FriendlyBattleManager.on_battle_join_failed_event	+= on_battle_join_failed_listener;
	}


	private void on_profanity_filter_listener() {
		// only plays when a chat message with profanity is blocked and removed
		show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_INVALID_MESSAGE"), null);
	}

	private void on_match_making_end_listener(OnMatchMakingEndEventData on_match_making_end_event_data) {
		MatchMakingResult result = on_match_making_end_event_data.Result;

		// you handle the successful Friendly Battle flyoff on the ScreenMatchMaking since you immediately enter a new screen
		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenMatchMaking>() == false) {
			show_match_making_end_flyoffs(result);
		}
	}

	private void on_clan_kicked_listener(Clan clan) {
		show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_KICKED_FROM_CLAN"), null);
	}

	private void on_battle_cancel_success_listener() {
		show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_FRIENDLY_BATTLE_CANCELED"), null);
	}

	private void on_battle_join_failed_listener(MatchMakingResult result) {
		show_match_making_end_flyoffs(result);
	}

	// keep track of what is active and move dismissed flyoffs to the proper pool
	private void on_flyoff_dimsiss_listener(FlyoffBase flyoff) {
		// any flyoff inside the shared actives panel is managed by another flyoff, bail
		if (flyoff.transform.parent != m_panel_transforms[flyoff.Depth]) {
			return;
		}

		Type flyoff_type = flyoff.GetType();

		List<FlyoffBase> flyoffs = null;

		// update the active list
		FlyoffPlayerResource flyoff_pr = flyoff as FlyoffPlayerResource;
		if (flyoff_pr != null) {
			m_num_flyoffs_resource[flyoff_pr.PlayerResourceType] -= 1;
		}

		// The counters drop only if the flyoff was still in the active list.
		if (m_active_flyoffs.TryGetValue(flyoff_type, out flyoffs) && flyoffs.Contains(flyoff)) {
			flyoffs.Remove(flyoff);

			if (flyoff is FlyoffTextUp) {
				m_num_active_flyoffs_text -= 1;
			}
			else { // don't count text flyoffs towards the cap
				m_num_active_flyoffs -= 1;
			}

		}

		// repark the flyoff in the pool
		if (m_flyoff_pool.TryGetValue(flyoff_type, out flyoffs) == false) {
			flyoffs = new List<FlyoffBase>(20);
			m_flyoff_pool[flyoff_type] = flyoffs;
		}
		// Pool lists are keyed by the exact runtime type, which matches the typeof(T) lookup in
		// show_flyoff.
		flyoffs.Add(flyoff);
	}

	/// <summary>
	/// Fills the pool with hidden instances under their depth panels, so later shows pop them
	/// instead of instantiating.
	/// </summary>
	private void preload_flyoff<T>(int count) where T : FlyoffBase {
		Type type = typeof(T);
		List<FlyoffBase> flyoffs = null;

		if (m_flyoff_pool.TryGetValue(type, out flyoffs) == false) {
			flyoffs = new List<FlyoffBase>(20);
			m_flyoff_pool[type] = flyoffs;
		}

		for (int i = 0; i < count; ++i) {
			FlyoffBase flyoff = UIPrefabReferences.instantiate<T>();
			GameHelper.add_child_to_parent(flyoff.transform, m_panel_transforms[flyoff.Depth], true);
			NGUITools.SetActive(flyoff, false);

			flyoffs.Add(flyoff);
		}
	}
	#endregion // Event Listeners

	private void show_match_making_end_flyoffs(MatchMakingResult result) {
		if (result == MatchMakingResult.FriendlyBattleCanceled) {
			show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_FRIENDLY_BATTLE_OPPONENT_CANCELED"), null);
		}
		else if (result == MatchMakingResult.FriendlyBattleCreatorNotOnline) {
			show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_FRIENDLY_BATTLE_CREATOR_NOT_ONLINE"), null);
		}
		else if (result == MatchMakingResult.FriendlyBattleStatusNotWaiting) {
			show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_FRIENDLY_BATTLE_STATUS_NOT_WAITING"), null);
		}
	}

	#region Unity
	private void Awake() {
		// The singleton and the panel map are set here, so any spawn or toggle_depth before Awake
		// fails.
		MonoBehaviourSingleton<FlyoffManager>.Instance = this;

		m_panel_transforms[FlyoffDepth.Popups] = m_panel_transform_popups;
		m_panel_transforms[FlyoffDepth.Screens] = m_panel_transform_screens;
		m_panel_transforms[FlyoffDepth.World] = m_panel_transform_world;

		// set the spawning intervals
		m_spawn_delay_wait_for_seconds = new WaitForSeconds(SpawnDelay);
	}
	#endregion // Unity

#region Flyoff Spawn Delays
	// spawn delay to use between spawns (while instantiating multiple flyoffs)
	private WaitForSeconds m_spawn_delay_wait_for_seconds;
#endregion // spawn delays
}
