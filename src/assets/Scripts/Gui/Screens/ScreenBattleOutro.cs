/*
 * Post-battle results screen, filled either from a live Battle plus winner or from a BattleRewards
 * record. on_show_start picks the win/lose/draw clip and music, starts the tower-HP bars full and
 * lays out reward widgets in three fixed slots, using predicted rewards until real ones arrive.
 * Animation events then set final tower HP, the trophy change and per-slot award animations. Home
 * and next-game clicks fly the rewards off, then either queue a new match or load the home or
 * clans screen. Dismissing pools the reward widgets and quits the battle. m_battle is checked
 * before Rewards wherever the two overlap.
 */
using System.Collections;
using UnityEngine;

public partial class ScreenBattleOutro : ScreenWorldBase
{
	[System.Serializable]
	private class RewardSlot
	{
		/// <summary>
		/// Pooled reward widget occupying this slot; null marks the slot empty for counting, layout
		/// and fly-off.
		/// </summary>
		public IPoolResource Widget { get; set; }
		[SerializeField] internal Transform m_anchor;
		[SerializeField] internal Animation m_animation;
		[SerializeField] internal GameObject m_display_plus;
		[SerializeField] internal Transform m_slot;
		/// <summary>
		/// Local position used when exactly two rewards show; the triple position is used for one
		/// or three.
		/// </summary>
		[SerializeField] internal Vector3 m_position_layout_double = new Vector3();
		[SerializeField] internal Vector3 m_position_layout_triple = new Vector3();
	}

	#region UNITY_INSPECTOR

	[SerializeField]
	private AnimationClip m_anim_clip_draw;

	[SerializeField]
	private AnimationClip m_anim_clip_lose;

	[SerializeField]
	private AnimationClip m_anim_clip_win;
	
	[SerializeField]
	private AnimationClip m_anim_clip_award_chest;
	
	[SerializeField]
	private AnimationClip m_anim_clip_award_loot_drop;
	
	[SerializeField]
	private float m_anim_skip_time_draw;

	[SerializeField]
	private float m_anim_skip_time_lose;

	[SerializeField]
	private float m_anim_skip_time_win;

	[SerializeField]
	private float m_chest_to_home_additional_delay = 0.5f; // Sometimes reward panels don't disappear on time. This will help us make sure that our flying animation is over

	[SerializeField]
	private AnimationClip m_chest_idle_animation_clip;

	[SerializeField]
	private Vector3 m_reward_anchor_rotation = MathHelper.VECTOR3_ZERO;

	[SerializeField]
	private GameObject m_display_chest_slots_full;
	
	[SerializeField]
	private GameObject m_display_chest_glow_large;

	[SerializeField]
	private GameObject m_display_chest_glow_small;

	[SerializeField]
	private GameObject m_display_loading;

	[SerializeField]
	private GameObject m_display_next_game;

	[SerializeField]
	private GameObject m_display_rewards;
	
	[SerializeField]
	private GameObject m_display_trophies;

	[SerializeField]
	private UIGrid m_grid_rewards;

	[SerializeField]
	private float m_fade_delay = -1.0f;

	[SerializeField]
	private float m_fade_duration = -1.0f;

	[SerializeField]
	private UILabel m_label_chest_type;

	[SerializeField]
	private UILabel m_label_name_enemy;

	[SerializeField]
	private UILabel m_label_name_local;

	[SerializeField]
	private UILabel m_label_outcome_enemy;

	[SerializeField]
	private UILabel m_label_outcome_local;

	[SerializeField]
	private float m_loot_reveal_delay = 0.5f;

	[SerializeField]
	private AnimationClip m_loot_box_idle_animation_clip;

	[SerializeField]
	private PlayMusicData m_play_music_draw;

	[SerializeField]
	private PlayMusicData m_play_music_draw_post_battle;

	[SerializeField]
	private PlayMusicData m_play_music_lose;

	[SerializeField]
	private PlayMusicData m_play_music_lose_post_battle;

	[SerializeField]
	private PlayMusicData m_play_music_win;
	
	[SerializeField]
	private PlayMusicData m_play_music_win_post_battle;

	[SerializeField]
	private int m_reward_background_width_00;

	[SerializeField]
	private int m_reward_background_width_01;

	[SerializeField]
	private int m_reward_background_width_02;
	
	[SerializeField]
	private RewardSlot[] m_reward_slots;

	[SerializeField]
	private AnimationClip m_slot_01_of_03_to_home_animation_clip;

	[SerializeField]
	private AnimationClip m_slot_02_of_03_to_home_animation_clip;

	[SerializeField]
	private AnimationClip m_slot_03_of_03_to_home_animation_clip;

	[SerializeField]
	private AnimationClip m_slot_01_of_02_to_home_animation_clip;
	
	[SerializeField]
	private AnimationClip m_slot_02_of_02_to_home_animation_clip;

	[SerializeField]
	private UISprite m_sprite_reward_background;

	[SerializeField]
	private WidgetProgressBar m_tower_hp_enemy;

	[SerializeField]
	private WidgetProgressBar m_tower_hp_local;

	[SerializeField]
	private Transform m_transform_button_home;

	[SerializeField]
	private WidgetPlayerResourceChangeData[] m_trophy_change;

	[SerializeField]
	private float m_tutorial_hand_home_button_delay = 7.0f;

	[SerializeField]
	private GameObject m_tutorial_hand_home_button;

	[SerializeField]
	private UITweener m_tween_match_over;
	
	[SerializeField]
	private UITweener[] m_tweens_skip;

	#endregion

	private Animation m_animation;
	
	private AnimationState m_animation_state;
	
	/// <summary>
	/// Clip time before which skipping is allowed; copied from the win, lose or draw setting in
	/// on_show_start.
	/// </summary>
	private float m_anim_skip_time;
	
	private Battle m_battle;
	
	private AnimationClip m_clip;

	private GameMode m_game_mode;

	private int m_num_rewards;
	
	private int m_tower_hp_enemy_end;
	
	private int m_tower_hp_enemy_start;
	
	private int m_tower_hp_local_end;
	
	private int m_tower_hp_local_start;
	
	/// <summary>
	/// Invalid is treated as a draw by on_show_start.
	/// </summary>
	private BattlePlayerType m_winner = BattlePlayerType.Invalid;

	public BattleRewards Rewards { get; private set; }
	
	/// <summary>
	/// The skip button works only while the result clip exists and has not yet passed its skip
	/// point.
	/// </summary>
	public bool CanAnimationSkip { get { return m_animation_state != null && m_animation_state.time < m_anim_skip_time; } }

	/// <summary>
	/// When true the next-game button is hidden and the home button is moved to x = 0 in
	/// LateUpdate; ranked battles never centre it.
	/// </summary>
	private bool IsHomeButtonCentered { get { return ABVariables.BATTLES_NEXT_GAME_ACTIVE.Value && !is_battle_type(BattleType.Ranked); } }
	
	public override bool navigate_backwards()
	{
		// Check if still playing trophy animation
		if (m_animation_state != null && m_animation_state.normalizedTime < 1.0f)
		{
			return false;
		}

		// Only pop one stack at a time
		if (base.navigate_backwards())
		{
			// Always returns false, so leaving is done by the coroutine, which shows the next
			// screen before dismissing this one.
			return_to_meta_game();
		}
		
		return false;
	}

	public void on_home_click()
	{
		disable_input(this);
		
		show_reward_flyoffs(false);
	}

	public void on_next_game_click()
	{
		// With full ranked chest slots the player is warned first, and the fly-off starts only
		// from the popup's callback.
		if (MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull && PopupChestSlotsFull.ShouldShowChestSlotsFullWarning)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupChestSlotsFull>().show(Localization.Get("PHRASE_CHEST_SLOTS_FULL"), Localization.Get("DESCRIPTION_CHEST_SLOTS_FULL"), () =>
			{
				disable_input(this);

				show_reward_flyoffs(true);
			});

			return;
		}
		
		disable_input(this);

		show_reward_flyoffs(true);
	}

	public void on_skip_animation_click()
	{
		if (CanAnimationSkip)
		{
			// Jumping the state time skips ahead, so the two event handlers are called directly
			// and their results still appear.
			m_animation_state.time = m_anim_skip_time;

			anim_event_update_tower_hp();
			anim_event_show_trophy_delta();

			// Sample() applies the pose at the new time at once instead of waiting for the next
			// animation update.
			m_animation.Sample();

			UIHelper.reset_tweens(m_tweens_skip);
		}
	}

	public void show(Battle battle, BattlePlayer winner)
	{
		m_battle = battle;

		// A null battle is still stored, so later lookups fall back to Rewards; the screen is not
		// shown.
		if (battle == null) return;
		
		m_game_mode = battle.GameMode;
		m_winner = winner != null ? winner.BattlePlayerType : BattlePlayerType.Invalid;
		
		BattlePlayer enemy = battle.get_player(BattlePlayerType.Enemy);

		if (enemy != null)
		{
			m_label_name_enemy.text = enemy.Name;
		}

		BattlePlayer local = battle.get_player(BattlePlayerType.Local);

		if (local != null)
		{
			m_label_name_local.text = local.Name;
		}

		// Both towers are dereferenced without checks, so both must exist. Bars run from MaxHP
		// down to CurrentHP.
		UnitBase local_tower = m_battle.UnitManager.get_tower(BattlePlayerType.Local);
		UnitBase enemy_tower = m_battle.UnitManager.get_tower(BattlePlayerType.Enemy);

		m_tower_hp_enemy_end = enemy_tower.CurrentHP;
		m_tower_hp_enemy_start = enemy_tower.MaxHP;
		m_tower_hp_local_end = local_tower.CurrentHP;
		m_tower_hp_local_start = local_tower.MaxHP;
		
		show(UIShowSource.Untracked);
	}

	public void show(BattleRewards rewards)
	{
		// Cleared so is_battle_type and the trophy delta read from these rewards rather than a
		// previous battle.
		m_battle = null;
		Rewards = rewards;
		m_game_mode = rewards.GameMode;
		
		switch (rewards.Result)
		{
			case BattleResult.Lose:
				m_winner = BattlePlayerType.Enemy;
				break;
			case BattleResult.Win:
				m_winner = BattlePlayerType.Local;
				break;
			// Draws and any other result values end up on the draw branch of on_show_start.
			default:
				m_winner = BattlePlayerType.Invalid;
				break;
		}

		m_label_name_enemy.text = rewards.OpponentName;
		m_label_name_local.text = Main.PlayerProfileManager.LocalProfile.PlayerName;
		
		m_tower_hp_enemy_end = rewards.TowerHealthEnemyEnd;
		m_tower_hp_enemy_start = rewards.TowerHealthEnemyStart;
		m_tower_hp_local_end = rewards.TowerHealthLocalEnd;
		m_tower_hp_local_start = rewards.TowerHealthLocalStart;
		
		show(UIShowSource.Untracked);
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		
		BattleManager.on_battle_rewards_available_event += on_battle_rewards_available_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		BattleManager.on_battle_rewards_available_event -= on_battle_rewards_available_listener;
	}
	
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		// Rewards and the animation state are reset so the next show starts from a clean state and
		// CanAnimationSkip is false.
		Rewards = null;
		m_animation_state = null;

		for (int i = 0; i < m_reward_slots.Length; ++i)
		{
			if (m_reward_slots[i].Widget != null)
			{
				m_reward_slots[i].Widget.return_to_pool();
				m_reward_slots[i].Widget = null;
			}
		}

		// The battle is quit here, on every dismiss of this screen.
		Main.BattleManager.quit_battle(BattleQuitSource.BattleEnded);
		
		m_battle = null;

		// Reads m_clip.name, so on_show_start must have assigned a clip before any dismiss.
		UIHelper.reset(m_animation, m_clip.name);
	}
	
	protected override void on_show_start()
	{
		base.on_show_start();

		NGUITools.SetActive(m_display_trophies, true);

		switch (m_winner)
		{
			case BattlePlayerType.Local:
				NGUITools.SetActive(m_label_outcome_enemy, false);
				NGUITools.SetActive(m_label_outcome_local, true);
				
				m_label_outcome_local.text = Localization.Get("LABEL_WINNER");
				
				m_clip = m_anim_clip_win;
				m_anim_skip_time = m_anim_skip_time_win;
				
				MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_win);
				MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_win_post_battle);

				break;
			case BattlePlayerType.Enemy:
				NGUITools.SetActive(m_label_outcome_enemy, true);
				NGUITools.SetActive(m_label_outcome_local, false);
				
				m_label_outcome_enemy.text = Localization.Get("LABEL_WINNER");
				
				m_clip = m_anim_clip_lose;
				m_anim_skip_time = m_anim_skip_time_lose;

				MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_lose);
				MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_lose_post_battle);
				
				break;
			// Covers Invalid: both sides show the draw label.
			default:
				NGUITools.SetActive(m_label_outcome_enemy, true);
				NGUITools.SetActive(m_label_outcome_local, true);
				
				string localized_draw = Localization.Get("LABEL_DRAW");

				m_label_outcome_enemy.text = localized_draw;
				m_label_outcome_local.text = localized_draw;

				m_clip = m_anim_clip_draw;
				m_anim_skip_time = m_anim_skip_time_draw;

				MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_draw);
				MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_draw_post_battle);
				
				break;
		}

		NGUITools.SetActive(m_display_next_game, !IsHomeButtonCentered);
		
		// Immediately update tower HP
		m_tower_hp_local.populate(m_tower_hp_local_start, m_tower_hp_local_start);
		m_tower_hp_enemy.populate(m_tower_hp_enemy_start, m_tower_hp_enemy_start);

		NGUITools.SetActive(m_tutorial_hand_home_button, false);
		
		if (m_clip != null)
		{
			m_animation_state = m_animation[m_clip.name];
		}

		if (m_clip != null)
		{
			m_animation.Play(m_clip.name);
		}
		
		UIHelper.play_tween(m_tween_match_over, true);

		// A negative m_fade_delay, the default, disables fading the world units.
		if (m_fade_delay >= 0.0f)
		{
			GameHelper.wait_to_call(this, () => 
			{
				MonoBehaviourSingleton<WorldObjectManager>.Instance.fade_units(m_fade_duration);
			}, m_fade_delay);
		}

		for (int i = 0; i < m_reward_slots.Length; ++i)
		{
			NGUITools.SetActive(m_reward_slots[i].m_display_plus, false);
		}

		update_rewards();

		// Reset after update_rewards, because the predicted-reward path reads this count to build
		// placeholder loot widgets.
		MonoBehaviourSingleton<LootDropManager>.Instance.PendingLootDrops = 0;
	}

	private void anim_event_update_tower_hp()
	{
		m_tower_hp_local.set_value(m_tower_hp_local_end);
		m_tower_hp_enemy.set_value(m_tower_hp_enemy_end);
	}
	
	private void anim_event_show_trophy_delta()
	{
		// Prefers the live battle's delta, then the rewards record, else 0. The value goes to
		// every trophy-change widget.
		int trophy_delta = 0;
		
		if (m_battle != null)
		{
			trophy_delta = m_battle.TrophyDelta;
		}
		else if (Rewards != null)
		{
			trophy_delta = Rewards.Trophies;
		}

		for (int i = 0; i < m_trophy_change.Length; ++i)
		{
			m_trophy_change[i].populate(new PlayerResourceChangeData(PlayerResourceType.Trophy, trophy_delta));
		}
	}
	
	private void anim_event_show_rewards()
	{
		StartCoroutine(anim_event_show_rewards_coroutine());
	}
	/// <summary>
	/// Plays each occupied slot's award clip in turn, waiting one clip length per slot. It then
	/// preloads the screen that return_to_meta_game will open.
	/// </summary>
	private IEnumerator anim_event_show_rewards_coroutine()
	{
		if (is_battle_type(BattleType.Tutorial))
		{
			GameHelper.wait_to_call(this, () =>
			{
				NGUITools.SetActive(m_tutorial_hand_home_button, true);
			}, m_tutorial_hand_home_button_delay);
		}
		
		for (int i = 0; i < m_reward_slots.Length; ++i)
		{
			RewardSlot slot = null;
			
			if (m_reward_slots.is_index_valid(i) || m_reward_slots[i].Widget != null)
			{
				slot = m_reward_slots[i];
			}

			if (slot == null || slot.Widget == null)
			{
				continue;
			}
			
			AnimationClip clip = m_reward_slots[i].Widget is WidgetLootDropReward ? m_anim_clip_award_loot_drop : m_anim_clip_award_chest;

			// Disabling then enabling the Animation component restarts it before the award clip
			// plays.
			slot.m_animation.enabled = false;
			slot.m_animation.enabled = true;

			slot.m_animation.Play(clip.name);

			NGUITools.SetActive(m_reward_slots[i].m_display_plus, m_reward_slots[i].Widget != null);

			yield return new WaitForSeconds(clip.length);
		}

		if (is_battle_type(BattleType.Clan))
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.preload<ScreenClans>();
		}
		else
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.preload<ScreenHome>();
		}
	}

	/// <summary>
	/// With find_new_match true, this screen is dismissed and a new battle search starts in the
	/// same game mode. Otherwise control goes to the home or clans screen.
	/// </summary>
	private void dismiss(bool find_new_match)
	{
		if (find_new_match)
		{
			dismiss();

			FindBattleSettings settings = Main.BattleManager.get_default_find_battle_settings();
			
			settings.GameMode = m_game_mode;

			Main.BattleManager.find_battle("NextGameButton", settings);
		}
		else
		{
			return_to_meta_game();
		}
	}
	
	/// <summary>
	/// A live battle takes priority over Rewards; with neither, every type check is false.
	/// </summary>
	public bool is_battle_type(BattleType battle_type)
	{
		if (m_battle != null)
		{
			return m_battle.BattleType == battle_type;
		}

		if (Rewards != null)
		{
			return Rewards.BattleType == battle_type;
		}

		return false;
	}

	private void return_to_meta_game()
	{
		StartCoroutine(return_to_meta_game_coroutine());
	}
	private IEnumerator return_to_meta_game_coroutine()
	{
		disable_input(this);
		
		if (is_battle_type(BattleType.Clan))
		{
			// Set before dismiss(), because on_dismiss_start clears Rewards.
			PopupClanPostBattleResults.PendingData = Rewards;

			AsyncResult<ScreenClans> async_screen_clans = MonoBehaviourSingleton<ScreenManager>.Instance.get_async<ScreenClans>();
			
			yield return async_screen_clans;
			
			async_screen_clans.Asset.show();
		}
		else
		{
			AsyncResult<ScreenHome> async_screen_home = MonoBehaviourSingleton<ScreenManager>.Instance.get_async<ScreenHome>();
			
			yield return async_screen_home;
			
			async_screen_home.Asset.show();
		}

		// Dismissed only after the next screen has loaded and been shown.
		dismiss();
	}
	
	private void show_reward_flyoffs(bool find_new_match)
	{
		StartCoroutine(show_reward_flyoffs_coroutine(find_new_match));
	}
	/// <summary>
	/// Plays each occupied slot's fly-to-home clip in turn, then dismisses. Unrevealed loot boxes
	/// are opened first. With the home button centred the fly-offs are skipped and only the dismiss
	/// happens.
	/// </summary>
	private IEnumerator show_reward_flyoffs_coroutine(bool find_new_match)
	{
		// Slot-specific clips exist only for a three-slot layout; any other slot count dismisses
		// at once.
		if (m_reward_slots.Length != 3)
		{
			dismiss(find_new_match);
			yield break;
		}

		float delay = 0.0f;
		
		if (!IsHomeButtonCentered)
		{
			// Two rewards sit in slots 1 and 2 (chest plus one loot, or two loot without a chest),
			// leaving slot 0 empty. Example: chest in 1, loot in 2 means slot 1 plays 01_of_02 and
			// slot 2 plays 02_of_02.
			bool is_double_layout = m_reward_slots[0].Widget == null && m_reward_slots[1].Widget != null && m_reward_slots[2].Widget != null;

			for (int i = 0; i < m_reward_slots.Length; ++i)
			{
				RewardSlot slot = m_reward_slots[i];

				if (slot.Widget == null)
				{
					continue;
				}

				WidgetLootDropReward loot = slot.Widget as WidgetLootDropReward;

				if (loot != null && !loot.HasRevealedReward)
				{
					// Pressing reveals the loot before it flies off; m_loot_reveal_delay gives the
					// reveal time to show.
					loot.OnPress();

					yield return new WaitForSeconds(m_loot_reveal_delay);
				}

				float duration = 0.0f;

				switch (i)
				{
					case 0:
						if (!is_double_layout) 
						{
							duration = UIHelper.play_animation(slot.m_animation, 
								m_slot_01_of_03_to_home_animation_clip);
						}
						break;
					case 1:
						if (is_double_layout)
						{
							duration = UIHelper.play_animation(slot.m_animation, 
								m_slot_01_of_02_to_home_animation_clip);
						}
						else
						{
							duration = UIHelper.play_animation(slot.m_animation, 
								m_slot_02_of_03_to_home_animation_clip);
						}
						break;
					case 2:
						if (is_double_layout)
						{
							duration = UIHelper.play_animation(slot.m_animation, 
								m_slot_02_of_02_to_home_animation_clip);
						}
						else
						{
							duration = UIHelper.play_animation(slot.m_animation, 
								m_slot_03_of_03_to_home_animation_clip);
						}
						break;
				}
				
				yield return new WaitForSeconds(duration);
			}
			
			yield return new WaitForSeconds(m_chest_to_home_additional_delay);
		}
		
		GameHelper.wait_to_call(this, () => 
		{
			dismiss(find_new_match);
		}, delay);
	}

	/// <summary>
	/// Used before the server rewards exist. It shows the chest BattleManager expects, unless
	/// ranked slots are full, and one placeholder loot widget per pending loot drop.
	/// </summary>
	private void update_with_predicted_rewards()
	{
		NGUITools.SetActive(m_display_loading, true);
		NGUITools.SetActive(m_display_rewards, false);

		ChestType chest_type = ChestType.Invalid;

		if (!MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull)
		{
			chest_type = Main.BattleManager.PotentialChestReward;
		}
		
		bool has_chest_reward = update_chest(chest_type);

		bool has_loot_drops = update_loot_drops(has_chest_reward, MonoBehaviourSingleton<LootDropManager>.Instance.PendingLootDrops);

		update_reward_slots(chest_type, has_chest_reward, has_loot_drops);
	}
	
	private void update_rewards()
	{
		// A live battle's rewards are fetched by token; if none are ready, predicted rewards are
		// shown until the rewards-available event calls this again.
		if (Rewards == null && m_battle != null)
		{
			Rewards = Main.BattleManager.get_rewards(m_battle.BattleToken);
		}

		if (Rewards == null)
		{
			update_with_predicted_rewards();

			return;
		}
		
		// Rewards are consumed by token once they are displayed.
		Main.BattleManager.consume_rewards(Rewards.BattleToken);
		
		ChestType chest_type = Rewards.Chest != null ? Rewards.Chest.ChestType : ChestType.Invalid;
		
		bool has_chest_reward = update_chest(chest_type);

		int num_loot = Rewards.Loot != null ? Rewards.Loot.Count : 0;

		bool has_loot_drops = update_loot_drops(has_chest_reward, num_loot, Rewards.Loot);

		update_reward_slots(chest_type, has_chest_reward, has_loot_drops);
	}

	/// <summary>
	/// The chest always uses slot 1 and is shown only for a local win. The return is true for any
	/// valid chest type, even when slot 1 is already occupied and no chest widget is created.
	/// </summary>
	private bool update_chest(ChestType chest_type)
	{
		bool has_chest_reward = false;

		if (m_winner == BattlePlayerType.Local)
		{
			has_chest_reward = chest_type != ChestType.Invalid;
			
			if (has_chest_reward)
			{
				RewardSlot slot = m_reward_slots[1];
				
				if (slot.Widget == null)
				{
					WidgetChest widget_chest = WidgetChest.create(chest_type, slot.m_anchor);
					
					set_slot_widget(slot, widget_chest, m_chest_idle_animation_clip);

					if (m_label_chest_type != null)
					{
						m_label_chest_type.text = StringDefinitions.DISPLAY_NAMES_CHEST[chest_type];
					}
				}
			}
			else if (m_label_chest_type != null)
			{
				m_label_chest_type.text = string.Empty;
			}
		}

		return has_chest_reward;
	}

	/// <summary>
	/// Placement depends on the chest. Without one, loot[0] goes to slot 1 and loot[1] to slot 2.
	/// With a chest in slot 1, loot[0] goes to slot 2 and loot[1] to slot 0. Loot beyond two is not
	/// shown.
	/// </summary>
	private bool update_loot_drops(bool has_chest_reward, int num_loot, System.Collections.Generic.List<LootDropRewardBase> loot = null)
	{
		if (num_loot > 0)
		{
			if (num_loot >= 1)
			{
				int index_slot = has_chest_reward ? 2 : 1;
				
				// With no loot list, as on the predicted path, a placeholder widget is created
				// instead.
				if (loot != null && loot.is_index_valid(0))
				{
					populate_loot_drop_reward(m_reward_slots[index_slot], loot[0]);
				}
				else
				{
					populate_loot_drop_reward(m_reward_slots[index_slot]);
				}
			}
			
			if (num_loot >= 2)
			{
				int index_slot = has_chest_reward ? 0 : 2;

				if (loot != null && loot.is_index_valid(1))
				{
					populate_loot_drop_reward(m_reward_slots[index_slot], loot[1]);
				}
				else
				{
					populate_loot_drop_reward(m_reward_slots[index_slot]);
				}
			}
		}

		return num_loot > 0;
	}

	/// <summary>
	/// Counts occupied slots, shows only those and sizes the background to the count. The rewards
	/// panel stays visible for a local ranked win even with zero rewards.
	/// </summary>
	private void update_reward_slots(ChestType chest_type, bool has_chest_reward, bool has_loot_drops)
	{
		m_num_rewards = 0;
		
		for (int i = 0; i < m_reward_slots.Length; ++i)
		{
			if (m_reward_slots[i].Widget != null)
			{
				++m_num_rewards;
			}

			NGUITools.SetActive(m_reward_slots[i].m_slot, m_reward_slots[i].Widget != null);
			NGUITools.SetActive(m_reward_slots[i].m_display_plus, false);
		}

		m_grid_rewards.repositionNow = true;

		update_reward_background_size(m_num_rewards);
		
		bool is_large_chest = ChestBase.is_large(chest_type);
		
		// The slots-full notice appears only when ranked chest slots are full and neither a chest
		// nor loot is shown.
		NGUITools.SetActive(m_display_chest_slots_full, MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull && !has_chest_reward && !has_loot_drops);
		NGUITools.SetActive(m_display_loading, false);
		NGUITools.SetActive(m_display_rewards, m_num_rewards > 0 || (m_winner == BattlePlayerType.Local && is_battle_type(BattleType.Ranked)));
		NGUITools.SetActive(m_display_chest_glow_large, has_chest_reward && is_large_chest);
		NGUITools.SetActive(m_display_chest_glow_small, has_chest_reward && !is_large_chest);
	}

	/// <summary>
	/// Does nothing when the slot already holds a widget, so repeated calls keep the existing
	/// widget.
	/// </summary>
	private void populate_loot_drop_reward(RewardSlot slot)
	{
		if (slot == null || slot.Widget != null)
		{
			return;
		}

		WidgetLootDropReward widget_loot_drop_reward = UIPrefabReferences.instantiate<WidgetLootDropReward>(slot.m_anchor);
		widget_loot_drop_reward.gameObject.SetActive(true);
		widget_loot_drop_reward.populate();

		set_slot_widget(slot, widget_loot_drop_reward, m_loot_box_idle_animation_clip);
	}

	private void populate_loot_drop_reward(RewardSlot slot, LootDropRewardBase loot)
	{
		if (slot == null)
		{
			return;
		}
		
		// An existing loot widget is reused and refilled. Any other widget in the slot is returned
		// to the pool and replaced.
		WidgetLootDropReward widget_loot_drop_reward = slot.Widget as WidgetLootDropReward;

		if (widget_loot_drop_reward == null)
		{
			if (slot.Widget != null)
			{
				slot.Widget.return_to_pool();
				slot.Widget = null;
			}

			populate_loot_drop_reward(slot);

			widget_loot_drop_reward = slot.Widget as WidgetLootDropReward;
		}
		
		LootDropRewardCards cards = loot as LootDropRewardCards;

		if (cards != null)
		{
			widget_loot_drop_reward.populate(cards);

			return;
		}

		// Loot that is neither cards nor currency keeps the default content from the parameterless
		// populate.
		LootDropRewardCurrency currency = loot as LootDropRewardCurrency;

		if (currency != null)
		{
			widget_loot_drop_reward.populate(currency);
		}
	}

	private void set_slot_widget(RewardSlot slot, IPoolResource widget, AnimationClip clip)
	{
		if (widget == null)
		{
			return;
		}

		// Reads clip.name, so the idle clip must be set whenever a widget is passed.
		slot.Widget = widget;
		slot.m_anchor.transform.localRotation = Quaternion.Euler(m_reward_anchor_rotation);
		slot.m_animation.clip = clip;

		UIHelper.reset(slot.m_animation, clip.name);
	}
	
	private void update_reward_background_size(int num_rewards)
	{
		// With zero rewards the background keeps its previous width.
		switch (num_rewards)
		{
			case 1:
				m_sprite_reward_background.width = m_reward_background_width_00;
				break;
			case 2:
				m_sprite_reward_background.width = m_reward_background_width_01;
				break;
			case 3:
				m_sprite_reward_background.width = m_reward_background_width_02;
				break;
		}
	}

	private void on_battle_rewards_available_listener(BattleRewards rewards)
	{
		// Only rewards for the battle currently shown are taken; when the screen was opened from a
		// rewards record, m_battle is null and every event is ignored.
		if (IsShowing && m_battle != null && m_battle.BattleToken == rewards.BattleToken)
		{
			Rewards = rewards;

			update_rewards();
		}
	}
	
	/// <summary>
	/// Applied every frame after Update, so the centred home button, hidden trophies and slot
	/// positions are set again each frame.
	/// </summary>
	private void LateUpdate()
	{
		if (IsHomeButtonCentered)
		{
			Vector3 position = m_transform_button_home.localPosition;
			position.x = 0.0f;
			m_transform_button_home.localPosition = position;
		}

		if (!is_battle_type(BattleType.Ranked))
		{
			// on_show_start turns trophies on each time; here they are turned off again for
			// non-ranked battles.
			NGUITools.SetActive(m_display_trophies, false);
		}
		
		switch (m_num_rewards)
		{
			case 2:
				
				for (int i = 0; i < m_reward_slots.Length; ++i)
				{
					RewardSlot reward_slot = m_reward_slots[i];
					
					if (reward_slot.Widget != null)
					{
						reward_slot.m_slot.localPosition = reward_slot.m_position_layout_double;
					}
				}

				break;
			case 1:
			case 3:
				
				for (int i = 0; i < m_reward_slots.Length; ++i)
				{
					RewardSlot reward_slot = m_reward_slots[i];
					
					if (reward_slot.Widget != null)
					{
						reward_slot.m_slot.localPosition = reward_slot.m_position_layout_triple;
					}
				}

				break;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		m_animation = GetComponent<Animation>();

		// The same condition gates all six result music tracks.
		m_play_music_draw.Condition = can_play_music;
		m_play_music_draw_post_battle.Condition = can_play_music;
		m_play_music_lose.Condition = can_play_music;
		m_play_music_lose_post_battle.Condition = can_play_music;
		m_play_music_win.Condition = can_play_music;
		m_play_music_win_post_battle.Condition = can_play_music;
	}
}
