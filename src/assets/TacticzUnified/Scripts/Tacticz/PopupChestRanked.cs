/*
 * Drives the popup for one ranked chest, picking each frame which panel to show from the chest's
 * lock, unlock, upgrade and plus state and dismissing itself when none applies. show(chest) stores
 * the chest, on_show_start resets the cached label values and runs Update once, and from then on
 * Update calls update_display_state, update_unlocking and update_unlocking_any for the current
 * state. While unlocking, the timer label animates any newly granted timer reductions away, and
 * the premium cost and the video-expedite button are derived from that shown time. Button handlers
 * start the timer, buy with premium currency, show reward videos or open the chest.
 */
using System;
using UnityEngine;

public class PopupChestRanked : PopupChestBase
{
	private const string ERROR_WATCHED_MAX_VIDEOS_FOR_CHEST = "ERROR_WATCHED_MAX_VIDEOS_FOR_CHEST";

	private const string LABEL_SPEED_UP = "LABEL_SPEED_UP";

	private const string LABEL_OPEN_NOW = "LABEL_OPEN_NOW";

	private const float DURATION_TIMER_REDUCTION_COUNTDOWN_WAITING_AFTER_EFFECTS = 1.5f;

	private const float DURATION_TIMER_REDUCTION_COUNTDOWN_COUNTING_DOWN = 1.5f;

	/// <summary>
	/// Multiplying by this instead of dividing by 1.5 turns elapsed seconds into 0..1 countdown
	/// progress, so 0.75 seconds elapsed gives 0.5.
	/// </summary>
	private const float INVERSE_DURATION_TIMER_REDUCTION_COUNTDOWN_COUNTING_DOWN = 1f / 1.5f;

	private static readonly Color COLOR_UNLOCKING_BACKGROUND_NORMAL = Color.white;

	private static readonly Color COLOR_UNLOCKING_BACKGROUND_DARK = new Color(0.2f, 0.270588249f, 0.435294122f);

	private static readonly Color COLOR_UNLOCKING_HEADER_UNLOCKING = new Color(0.254901975f, 0.9294118f, 0.372549027f);

	private static readonly Color COLOR_UNLOCKING_HEADER_NOT_UNLOCKING = new Color(0.168627456f, 0.2235294f, 0.266666681f);

	[SerializeField]
	private Transform m_anchor;

	[SerializeField]
	private UIButton m_button_unlock_premium;

	[SerializeField]
	private UIButton m_button_unlock_timer;

	[SerializeField]
	private UIButton m_button_video_expedite;

	[SerializeField]
	private GameObject m_display_chest_upgraded;

	[SerializeField]
	private GameObject m_display_unlocking_header;

	[SerializeField]
	private GameObject m_display_locked;

	[SerializeField]
	private GameObject m_display_unlock_available;

	[SerializeField]
	private GameObject m_display_unlock_unavailable;

	[SerializeField]
	private GameObject m_display_unlocking;

	[SerializeField]
	private GameObject m_display_upgrade_available;

	[SerializeField]
	private GameObject[] m_display_video_expedite_available;

	[SerializeField]
	private GameObject[] m_display_video_expedite_unavailable;

	[SerializeField]
	private GameObject m_display_video_speed_up;

	[SerializeField]
	private GameObject m_display_video_open_now;

	[SerializeField]
	private UIGrid m_grid_rush_buttons;

	[SerializeField]
	private UILabel m_label_chest_earned;

	[SerializeField]
	private UILabel m_label_unlock_cost;

	[SerializeField]
	private UILabel m_label_unlock_duration;

	[SerializeField]
	private UILabel m_label_video_expedite_description;

	[SerializeField]
	private UILabel m_label_video_expedite_timer;

	[SerializeField]
	private UILabel m_label_videos_remaining;

	[SerializeField]
	private ParticleSystem m_particle_system_timer_reduction_countdown;

	[SerializeField]
	private PlaySoundData m_play_sound_reduce_timer;

	[SerializeField]
	private UISprite m_sprite_unlocking_background;

	[SerializeField]
	private UISprite m_sprite_unlocking_header;

	[SerializeField]
	private UITweener[] m_tweens_rush_buttons_available;

	[SerializeField]
	private UITweener[] m_tweens_timer_reduction_countdown;

	/// <summary>
	/// Set only by show(ChestRanked); Update and every handler read it without a null check, so the
	/// popup has to be opened through that overload.
	/// </summary>
	private ChestRanked m_chest;

	/// <summary>
	/// int.MinValue cannot equal a real cost, so the first update_label call after a reset always
	/// builds the text.
	/// </summary>
	private int m_last_displayed_value_unlock_cost = int.MinValue;

	private TimerParts m_last_displayed_value_unlock_seconds_remaining = TimerParts.Empty;

	private string m_last_displayed_text_unlock_cost = string.Empty;

	private string m_last_displayed_text_unlock_seconds_remaining = string.Empty;

	private PopupChestRanked.DisplayState m_display_state;

	/// <summary>
	/// Extra seconds added to the shown timer when a countdown starts, equal to the new reductions
	/// times the seconds per reduction.
	/// </summary>
	private float m_timer_reduction_countdown_starting_offset;

	private float m_timer_reduction_countdown_phase_start_time;

	/// <summary>
	/// None means no countdown is running; update_unlocking_any starts one when the chest reports
	/// new timer reductions and sets this back to None when progress reaches 1.
	/// </summary>
	private PopupChestRanked.TimerReductionCountdownPhase m_timer_reduction_countdown_phase = PopupChestRanked.TimerReductionCountdownPhase.None;

	public bool TutorialLocked { get; set; }

	public Transform Anchor
	{
		get
		{
			return this.m_anchor;
		}
	}

	public GameObject DisplayUnlockAvailable
	{
		get
		{
			return this.m_display_unlock_available;
		}
	}

	protected override void purchase()
	{
		// Turning the button off before the unlock request keeps a second click from sending
		// another one while the first is handled.
		this.m_button_unlock_premium.IsAvailable = false;
		this.m_chest.unlock_premium();
	}

	public void on_open_click()
	{
		if (!this.m_chest.IsLocked)
		{
			this.m_chest.open();
		}
	}

	/// <summary>
	/// The popup closes only when the external offer manager reports that the upgrade video was
	/// shown; if it was not, the popup stays open.
	/// </summary>
	public void on_upgrade_video_accept_click()
	{
		if (MonoBehaviourSingleton<ExternalOfferManager>.Instance.show_video_chest_upgrade(this.m_chest, false))
		{
			this.dismiss();
		}
	}

	public void on_video_decline_click()
	{
		if (!this.m_chest.IsLocked)
		{
			this.m_chest.open();
		}
	}

	/// <summary>
	/// Ignored while the chest is already unlocking with premium or is a tutorial chest. With
	/// enough currency, costs under the shop threshold buy at once and larger ones ask for
	/// confirmation first; without enough, the not-enough-currency popup opens and is handed
	/// purchase as its callback.
	/// </summary>
	public void on_unlock_premium_click()
	{
		if (!this.m_chest.IsUnlockingWithPremium && !this.m_chest.IsTutorialChest)
		{
			if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(PlayerResourceType.CurrencyPremium, this.m_chest.UnlockCost))
			{
				if (this.m_chest.UnlockCost < ABVariables.SHOP_CONFIRM_THRESHOLD.Value)
				{
					this.purchase();
				}
				else
				{
					PlayerResourceChangeData price_data = new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, this.m_chest.UnlockCost);
					this.confirm_purchase(this.m_chest_definition.DisplayName, price_data, UIShowSource.Untracked);
				}
			}
			else
			{
				PlayerResourceChangeData cost = new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, this.m_chest.UnlockCost);
				MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().show(cost, PlayerResourceSource.Invalid, null, UIShowSource.Untracked, this.purchase);
			}
		}
	}

	public void on_video_expedite_click()
	{
		// Any gate returned other than None keeps the popup open and shows the max-videos error
		// flyoff, whichever gate was actually hit.
		if (MonoBehaviourSingleton<ExternalOfferManager>.Instance.show_video_chest_timer_reduction(this.m_chest, false) == ShowVideoChestTimerReductionGates.None)
		{
			this.dismiss();
		}
		else
		{
			this.show_error_flyoff(Localization.Get("ERROR_WATCHED_MAX_VIDEOS_FOR_CHEST"));
		}
	}

	public void on_unlock_timer_click()
	{
		this.m_button_unlock_timer.IsAvailable = false;
		this.m_chest.start_unlock_timer();
	}

	public void on_close_click()
	{
		if (this.TutorialLocked)
		{
			return;
		}
		this.dismiss();
	}

	/// <summary>
	/// A null chest returns without showing, which leaves m_chest as it was.
	/// </summary>
	public void show(ChestRanked chest)
	{
		if (chest == null)
		{
			return;
		}
		this.m_chest = chest;
		this.m_chest_definition = chest.Definition;
		this.show();
	}

	/// <summary>
	/// Clears every cached label value and any running countdown so a chest shown earlier leaves no
	/// trace, and calls Update at once so the first frame already has the right panels and text.
	/// </summary>
	protected override void on_show_start()
	{
		base.on_show_start();
		this.m_last_displayed_value_unlock_cost = int.MinValue;
		this.m_last_displayed_value_unlock_seconds_remaining = TimerParts.Empty;
		this.m_last_displayed_text_unlock_cost = string.Empty;
		this.m_last_displayed_text_unlock_seconds_remaining = string.Empty;
		this.m_timer_reduction_countdown_phase = PopupChestRanked.TimerReductionCountdownPhase.None;
		UIHelper.stop_tweens_and_reset(this.m_tweens_rush_buttons_available, true);
		UIHelper.stop_tweens_and_reset(this.m_tweens_timer_reduction_countdown, true);
		this.m_display_state = PopupChestRanked.DisplayState.None;
		this.TutorialLocked = false;
		this.Update();
	}

	/// <summary>
	/// The offer reads "open now" when one reduction covers the whole shown time and "speed up"
	/// otherwise; with 600 seconds per reduction and 400 shown, 600 &lt; 400 is false, so it reads
	/// "open now". can_show_video decides whether the active or the greyed-out group is visible.
	/// </summary>
	private void update_video_expedite(ChestManager chest_manager, uint unlock_seconds_remaining_display, bool can_show_video)
	{
		bool is_speed_up = chest_manager.TimerReductionSeconds < unlock_seconds_remaining_display;
		NGUITools.SetActive(this.m_display_video_expedite_available, can_show_video);
		NGUITools.SetActive(this.m_display_video_expedite_unavailable, !can_show_video);
		NGUITools.SetActive(this.m_display_video_speed_up, is_speed_up);
		NGUITools.SetActive(this.m_display_video_open_now, !is_speed_up);
		this.m_button_video_expedite.IsAvailable = can_show_video;
		string description_key;
		if (is_speed_up)
		{
			description_key = "LABEL_SPEED_UP";
			this.m_label_video_expedite_timer.text = chest_manager.FormattedTimerReductionSeconds;
		}
		else
		{
			description_key = "LABEL_OPEN_NOW";
		}
		this.m_label_video_expedite_description.text = Localization.Get(description_key);
	}

	private void update_display_state(PopupChestRanked.DisplayState new_state)
	{
		// All three locked states share the locked panel; only Upgraded and UpgradeAvailable have
		// a panel of their own.
		bool is_locked = new_state == PopupChestRanked.DisplayState.UnlockAvailable || new_state == PopupChestRanked.DisplayState.UnlockingOther || new_state == PopupChestRanked.DisplayState.Unlocking;
		NGUITools.SetActive(this.m_display_locked, is_locked);
		NGUITools.SetActive(this.m_display_chest_upgraded, new_state == PopupChestRanked.DisplayState.Upgraded);
		NGUITools.SetActive(this.m_display_upgrade_available, new_state == PopupChestRanked.DisplayState.UpgradeAvailable);
	}

	private void update_unlocking(bool unlocking_any)
	{
		NGUITools.SetActive(this.m_display_unlocking_header, unlocking_any);
		NGUITools.SetActive(this.m_display_unlocking, unlocking_any);
		NGUITools.SetActive(this.m_display_unlock_available, !unlocking_any);
	}

	/// <summary>
	/// Runs every frame in the Unlocking and UnlockingOther states; is_unlocking_this_chest picks
	/// the header colour and hides the unavailable panel when this chest is the one unlocking.
	/// </summary>
	private void update_unlocking_any(ChestManager chest_manager, bool is_unlocking_this_chest)
	{
		NGUITools.SetActive(this.m_display_unlock_unavailable, !is_unlocking_this_chest);
		this.m_sprite_unlocking_background.color = PopupChestRanked.COLOR_UNLOCKING_BACKGROUND_NORMAL;
		this.m_sprite_unlocking_header.color = ((!is_unlocking_this_chest) ? PopupChestRanked.COLOR_UNLOCKING_HEADER_NOT_UNLOCKING : PopupChestRanked.COLOR_UNLOCKING_HEADER_UNLOCKING);
		float timer_reduction_offset;
		switch (this.m_timer_reduction_countdown_phase)
		{
		case PopupChestRanked.TimerReductionCountdownPhase.None:
			// A new batch of reductions starts the countdown: 2 new reductions at 600 seconds each
			// add 1200 seconds to the shown time, which then drain to the real value. The count is
			// cleared on the chest so the batch animates only once, and the tweens, particles and
			// sound play only here, at the start.
			if (0 < this.m_chest.NumNewTimerReductions)
			{
				timer_reduction_offset = (float)(this.m_chest.NumNewTimerReductions * chest_manager.TimerReductionSeconds);
				this.m_timer_reduction_countdown_phase = PopupChestRanked.TimerReductionCountdownPhase.CountingDown;
				this.m_timer_reduction_countdown_phase_start_time = Time.time;
				this.m_timer_reduction_countdown_starting_offset = timer_reduction_offset;
				this.m_chest.NumNewTimerReductions = 0;
				UIHelper.play_tweens(this.m_tweens_timer_reduction_countdown, true, true);
				this.m_particle_system_timer_reduction_countdown.Play();
				MonoBehaviourSingleton<SoundManager>.Instance.play_sound(this.m_play_sound_reduce_timer, 1f);
			}
			else
			{
				timer_reduction_offset = 0f;
			}
			break;
		case PopupChestRanked.TimerReductionCountdownPhase.CountingDown:
		{
			float timer_reduction_countdown_starting_offset = this.m_timer_reduction_countdown_starting_offset;
			// Cubing the progress makes the number drain slowly at first and quickly at the end:
			// at 0.75 seconds progress is 0.5, the eased value 0.125, and a 1200 second offset
			// shows as 1050. Once progress passes 1 it is clamped, giving offset 0, and the phase
			// goes back to None.
			float progress = (Time.time - this.m_timer_reduction_countdown_phase_start_time) * PopupChestRanked.INVERSE_DURATION_TIMER_REDUCTION_COUNTDOWN_COUNTING_DOWN;
			if (1f < progress)
			{
				progress = 1f;
				this.m_timer_reduction_countdown_phase = PopupChestRanked.TimerReductionCountdownPhase.None;
			}
			float eased_progress = progress * progress * progress;
			timer_reduction_offset = timer_reduction_countdown_starting_offset * (1f - eased_progress);
			break;
		}
		default:
			timer_reduction_offset = 0f;
			break;
		}
		// Negative remaining time is clamped to 0 before the offset is added, and the sum is
		// rounded up, so 12.2 seconds shows as 13. The premium cost is computed from this shown
		// time, so it falls along with the countdown.
		uint current = (uint)Math.Ceiling(Math.Max(0.0, this.m_chest.UnlockSecondsRemaining) + (double)timer_reduction_offset);
		this.update_timer(this.m_label_timer, ref this.m_last_displayed_value_unlock_seconds_remaining, ref this.m_last_displayed_text_unlock_seconds_remaining, current, 2);
		int unlock_cost = ChestRanked.calculate_unlock_cost((float)current);
		this.update_label(this.m_label_unlock_cost, ref this.m_last_displayed_value_unlock_cost, ref this.m_last_displayed_text_unlock_cost, unlock_cost);
		this.m_button_unlock_premium.IsAvailable = PopupChestRanked.can_unlock_premium(this.m_chest, unlock_cost);
		// The button's visibility from the previous frame is kept so the grid is repositioned only
		// on frames where the visibility actually changes.
		bool was_video_expedite_active = NGUITools.GetActive(this.m_button_video_expedite);
		bool show_video_expedite;
		ShowVideoChestTimerReductionGates gates = MonoBehaviourSingleton<ExternalOfferManager>.Instance.show_video_chest_timer_reduction(this.m_chest, true);
		// Gates in this set hide the expedite button completely; any other gate, such as having
		// watched the video limit, leaves it visible but unavailable.
		ShowVideoChestTimerReductionGates hiding_gates = ShowVideoChestTimerReductionGates.TimerReductionInactive | ShowVideoChestTimerReductionGates.LevelTooLow | ShowVideoChestTimerReductionGates.TutorialChest | ShowVideoChestTimerReductionGates.MultiplayerLocked;
		if (gates == ShowVideoChestTimerReductionGates.None)
		{
			show_video_expedite = true;
			this.update_video_expedite(chest_manager, current, true);
		}
		else if ((gates & hiding_gates) != ShowVideoChestTimerReductionGates.None)
		{
			show_video_expedite = false;
		}
		else
		{
			show_video_expedite = true;
			this.update_video_expedite(chest_manager, current, false);
		}
		if (show_video_expedite != was_video_expedite_active)
		{
			NGUITools.SetActive(this.m_button_video_expedite, show_video_expedite);
			this.m_grid_rush_buttons.Reposition();
		}
	}

	/// <summary>
	/// Conditions are tested in priority order: unlocking, then locked (split by whether some
	/// ranked chest is already unlocking), then plus chest, then upgradeable; a chest that matches
	/// none gives None, which dismisses the popup.
	/// </summary>
	private void Update()
	{
		if (this.IsShowing)
		{
			ChestManager chest_manager = MonoBehaviourSingleton<ChestManager>.Instance;
			PopupChestRanked.DisplayState previous_state = this.m_display_state;
			PopupChestRanked.DisplayState new_state;
			if (this.m_chest.IsUnlocking)
			{
				new_state = PopupChestRanked.DisplayState.Unlocking;
			}
			else if (this.m_chest.IsLocked)
			{
				if (chest_manager.IsUnlockingRankedChest)
				{
					new_state = PopupChestRanked.DisplayState.UnlockingOther;
				}
				else
				{
					new_state = PopupChestRanked.DisplayState.UnlockAvailable;
				}
			}
			else if (this.m_chest.IsPlusChest)
			{
				new_state = PopupChestRanked.DisplayState.Upgraded;
			}
			else if (this.m_chest.CanUpgrade)
			{
				new_state = PopupChestRanked.DisplayState.UpgradeAvailable;
			}
			else
			{
				new_state = PopupChestRanked.DisplayState.None;
			}
			this.m_display_state = new_state;
			switch (new_state)
			{
			case PopupChestRanked.DisplayState.None:
				this.dismiss();
				break;
			case PopupChestRanked.DisplayState.UnlockAvailable:
				this.update_display_state(new_state);
				this.update_unlocking(false);
				this.m_sprite_unlocking_background.color = PopupChestRanked.COLOR_UNLOCKING_BACKGROUND_DARK;
				this.m_button_unlock_timer.IsAvailable = this.m_chest.CanStartTimer;
				this.m_label_unlock_duration.text = this.m_chest.FormattedUnlockDuration;
				break;
			case PopupChestRanked.DisplayState.Unlocking:
				this.update_display_state(new_state);
				this.update_unlocking(true);
				this.update_unlocking_any(chest_manager, true);
				// The rush-button tweens play only on the move from UnlockAvailable to Unlocking,
				// for example right after the timer was started while the popup is open, not when
				// the popup opens on a chest that is already unlocking.
				if (previous_state == PopupChestRanked.DisplayState.UnlockAvailable)
				{
					UIHelper.play_tweens(this.m_tweens_rush_buttons_available, true, true);
				}
				break;
			case PopupChestRanked.DisplayState.UnlockingOther:
				this.update_display_state(new_state);
				this.update_unlocking(true);
				this.update_unlocking_any(chest_manager, false);
				break;
			case PopupChestRanked.DisplayState.UpgradeAvailable:
				this.update_display_state(new_state);
				// These labels are set only on the frame the state is entered, not on every frame.
				if (previous_state != new_state)
				{
					int numVideosAvailableChestUpgrade = MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumVideosAvailableChestUpgrade;
					this.m_label_videos_remaining.text = Localization.Format("DESCRIPTION_VIDEOS_REMAINING", new object[]
					{
						numVideosAvailableChestUpgrade
					});
				}
				break;
			case PopupChestRanked.DisplayState.Upgraded:
				this.update_display_state(new_state);
				if (previous_state != new_state)
				{
					this.m_label_chest_earned.text = Localization.Format("DESCRIPTION_CHEST_EARNED", new object[]
					{
						this.m_chest_definition.DisplayName
					});
				}
				break;
			}
		}
	}

	/// <summary>
	/// The timer text is rebuilt only when the timer parts at the given precision change, so most
	/// frames reuse the cached string; the label is still assigned on every call.
	/// </summary>
	private void update_timer(UILabel label, ref TimerParts last_displayed_timer_parts, ref string last_displayed_text, uint current, byte precision = 2)
	{
		TimerParts timer_parts = StringDefinitions.get_timer_parts((double)current, precision);
		if (!TimerParts.equals(last_displayed_timer_parts, timer_parts))
		{
			last_displayed_timer_parts = timer_parts;
			last_displayed_text = StringDefinitions.build_timer(timer_parts);
		}
		label.text = last_displayed_text;
	}

	/// <summary>
	/// Same caching as update_timer for a plain integer: the string is formatted only when the
	/// value changes.
	/// </summary>
	private void update_label(UILabel label, ref int last_displayed_value, ref string last_displayed_text, int current)
	{
		if (last_displayed_value != current)
		{
			last_displayed_value = current;
			last_displayed_text = current.ToString();
		}
		label.text = last_displayed_text;
	}

	/// <summary>
	/// While TutorialLocked is set, presses never reach the base popup, in the same way
	/// on_close_click ignores the close button.
	/// </summary>
	protected override void on_ui_press_listener(GameObject game_object, bool is_pressed)
	{
		if (this.TutorialLocked)
		{
			return;
		}
		base.on_ui_press_listener(game_object, is_pressed);
	}

	/// <summary>
	/// Same checks as on_unlock_premium_click, but against the cost computed from the shown time,
	/// which sets the premium button's availability every frame.
	/// </summary>
	private static bool can_unlock_premium(ChestRanked chest, int unlock_cost)
	{
		return !chest.IsUnlockingWithPremium && MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(PlayerResourceType.CurrencyPremium, unlock_cost) && !chest.IsTutorialChest;
	}

	private enum DisplayState
	{
		None,
		UnlockAvailable,
		UnlockingOther,
		Unlocking,
		Upgraded,
		UpgradeAvailable
	}

	private enum TimerReductionCountdownPhase
	{
		None,
		CountingDown
	}
}
