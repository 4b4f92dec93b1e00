/*
 * Keeps every UI screen as a single cached instance per type and tracks the shown screens as a
 * stack whose last entry is the current screen. Screens are created synchronously by get,
 * asynchronously by get_async, or in the background through a queued preload coroutine. ScreenBase
 * show and dismiss callbacks keep m_screen_stack in step, and dismissing the top screen re-shows
 * the one beneath it. Touch input on one of the five main screens becomes a horizontal swipe:
 * on_drag and on_drag_release move an outgoing and an incoming screen through the shared
 * m_screen_offset, and screen_slide_coroutine finishes the motion. setup must run before any of
 * this, because it subscribes the game-event listeners and computes the off-screen positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class ScreenManager : MonoBehaviourSingleton<ScreenManager>
{
	public const float SWIPE_TRANSITION_TIME = 0.25f;

	/// <summary>
	/// Measured in raw Unity pixels against the touch movement. It is also the distance the drag
	/// origin is pulled toward the touch once a swipe begins.
	/// </summary>
	[SerializeField] private float m_swipe_drag_begin_threshold = 40.0f;
	/// <summary>
	/// Offset in NGUI units beyond which a released swipe commits to the neighbouring screen,
	/// whatever its speed.
	/// </summary>
	[SerializeField] private float m_swipe_navigate_threshold   = 640.0f;
	/// <summary>
	/// The neighbouring screen appears only once the offset magnitude exceeds this. setup also adds
	/// it on both sides of the screen width, so off-screen positions sit this far past the edge.
	/// </summary>
	[SerializeField] private float m_swipe_show_threshold       = 0.0f;
	/// <summary>
	/// Minimum change in offset during the last drag event needed to commit a short swipe. The
	/// change must also point the same way as the offset.
	/// </summary>
	[SerializeField] private float m_swipe_velocity_threshold   = 0.5f;

	/// <summary>
	/// Added to t per second in screen_slide_coroutine. Starting from rest, a slide at 4.0 takes
	/// 0.25 s.
	/// </summary>
	public const float SWIPE_TRANSITION_FREQUENCY = 4.0f;

	/// <summary>
	/// Index order is the left-to-right swipe layout. A negative offset moves to the next index,
	/// e.g. from ScreenHome (2) to ScreenClans (3).
	/// </summary>
	public static readonly IScreenClassReference[] MAIN_SCREENS = new IScreenClassReference[] {
		new ScreenClassReference<ScreenShop>(),
		new ScreenClassReference<ScreenCardCollection>(),
		new ScreenClassReference<ScreenHome>(),
		new ScreenClassReference<ScreenClans>(),
		new ScreenClassReference<ScreenLeaderboards>(),
	};

	/// <summary>
	/// Active only while the most recently shown screen does not use the world camera.
	/// </summary>
	[SerializeField] private GameObject m_display_background;
	[SerializeField] private Transform  m_screens_root;

	/// <summary>
	/// An optional scene-placed shop, registered in setup so that get&lt;ScreenShop&gt; reuses it.
	/// </summary>
	[SerializeField] private ScreenShop m_screen_shop;

	[SerializeField] PlaySoundData m_swipe_sound_data;

	/// <summary>
	/// Non-null while the preload queue drains, so preload starts at most one coroutine.
	/// </summary>
	private Coroutine  m_coroutine_preload;
	/// <summary>
	/// IsSliding reads this handle, so every exit of screen_slide_coroutine sets it back to null.
	/// </summary>
	private Coroutine  m_coroutine_slide;
	/// <summary>
	/// Both offsets are set in setup to one padded screen width left or right of the screens root.
	/// </summary>
	private Vector3    m_screen_offset_left = new Vector3();
	private Vector3    m_screen_offset_right = new Vector3();
	/// <summary>
	/// Null means there is no candidate swipe, and on_drag then ignores movement.
	/// </summary>
	private Vector2?   m_drag_origin;
	/// <summary>
	/// The previous drag x in NGUI units, so that each on_drag adds only the change since the last
	/// event.
	/// </summary>
	private float      m_drag_offset;
	private bool       m_is_dragging;
	/// <summary>
	/// X position of the outgoing screen. The incoming screen sits one screen width away on the
	/// opposite side.
	/// </summary>
	private float      m_screen_offset;
	private Type       m_screen_matchmaking_type = null;
	private ScreenBase m_screen_sliding_out;
	private ScreenBase m_screen_sliding_in;
	/// <summary>
	/// Change in drag offset from the latest event. It is per event, not per second.
	/// </summary>
	private float      m_swipe_velocity;
	/// <summary>
	/// Converts Unity screen pixels to NGUI units.
	/// </summary>
	private float      m_unity_to_ngui_pixels;

	private Dictionary<Type, ScreenBase> m_screens = new Dictionary<Type, ScreenBase>();
	/// <summary>
	/// Pending loads per type, so repeated get_async calls share one load.
	/// </summary>
	private Dictionary<Type, AsyncResult> m_screens_loading = new Dictionary<Type, AsyncResult>();
	private Queue<ScreenLoader> m_screens_preload = new Queue<ScreenLoader>(2);

	/// <summary>
	/// Appended to by on_screen_show_start and removed from by the dismiss listener.
	/// </summary>
	private List<ScreenBase> m_screen_stack = new List<ScreenBase>();

	public bool IsTransitioning
	{
		get { return m_is_dragging || IsSliding; }
	}

	public bool IsSliding
	{
		get { return m_coroutine_slide != null; }
	}

	public bool IsAnyMainScreenShowing
	{
		get
		{
			for (int i = 0; i < MAIN_SCREENS.Length; ++i)
			{
				if (MAIN_SCREENS[i].IsActive)
				{
					return true;
				}
			}
			return false;
		}
	}

	public float SwipeDragBeginThreshold
	{
		get { return m_swipe_drag_begin_threshold; }
	}

	public Transform TransformDismiss
	{
		get
		{
			if (m_screen_stack.Count == 0)
			{
				return null;
			}
			ScreenBase screen = m_screen_stack[m_screen_stack.Count - 1];
			return screen.TransformDismiss;
		}
	}

	public Type ScreenMatchMakingType
	{
		get
		{
			// Resolved from the variable's value on first use. If the lookup fails, it stays null
			// and is retried on the next read.
			if (m_screen_matchmaking_type == null)
			{
				UIPrefabReferencesAsset.Instance.PrefabTypes.TryGetValue(ABVariables.MATCHMAKING_SEARCHING_SCREEN_TREATMENT.Value, out m_screen_matchmaking_type);
			}
			return m_screen_matchmaking_type;
		}
	}

	/// <summary>
	/// Must be called once before use. Calling it again would subscribe every listener a second
	/// time.
	/// </summary>
	public void setup()
	{
		add_listeners();

		ScreenBase.register_on_show(on_screen_show_start);

		if (m_screen_shop != null)
		{
			m_screens[typeof(ScreenShop)] = m_screen_shop;
		}

		m_unity_to_ngui_pixels = UIRoot.list[0].pixelSizeAdjustment;
		// Example: Screen.width 1080, adjustment 1.0 and show threshold 0 give 1080, so the
		// offsets are root x ∓1080.
		float screen_width = Screen.width * m_unity_to_ngui_pixels + m_swipe_show_threshold * 2.0f;
		m_screen_offset_left = m_screens_root.localPosition - new Vector3(screen_width, 0.0f, 0.0f);
		m_screen_offset_right = m_screens_root.localPosition + new Vector3(screen_width, 0.0f, 0.0f);
	}

	// Screens that are loaded asynchronously need a callback to this function 
	public void on_screen_async_instantiated<T>(T new_screen, AsyncResult<T> result) where T : ScreenBase
	{
		ScreenBase screen = null;
		// If an instance was registered while loading, for example by get, that one wins and the
		// new instance is not registered.
		if (!m_screens.TryGetValue(typeof(T), out screen))
		{
			if (new_screen != null)
			{
				screen = instantiate_screen(new_screen);
			}
		}
		// Removed before completing, so callbacks that call get_async again find the cached entry
		// rather than the finished load.
		m_screens_loading.Remove(typeof(T));
		result.complete(screen as T);
	}

	/// <summary>
	/// There are three cases: a cached instance completes immediately, an in-flight load gains the
	/// callback and returns the shared result, and otherwise a new load starts.
	/// </summary>
	public AsyncResult<T> get_async<T>(Action<T> callback = null) where T : ScreenBase
	{
		ScreenBase screen = null;
		AsyncResult result = null;
		if (m_screens.TryGetValue(typeof(T), out screen))
		{
			return AsyncResult<T>.cached(screen as T, callback);
		}
		else if (m_screens_loading.TryGetValue(typeof(T), out result))
		{
			(result as AsyncResult<T>).add_callback(callback);
			return result as AsyncResult<T>;
		}
		else
		{
			AsyncResult<T> new_result = AsyncResult<T>.pending(callback);
			AsyncResult<T> async_ret = UIPrefabReferences.instantiate_singleton_async<T>(delegate(T s) {
				on_screen_async_instantiated(s, new_result);
			});
			new_result.copy_result_data_from(async_ret);

			m_screens_loading[typeof(T)] = new_result;
			return new_result;
		}
	}

	public void preload<T>() where T : ScreenBase
	{
		Type type = typeof(T);
		// The generic matchmaking type stands for whichever concrete variant the configuration
		// selects. Any other value preloads nothing.
		if (type == typeof(ScreenMatchMaking))
		{
			if (ScreenMatchMakingType == typeof(ScreenMatchMakingArena))
			{
				preload<ScreenMatchMakingArena>();
			}
			else if (ScreenMatchMakingType == typeof(ScreenMatchMakingDeck))
			{
				preload<ScreenMatchMakingDeck>();
			}
			return;
		}

		if (m_screens.ContainsKey(type) || m_screens_loading.ContainsKey(type))
		{
			return;
		}
		// Queued loads run in order, one after another, on a single coroutine.
		m_screens_preload.Enqueue(new ScreenLoader<T>(null));
		if (m_coroutine_preload == null)
		{
			m_coroutine_preload = StartCoroutine(preload_coroutine());
		}
	}

	private IEnumerator preload_coroutine()
	{
		while (m_screens_preload.Count > 0)
		{
			// Each loader's load result is yielded, so the next load starts only after the
			// previous one finishes.
			yield return m_screens_preload.Dequeue().load();
		}
		// Cleared so that a later preload starts a fresh coroutine.
		m_coroutine_preload = null;
	}

	public T get<T>() where T : ScreenBase
	{
		ScreenBase screen = null;
		// A missing screen is created synchronously, parented, registered and left inactive.
		if (!m_screens.TryGetValue(typeof(T), out screen))
		{
			screen = instantiate_screen<T>();
		}
		return screen as T;
	}

	public T get_active<T>() where T : ScreenBase
	{
		// Scans from the bottom. Because it tests assignability, a base type matches any showing
		// subclass.
		for (int i = 0, size = m_screen_stack.Count; i < size; i++)
		{
			if (m_screen_stack[i].IsShowing && typeof(T).IsAssignableFrom(m_screen_stack[i].GetType()))
			{
				return m_screen_stack[i] as T;
			}
		}
		return null;
	}

	public TooltipAnchor get_tooltip_anchor(TooltipPlacement placement)
	{
		return m_screen_stack.Count > 0 ?
			m_screen_stack[m_screen_stack.Count - 1].get_tooltip_anchor(placement) :
			null;
	}

	public bool is_instantiated<T>() where T : ScreenBase
	{
		return m_screens.ContainsKey(typeof(T));
	}

	public bool is_on_stack<T>() where T : ScreenBase
	{
		for (int i = 0; i < m_screen_stack.Count; ++i)
		{
			ScreenBase screen = m_screen_stack[i];
			// Exact type match, unlike get_active.
			if (screen.GetType() == typeof(T))
			{
				return true;
			}
		}
		return false;
	}

	public bool is_active<T>() where T : ScreenBase
	{
		return get_active<T>() != null;
	}

	public bool is_any_active()
	{
		for (int i = 0, size = m_screen_stack.Count; i < size; i++)
		{
			if (m_screen_stack[i].IsShowing)
			{
				return true;
			}
		}
		return is_active<ScreenBase>();
	}

	public bool navigate_backwards()
	{
		if (m_screen_stack.Count == 0)
		{
			return false;
		}

		ScreenBase top_screen = m_screen_stack[m_screen_stack.Count - 1];
		// A main screen that accepts going back returns to home instead of being dismissed.
		if (Array.Find(MAIN_SCREENS, x => x.is_reference(top_screen)) != null)
		{
			if (top_screen.navigate_backwards())
			{
				get<ScreenHome>().show(UIShowSource.Untracked);
				return true;
			}
			return false;
		}

		if (top_screen.navigate_backwards())
		{
			// Dismissing fires on_screen_dismiss_listener, which re-shows the screen beneath.
			top_screen.dismiss();
			return true;
		}
		return false;
	}

	public void go_back_to<T>(Action on_complete = null) where T : ScreenBase
	{
		if (!is_on_stack<T>())
		{
			return;
		}

		StartCoroutine(go_back_coroutine<T>(on_complete));
	}

	IEnumerator go_back_coroutine<T>(Action on_complete = null) where T : ScreenBase
	{
		// Waits one frame before starting, and then one frame per step so each back navigation can
		// settle.
		yield return null;

		while (m_screen_stack.Count > 0)
		{
			ScreenBase screen = m_screen_stack.last();
			if (screen.GetType() == typeof(T))
			{
				break;
			}
			else if (!screen.navigate_backwards())
			{
				// Stops without calling on_complete if any screen refuses to go back.
				yield break;
			}
			yield return null;
		}

		if (on_complete != null)
		{
			on_complete();
		}
	}

	public bool toggle_input_top_screen(MonoBehaviour requester, bool enable)
	{
		if (m_screen_stack.Count > 0)
		{
			ScreenBase screen = m_screen_stack.last();
			if (enable)
			{
				// The requester is passed through, so each caller enables or disables input under
				// its own identity.
				screen.enable_input(requester);
			}
			else
			{
				screen.disable_input(requester);
			}
			return true;
		}
		return false;
	}

	public bool is_currency_soft_requested()
	{
		ScreenBase screen = m_screen_stack.last();
		// The result is the top screen's flag, and false when there is no top screen. The same
		// pattern repeats in the next four methods.
		if (screen == null || !screen.PullCurrencySoft)
		{
			return false;
		}
		return screen.PullCurrencySoft;
	}

	public bool is_currency_premium_requested()
	{
		ScreenBase screen = m_screen_stack.last();
		if (screen == null || !screen.PullCurrencyPremium)
		{
			return false;
		}
		return screen.PullCurrencyPremium;
	}

	public bool is_xp_requested()
	{
		ScreenBase screen = m_screen_stack.last();
		if (screen == null || !screen.PullXP)
		{
			return false;
		}
		return screen.PullXP;
	}

	public bool is_hud_bottom_requested()
	{
		ScreenBase screen = m_screen_stack.last();
		if (screen == null || !screen.ShowHudBottom)
		{
			return false;
		}
		return screen.ShowHudBottom;
	}

	public bool is_hud_top_requested()
	{
		ScreenBase screen = m_screen_stack.last();
		if (screen == null || !screen.ShowHudTop)
		{
			return false;
		}
		return screen.ShowHudTop;
	}

	public static void debug_cycle_swipe_transition_time()
	{
	}

	public ScreenBase debug_get_top_screen()
	{
		// Always null outside debug builds.
		if (!UnityEngine.Debug.isDebugBuild || m_screen_stack.Count == 0)
		{
			return null;
		}
		return m_screen_stack[m_screen_stack.Count - 1];
	}

	/// <summary>
	/// Calls are compiled out unless DEBUG or UNITY_EDITOR is defined. Negative values are clamped
	/// to zero.
	/// </summary>
	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public void debug_set_swipe_drag_begin_threshold(float threshold)
	{
		m_swipe_drag_begin_threshold = Mathf.Max(0.0f, threshold);
	}

	private void add_listeners()
	{
		Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
		BattleManager.on_match_making_begin_event += on_match_making_begin_listener;
		BattleManager.on_match_making_end_event += on_match_making_end_listener;
		BattleManager.on_battle_reconnect_event += on_battle_reconnect_listener;
		ChestBase.on_chest_open_started_event += on_chest_open_started_listener;
		ChestRanked.on_chest_ranked_status_change_event += on_chest_ranked_status_change_listener;
		CardManager.on_card_upgrade_start_event += on_card_upgrade_start_listener;
		InputHandler.on_input_changed_event += on_input_changed_listener;
		FriendlyBattleManager.on_battle_join_finished_event += on_friendly_battle_join_finished_listener;
		Main.on_server_data_loaded_event += on_server_data_loaded_listener;
		Main.on_server_data_shutdown_event += on_server_data_shutdown_listener;
		MetaGamePlayer.on_player_login_begin_event += on_player_login_begin_listener;
		PlayerResourceManager.on_player_level_up_event += on_level_up_listener;
		ProductChest.on_product_chest_open_event += on_product_chest_open_listener;
		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
		SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
		UIManager.on_localize_strings_event += on_localize_strings_listener;
	}

	private void dismiss_all()
	{
		while (m_screen_stack.Count > 0)
		{
			// The screen is popped before it is dismissed, so the dismiss listener no longer finds
			// it on the stack and does not re-show the screen beneath.
			ScreenBase screen = m_screen_stack.pop();
			screen.dismiss();
		}

		// Called once after the whole stack is cleared.
		Main.collect_garbage();
	}

	private T instantiate_screen<T>() where T : ScreenBase
	{
		T screen = UIPrefabReferences.instantiate<T>(true);
		instantiate_screen<T>(screen);
		return screen;
	}

	private T instantiate_screen<T>(T screen) where T : ScreenBase
	{
		GameHelper.add_child_to_parent(screen.transform, m_screens_root, true);
		// Registered under the exact generic type T.
		m_screens[typeof(T)] = screen;
		// Kept inactive until something shows it.
		NGUITools.SetActive(screen, false);
		return screen;
	}

	private void on_drag(Vector2 touch_position)
	{
		if (!m_drag_origin.HasValue)
		{
			return;
		}
		Vector2 diff = touch_position - m_drag_origin.Value;

		if (!m_is_dragging)
		{
			float abs_x = Mathf.Abs(diff.x);
			float abs_y = Mathf.Abs(diff.y);
			// Horizontal travel below the threshold leaves the candidate pending.
			if (abs_x < m_swipe_drag_begin_threshold)
			{
				return;
			}

			// Vertical-dominant motion abandons the swipe until the next new touch.
			if (abs_y > abs_x)
			{
				m_drag_origin = null;
				return;
			}

			m_is_dragging = true;
			// Pulls the origin 40 units toward the touch so the offset starts small. Example:
			// origin (0,0) and touch (50,5) give origin ≈(39.8,4.0), so diff.x ≈ 10.2.
			m_drag_origin = Vector2.MoveTowards(m_drag_origin.Value, touch_position, m_swipe_drag_begin_threshold);
			// The current top screen becomes the one that slides out.
			m_screen_sliding_out = m_screen_stack[m_screen_stack.Count - 1];

			diff.x = touch_position.x - m_drag_origin.Value.x;
			m_drag_offset = 0.0f;

			// Cancel scrollview drags and input
			for (int i = 0; i < UIScrollView.list.size; ++i)
			{
				UIScrollView sv = UIScrollView.list[i];
				if (sv.isDragging)
				{
					sv.Press(false);
				}
			}

			if (UIInput.selection != null)
			{
				UIInput.selection.isSelected = false;
			}
		}

		float diff_x = diff.x * m_unity_to_ngui_pixels;
		// The per-event change, accumulated into m_screen_offset.
		m_swipe_velocity = diff_x - m_drag_offset;
		float sign = Mathf.Sign(diff_x);
		m_screen_offset += m_swipe_velocity;

		// If the drag reverses direction, the neighbour shown on the old side is dismissed.
		if (m_screen_sliding_in != null && sign != Mathf.Sign(m_drag_offset))
		{
			m_screen_sliding_in.dismiss();
			m_screen_sliding_in = null;
		}
		m_drag_offset = diff_x;

		if (m_screen_sliding_in == null && Mathf.Abs(m_screen_offset) > m_swipe_show_threshold)
		{
			int screen_index = Array.FindIndex(MAIN_SCREENS, x => x.is_reference(m_screen_sliding_out));
			// A negative offset picks the next index and a positive one picks the previous. There
			// is no neighbour past either end.
			screen_index += m_screen_offset < 0.0f ? 1 : -1;

			if (MAIN_SCREENS.is_index_valid(screen_index))
			{
				m_screen_sliding_in = MAIN_SCREENS[screen_index].get();
				m_screen_sliding_in.show(UIShowSource.Untracked);
				// The incoming screen takes no input until the slide completes.
				m_screen_sliding_in.disable_input(this);
			}
		}
		update_sliding_screen_positions();
	}

	private void on_drag_release(Vector2 touch_position)
	{
		// A release with no active swipe only resets the drag state.
		if (!m_drag_origin.HasValue || !m_is_dragging || m_screen_sliding_out == null)
		{
			m_drag_origin = null;
			m_is_dragging = false;
			return;
		}
		m_drag_origin = null;
		m_is_dragging = false;

		// Slides toward the off-screen side in the direction of motion.
		float end_offset = m_screen_offset < 0.0f ? m_screen_offset_left.x : m_screen_offset_right.x;
		if (!should_transition())
		{
			ScreenBase temp = m_screen_sliding_in;
			// On a cancelled swipe, the roles swap so the original screen slides back in. Example:
			// width 1080 and offset -300 give end 1080 and offset 780, which leaves the original
			// screen at 780−1080 = -300, where it already was.
			m_screen_sliding_in = m_screen_sliding_out;
			m_screen_sliding_out = temp;

			end_offset = -end_offset;
			m_screen_offset = Math.Sign(-m_screen_offset) * (Math.Abs(end_offset) - Math.Abs(m_screen_offset));
		}
		m_swipe_velocity = 0.0f;

		if (m_coroutine_slide != null)
		{
			StopCoroutine(m_coroutine_slide);
		}
		m_coroutine_slide = StartCoroutine(screen_slide_coroutine(end_offset));
	}

	/// <summary>
	/// Makes the same commit-or-revert decision as on_drag_release, but jumps straight to the end
	/// position. It returns the screen that ends up shown, or null.
	/// </summary>
	private ScreenBase cancel_transition()
	{
		if (m_screen_sliding_out == null)
		{
			return null;
		}

		m_drag_origin = null;
		m_is_dragging = false;

		float end_offset = m_screen_offset < 0.0f ? m_screen_offset_left.x : m_screen_offset_right.x;
		if (!should_transition())
		{
			ScreenBase temp = m_screen_sliding_in;
			m_screen_sliding_in = m_screen_sliding_out;
			m_screen_sliding_out = temp;

			end_offset = -end_offset;
		}
		m_swipe_velocity = 0.0f;

		if (m_coroutine_slide != null)
		{
			StopCoroutine(m_coroutine_slide);
			m_coroutine_slide = null;
		}

		if (m_screen_sliding_in == null)
		{
			return null;
		}

		m_screen_offset = end_offset;
		update_sliding_screen_positions();

		m_screen_offset = 0.0f;
		ScreenBase ret_screen = m_screen_sliding_in;
		m_screen_sliding_in.enable_input(this);

		if (m_screen_sliding_out != null)
		{
			m_screen_sliding_out.dismiss();
		}

		m_screen_sliding_out = null;
		m_screen_sliding_in = null;
		return ret_screen;
	}

	/// <summary>
	/// Commits when the offset is at least the navigate threshold, or when the last movement points
	/// the same way and is fast enough. Example: offset -200 and velocity -3 commit, but velocity
	/// +1 reverts.
	/// </summary>
	private bool should_transition()
	{
		if (m_screen_sliding_in == null)
		{
			return false;
		}

		if (Mathf.Abs(m_screen_offset) >= m_swipe_navigate_threshold)
		{
			return true;
		}

		if (Mathf.Sign(m_screen_offset) != Mathf.Sign(m_swipe_velocity))
		{
			return false;
		}
		return Mathf.Abs(m_swipe_velocity) >= m_swipe_velocity_threshold;
	}

	private void show_screen_match_making()
	{
		if (ScreenMatchMakingType == typeof(ScreenMatchMakingArena))
		{
			get<ScreenMatchMakingArena>().show(UIShowSource.Untracked);
		}
		else if (ScreenMatchMakingType == typeof(ScreenMatchMakingDeck))
		{
			get<ScreenMatchMakingDeck>().show(UIShowSource.Untracked);
		}
	}

	private IEnumerator screen_slide_coroutine(float target_screen_offset)
	{
		// There is nothing to animate, so the handle is cleared immediately.
		if (m_screen_sliding_in == null || m_screen_offset == target_screen_offset)
		{
			m_coroutine_slide = null;
			yield break;
		}

		m_swipe_velocity = 0.0f;
		m_screen_sliding_in.disable_input(this);
		if (m_screen_sliding_out != null)
		{
			m_screen_sliding_out.disable_input(this);
		}

		// Plays the swipe sound on every slide that actually animates.
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_swipe_sound_data);

		// Starts from the fraction already covered. At 780 of 1080, t ≈ 0.72, so the remaining
		// slide takes about 0.07 s.
		float t = m_screen_offset / target_screen_offset;
		float swipe_transition_frequency = SWIPE_TRANSITION_FREQUENCY;

		while (t < 1.0f)
		{
			yield return null;

			t = Mathf.Clamp01(t + Time.deltaTime * swipe_transition_frequency);
			// A new drag takes over, leaving the screen state to on_drag.
			if (m_is_dragging)
			{
				m_coroutine_slide = null;
				yield break;
			}

			m_screen_offset = Mathf.Lerp(0.0f, target_screen_offset, t);
			update_sliding_screen_positions();
		}
		// Reset before the handoff so the next swipe starts from zero.
		m_screen_offset = 0.0f;

		m_screen_sliding_in.enable_input(this);
		if (m_screen_sliding_out != null)
		{
			// Only the outgoing screen is dismissed, which removes it from the stack.
			m_screen_sliding_out.dismiss();
		}

		m_screen_sliding_out = null;
		m_screen_sliding_in = null;
		m_coroutine_slide = null;
	}

	private void update_sliding_screen_positions()
	{
		Vector3 screen_position = Vector3.zero;
		if (m_screen_sliding_out != null)
		{
			screen_position = m_screen_sliding_out.LocalPosition;
			screen_position.x = m_screen_offset;
			m_screen_sliding_out.LocalPosition = screen_position;
		}
		if (m_screen_sliding_in != null)
		{
			float sign = Mathf.Sign(-m_screen_offset);
			screen_position = m_screen_sliding_in.LocalPosition;
			// Places the incoming screen one width beyond the outgoing one on the opposite side.
			// Example: offset -300 with right.x 1080 puts it at 780.
			screen_position.x = m_screen_offset + sign * m_screen_offset_right.x;
			m_screen_sliding_in.LocalPosition = screen_position;
		}
	}

	private void on_battle_init_complete_listener(Battle battle, bool is_reconnecting)
	{
		// Skipped when a battle or training intro is already on screen.
		if (is_active<ScreenTrainingIntro>() || is_active<ScreenBattle>())
		{
			return;
		}
		dismiss_all();

		if (is_reconnecting)
		{
			// Reconnecting goes straight to the battle. Otherwise the intro depends on whether the
			// battle tutorials are complete.
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().show(battle);
		}
		else if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialBattleIntro, TutorialBattle01>())
		{
			// Show battle intro
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattleIntro>().show(battle);
		}
		else
		{
			// Show tutorial battle intro
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenTrainingIntro>().show(UIShowSource.Untracked);
		}
	}

	private void on_match_making_begin_listener(OnMatchMakingBeginEventData on_match_making_begin_event_data)
	{
		// Only clan battles clear the stack before the matchmaking screen appears.
		if (Main.BattleManager.IsMatchMakingClanBattle)
		{
			dismiss_all();
		}
		show_screen_match_making();
	}

	private void on_friendly_battle_join_finished_listener()
	{
		dismiss_all();
		show_screen_match_making();
	}

	private void on_battle_reconnect_listener(BattleMetaData battle_meta_data)
	{
		show_screen_match_making();
	}

	private void on_match_making_end_listener(OnMatchMakingEndEventData on_match_making_end_event_data)
	{
		MatchMakingResult match_making_result = on_match_making_end_event_data.Result;
		// Other results, and results for non-clan matchmaking, change no screens.
		if (Main.BattleManager.IsMatchMakingClanBattle && match_making_result == MatchMakingResult.Success)
		{
			dismiss_all();
			show_screen_match_making();
		}
	}

	private void on_chest_open_started_listener(ChestBase chest)
	{
		if (!is_active<ScreenChestOpen>())
		{
			get<ScreenChestOpen>().show(chest.ChestType);
		}
	}

	private void on_chest_ranked_status_change_listener(ChestRanked chest)
	{
		bool is_chest_justiified_upgrade = !chest.CanUpgrade;

		ExternalOfferManager external_offer_manager = MonoBehaviourSingleton<ExternalOfferManager>.Instance;
		bool is_video_unavailable = external_offer_manager.NumVideosAvailableChestUpgrade == 0;
		bool is_video_not_ready = !external_offer_manager.is_video_ready(ExternalOfferItemType.VideoChestUpgrade, false);

		if (chest.IsUnlockingWithPremium)
		{
			// While unlocking with premium, the chest screen opens when no video upgrade is
			// possible: the chest cannot upgrade, no videos remain, or the video is not ready.
			if (is_chest_justiified_upgrade || is_video_unavailable || is_video_not_ready)
			{
				get<ScreenChestOpen>().show(chest.ChestType);
			}
		}
	}

	private void on_card_upgrade_start_listener(CardInventory inventory)
	{
		get<ScreenCardUpgrading>().show(inventory);
	}

	private void on_localize_strings_listener()
	{
		for (int i = 0, size = m_screen_stack.Count; i < size; i++)
		{
			// Refreshes every screen on the stack, not just the top one.
			m_screen_stack[i].refresh();
			m_screen_stack[i].localize_strings();
		}
	}

	private void on_player_login_begin_listener()
	{
		if (!is_active<ScreenLoading>())
		{
			get<ScreenLoading>().show(UIShowSource.Untracked);
		}
	}

	private void on_product_chest_open_listener(ProductChest chest, ChestRewardData data)
	{
		get<ScreenChestOpen>().show(data);
	}

	private void on_screen_show_start(ScreenBase screen)
	{
		if (screen == null)
		{
			return;
		}

		// The background follows the newly shown screen even when the method returns early below.
		NGUITools.SetActive(m_display_background, !screen.EnableWorldCamera);

		// Re-showing a buried screen moves it to the top. Re-showing the current top changes
		// nothing further.
		if (m_screen_stack.Contains(screen))
		{
			if (m_screen_stack[m_screen_stack.Count - 1] == screen)
			{
				// ignore as the screen is already the top
				return;
			}
			m_screen_stack.Remove(screen);
		}

		if (m_screen_stack.Count > 0)
		{
			ScreenBase prev_screen = m_screen_stack[m_screen_stack.Count - 1];

			int new_screen_idx = Array.FindIndex(MAIN_SCREENS, x => x.is_reference(screen));
			int prev_screen_idx = Array.FindIndex(MAIN_SCREENS, x => x.is_reference(prev_screen));

			// When either screen is not a main screen, the switch is instant: an in-progress swipe
			// is resolved at once, and the previous screen is tombstoned.
			if (new_screen_idx < 0 || prev_screen_idx < 0)
			{
				// instantly switch, no nav slide
				if (IsTransitioning)
				{
					ScreenBase return_screen = cancel_transition();
					if (return_screen != null)
					{
						return_screen.tombstone(this);
					}
				}
				else
				{
					prev_screen.tombstone(this);
				}
				screen.LocalPosition = Vector3.zero;
			}
			else if (!m_is_dragging)
			{
				// Between main screens, the new screen starts on the side of its index. The slide
				// target moves the old screen the opposite way.
				screen.LocalPosition = new_screen_idx < prev_screen_idx ? m_screen_offset_left : m_screen_offset_right;
				if (m_coroutine_slide != null)
				{
					StopCoroutine(m_coroutine_slide);
					// An interrupted slide's outgoing screen is dismissed rather than left
					// half-way.
					if (m_screen_sliding_out != null)
					{
						m_screen_sliding_out.dismiss();
					}
				}
				m_screen_sliding_in = screen;
				m_screen_sliding_out = prev_screen;
				m_coroutine_slide = StartCoroutine(
					screen_slide_coroutine(
						new_screen_idx < prev_screen_idx ? m_screen_offset_right.x : m_screen_offset_left.x
					)
				);
			}
		}
		else
		{
			screen.LocalPosition = Vector3.zero;
		}
		// Each path that does not return early ends with the screen on top.
		m_screen_stack.Add(screen);
	}

	private void on_screen_dismiss_listener(ScreenBase screen)
	{
		if (screen != null && m_screen_stack.Contains(screen))
		{
			m_screen_stack.Remove(screen);
			if (m_screen_stack.Count > 0)
			{
				// The new top screen is shown again. If that reaches on_screen_show_start, it is
				// already on top, so only the background toggle runs.
				m_screen_stack[m_screen_stack.Count - 1].show(UIShowSource.Untracked);
			}
		}

		Main.collect_garbage();

		if (screen is ScreenLoading)
		{
			Main.log_load_time("Game Is Playable");
			MonoBehaviourSingleton<InputHandler>.Instance.reset_idle_time();

			// Until the battle tutorials are complete, the next screen is left to other code.
			if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialBattleIntro, TutorialBattle01>())
			{
				return;
			}

			// Order of precedence: an unfinished match reconnects, pending rewards show their
			// outro, and otherwise home.
			if (!String.IsNullOrEmpty(Main.BattleManager.MatchToken))
			{
				Main.BattleManager.reconnect();
			}
			else if (Main.BattleManager.Rewards.Count > 0)
			{
				foreach (var reward in Main.BattleManager.Rewards)
				{
					var battle_rewards = reward.Value;
					get<ScreenBattleOutro>().show(battle_rewards);
					// Only the first reward entry is shown.
					break;
				}
			}
			else
			{
				get<ScreenHome>().show(UIShowSource.Untracked);
			}
		}
	}

	private void on_server_data_loaded_listener(bool success)
	{
		if (success)
		{
			ScreenArenas.reset_arena_id_last_seen(Main.PlayerProfileManager.ArenaIDAtStartup);
		}
	}

	private void on_server_data_shutdown_listener()
	{
		// Does nothing when the loading screen is already up, so a repeated shutdown does not
		// clear it.
		if (is_active<ScreenLoading>())
		{
			return;
		}
		ScreenPlayerUpgrading.cancel_show();
		dismiss_all();
		get<ScreenLoading>().show(UIShowSource.Untracked);
	}

	private void on_application_resume_listener(bool is_new_session)
	{
		// Forces a release so a drag cut off by suspension is settled. With no drag, it only
		// clears the origin.
		on_drag_release(new Vector2(0.0f, 0.0f));
	}

	private void on_level_up_listener(PlayerUpgradingData data)
	{
		// Deferred through wait_to_call with zero delay rather than shown inline.
		GameHelper.wait_to_call(this,
			delegate {
				ScreenPlayerUpgrading.try_show(data);
			},
			0.0f, false
		);
	}

	private void on_input_changed_listener(InputState previous, InputState current)
	{
		// Input is ignored while sliding. None or Hold also zero the velocity, so a pause before
		// release cannot commit by speed.
		if (IsSliding)
		{
			return;
		}
		else if (current == InputState.None || current == InputState.Hold)
		{
			m_swipe_velocity = 0.0f;
			return;
		}
		else if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
		{
			return;
		}
		else if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return;
		}

		// Swipes apply only when the top screen is a main screen that allows sliding.
		ScreenBase screen = m_screen_stack.Count > 0 ? m_screen_stack[m_screen_stack.Count - 1] : null;
		if (screen == null || !screen.AllowScreenSlide)
		{
			return;
		}

		int screen_index = Array.FindIndex(MAIN_SCREENS, x => x.is_reference(screen));
		if (screen_index < 0)
		{
			return;
		}

		Vector2 mouse_position = UICamera.lastEventPosition;
		if (current == InputState.NewTouch)
		{
			// A touch on a screen whose input is disabled never becomes a swipe candidate.
			if (!screen.InputDisabled)
			{
				m_drag_origin = mouse_position;
				m_swipe_velocity = 0.0f;
			}
		}
		else if (current == InputState.Release)
		{
			on_drag_release(mouse_position);
		}
		else if (current == InputState.Drag)
		{
			on_drag(mouse_position);
		}
	}

	private void Awake()
	{
		// Registers this component as the singleton instance before any other code can look it up.
		MonoBehaviourSingleton<ScreenManager>.Instance = this;
	}
}
