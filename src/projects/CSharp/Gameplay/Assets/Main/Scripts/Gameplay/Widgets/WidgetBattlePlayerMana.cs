/*
 * Shows one battle player's current and maximum mana and a row of mana pips, and animates them as
 * mana changes. The public refresh keeps only the matching player, schedules the activate tweens,
 * sets the max label and passes the delta to update_mana_count. Positive deltas count up pip by
 * pip in mana_bonus_coroutine, zero resyncs every pip, and negative deltas deactivate pips from
 * the end. Battle and ScreenBattle events, added in OnEnable and removed in OnDisable, drive turn
 * colors and glow, not-enough-mana flashes and card cost previews.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WidgetBattlePlayerMana : MonoBehaviour
{
	[SerializeField] private BattlePlayerType m_player_type = BattlePlayerType.Invalid;
	[SerializeField] private Color m_color_mana_current_inactive = new Color32(117, 117, 117, 255);
	[SerializeField] private Color m_color_mana_current_normal = new Color32(255, 255, 255, 255);
	[SerializeField] private Color m_color_mana_current_overcharged = new Color32(253, 212, 21, 255);
	[SerializeField] private float m_duration_tween_color_mana_current = 0.2f;
	[SerializeField] private PlaySoundData m_play_sound_mana_bonus;
	[SerializeField] private float m_delay_activate = 0;
	[SerializeField] private float m_delay_mana_bonus = 0f;
	[SerializeField] private GameObject m_display_normal;
	[SerializeField] private GameObject m_display_glow;
	[SerializeField] private UILabel m_label_mana_current;
	[SerializeField] private UILabel m_label_mana_max;
	[SerializeField] private Transform m_tooltip_anchor;
	[SerializeField] private UITweener m_tween_enlarge;
	[SerializeField] private UITweener[] m_tweens_activate;

	private VisualEffectBase m_effect_glow;
	private bool m_is_locked;
	private WidgetManaStatus[] m_mana_status;
	private Transform m_anchor_glow;
	private WaitForSeconds m_wait_for_seconds_mana_bonus;

	public static event System.Action<WidgetBattlePlayerMana> on_widget_battle_player_mana_click_event;
	public static event System.Action<WidgetBattlePlayerMana> on_widget_battle_player_mana_enabled_event;

	/// <summary>
	/// True only while the battle is the TutorialBattle02 tutorial; it enlarges the widget on
	/// enable and allows the first-round glow.
	/// </summary>
	public bool IsEnlarged
	{
		get { return BattleTutorial.is_battle_tutorial<TutorialBattle02>(Main.BattleManager.Battle); }
	}

	public bool IsLocked
	{
		get { return m_is_locked; }
		set { m_is_locked = value; }
	}

	public BattlePlayerType PlayerType
	{
		get { return m_player_type; }
	}

	public Transform TooltipAnchor
	{
		get { return m_tooltip_anchor; }
	}

	public void on_click()
	{
		if (on_widget_battle_player_mana_click_event != null)
		{
			on_widget_battle_player_mana_click_event(this);
		}
	}

	public void refresh(BattlePlayer player, int delta)
	{
		if (player.BattlePlayerType == m_player_type)
		{
			if (delta < 0)
			{
				// Turn off the glow if the mana decreased.
				set_glow(false);
			}

			refresh(delta);
		}
	}

	private void refresh(int delta)
	{
		if (Main.BattleManager == null || !Main.BattleManager.IsInBattle)
		{
			return;
		}

		BattlePlayer player = Main.BattleManager.Battle.get_player(m_player_type);
		if (player == null)
		{
			return;
		}

		GameHelper.wait_to_call(this, play_activate_tweens);

		if (m_label_mana_max != null)
		{
			// At least 1 is shown, even when ManaMax is 0 or negative.
			m_label_mana_max.text = Mathf.Max(player.ManaMax, 1).ToString();
		}

		update_mana_count(player, delta);
	}

	private void play_activate_tweens()
	{
		if (Main.BattleManager.Battle == null)
		{
			return;
		}

		BattlePlayer player = Main.BattleManager.Battle.get_player(m_player_type);
		if (player == null)
		{
			return;
		}

		UIHelper.play_tweens(m_tweens_activate, Main.BattleManager.Battle.PlayerActive == player);
	}

	/// <summary>
	/// The active player above max gets the overcharged color, the active player otherwise gets the
	/// normal color, and an inactive player gets the inactive color.
	/// </summary>
	private void tween_color_mana_label(BattlePlayer player)
	{
		Color color;
		if (Main.BattleManager.Battle.PlayerActive == player)
		{
			if (player.ManaCurrent > player.ManaMax)
			{
				color = m_color_mana_current_overcharged;
			}
			else
			{
				color = m_color_mana_current_normal;
			}
		}
		else
		{
			color = m_color_mana_current_inactive;
		}

		TweenColor.Begin(m_label_mana_current.gameObject, m_duration_tween_color_mana_current, color).PlayForward();
	}

	private void update_mana_count(BattlePlayer player, int delta)
	{
		// While locked, the label reads 0 and the pips are left as they are;
		// on_card_select_listener clears the lock.
		if (IsLocked)
		{
			m_label_mana_current.text = "0";
		}
		else if (delta > 0)
		{
			// For gains, the label and pips are updated inside the coroutine after
			// m_delay_mana_bonus.
			StartCoroutine(mana_bonus_coroutine(player, delta));
		}
		else
		{
			tween_color_mana_label(player);

			if (m_label_mana_current != null)
			{
				m_label_mana_current.text = player.ManaCurrent.ToString();
			}
			
			if (delta == 0)
			{
				// Pips from bonus_index up are bonus pips: with 5 mana of which 2 are bonus, pips
				// 0 to 2 are normal and 3 to 4 are bonus. is_index_valid skips mana beyond the pip
				// count.
				int bonus_index = player.ManaCurrent - player.ManaBonus;
				for (int i=0; i<player.ManaCurrent; ++i)
				{
					bool is_bonus = i >= bonus_index;
					if (m_mana_status.is_index_valid(i) && !m_mana_status[i].is_active(is_bonus))
					{
						m_mana_status[i].activate(is_bonus);
					}
				}
			}
			else
			{
				// starting_index is the mana before the loss. When it exceeds the pip count, delta
				// shrinks to the pips above the current mana: with 4 pips, 3 mana now and delta
				// -3, delta becomes -1.
				int starting_index = player.ManaCurrent - delta;
				if (starting_index > m_mana_status.Length)
				{
					delta = player.ManaCurrent - m_mana_status.Length;
				}

				// Walks from the last pip down, deactivating active pips until delta reaches 0.
				for (int i=m_mana_status.Length - 1; i>=0 && delta<0; --i)
				{
					WidgetManaStatus mana_status = m_mana_status[i];
					if (mana_status.is_active())
					{
						mana_status.deactivate();
						++delta;
					}
				}
			}
		}
	}

	private IEnumerator mana_bonus_coroutine(BattlePlayer player, int delta)
	{
		yield return m_wait_for_seconds_mana_bonus;
		
		// Example with 4 pips, 3 mana before, 5 now and 2 bonus: mana 4 fills pip 3 as bonus, then
		// the index wraps and mana 5 fills pip 0 as bonus.
		int mana_prev = Mathf.Max(0, player.ManaCurrent - delta);
		int mana_normal = player.ManaCurrent - player.ManaBonus;
		
		tween_color_mana_label(player);

		if (m_label_mana_current != null)
		{
			m_label_mana_current.text = mana_prev.ToString();
		}

		int status_index = mana_prev % m_mana_status.Length;
		for (int mana=mana_prev + 1; mana<=player.ManaCurrent; ++mana)
		{
			bool is_bonus = mana > mana_normal;

			if (m_label_mana_current != null)
			{
				m_label_mana_current.text = mana.ToString();
			}

			WidgetManaStatus widget_mana_status = m_mana_status[status_index];
			if (!widget_mana_status.is_active(is_bonus))
			{
				widget_mana_status.activate(is_bonus);
				MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_mana_bonus, 1.0f);

				// Unscaled time keeps the pause between pips independent of Time.timeScale. Pips
				// already in the wanted state skip the sound and the pause.
				float delay_end = Time.unscaledTime + m_delay_activate;
				do
				{
					yield return null;
				}
				while (Time.unscaledTime < delay_end);
			}

			if (++status_index == m_mana_status.Length)
			{
				status_index = 0;
			}
		}
	}

	private void on_battle_card_play_error_listener(CardReferenceBase card, IntVector2 board_position, PlayerActionError error)
	{
		if (error == PlayerActionError.InsufficientMana)
		{
			// Flashes the first pips, as many as the card costs but no more than exist.
			for (int i=0; i<m_mana_status.Length && i<card.ManaCost; ++i)
			{
				m_mana_status[i].show_not_enough_mana();
			}
		}
	}

	private void on_battle_turn_begin_listener(Battle battle, BattleEventTurnBegin turn_begin_event)
	{
		BattlePlayer player = battle.get_player(m_player_type);
		if (player == null)
		{
			return;
		}

		UIHelper.play_tweens(m_tweens_activate, battle.PlayerActive == player);
		tween_color_mana_label(player);

		// Glows only in the enlarged tutorial, on this player's turn, in round 0.
		set_glow(IsEnlarged && battle.PlayerActive == player && battle.Round == 0);
	}

	private void on_card_select_listener(WidgetCardBase card)
	{
		if (m_player_type != BattlePlayerType.Local)
		{
			return;
		}

		if (Main.BattleManager == null || !Main.BattleManager.IsInBattle)
		{
			return;
		}

		BattlePlayer player = Main.BattleManager.Battle.get_player(m_player_type);
		if (player == null)
		{
			return;
		}

		WidgetCardExternalBase widget_card_external = card as WidgetCardExternalBase;
		if (widget_card_external == null)
		{
			return;
		}

		// Unlocks and resyncs the pips before previewing the cost.
		IsLocked = false;
		update_mana_count(player, 0);
		// Marks the cost from the last pip down. Active pips are taken first, and once i falls
		// below the remaining cost j, inactive pips are taken too, showing the shortfall. With 3
		// of 5 pips active and cost 4, pips 3, 2, 1 and 0 are selected.
		for (int i=m_mana_status.Length - 1, j=widget_card_external.CardReference.ManaCost; i>=0 && j>0; --i)
		{
			WidgetManaStatus mana_status = m_mana_status[i];
			if (mana_status.is_active() || (i < j))
			{
				mana_status.select();
				--j;
			}
		}
	}

	private void on_card_deselect_listener(WidgetCardBase card)
	{
		if (m_player_type != BattlePlayerType.Local)
		{
			return;
		}

		for (int i=0; i<m_mana_status.Length; ++i)
		{
			m_mana_status[i].deselect();
		}
	}

	private void set_glow(bool is_glowing)
	{
		NGUITools.SetActive(m_display_normal, !is_glowing);
		NGUITools.SetActive(m_display_glow, is_glowing);

		if (is_glowing)
		{
			// At most one glow effect is spawned; it is kept until set_glow(false) stops it.
			if (m_effect_glow == null)
			{
				m_effect_glow = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(VisualEffectType.ManaHubGlow, m_anchor_glow);
			}
		}
		else
		{
			if (m_effect_glow != null)
			{
				m_effect_glow.stop(false);
				m_effect_glow = null;
			}
		}
	}

	private void OnEnable()
	{
		Battle.on_battle_card_play_error_event += on_battle_card_play_error_listener;
		Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
		ScreenBattle.on_card_select_event += on_card_select_listener;
		ScreenBattle.on_card_deselect_event += on_card_deselect_listener;

		for (int i=0; i<m_mana_status.Length; ++i)
		{
			m_mana_status[i].reset();
		}

		if (IsEnlarged)
		{
			UIHelper.play_tween(m_tween_enlarge, true, false);
		}
		else
		{
			UIHelper.reset_tween(m_tween_enlarge);
		}

		set_glow(false);

		// Syncs to the current mana with delta 0 before notifying listeners.
		refresh(0);
		if (on_widget_battle_player_mana_enabled_event != null)
		{
			on_widget_battle_player_mana_enabled_event(this);
		}
	}

	private void OnDisable()
	{
		Battle.on_battle_card_play_error_event -= on_battle_card_play_error_listener;
		Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
		ScreenBattle.on_card_select_event -= on_card_select_listener;
		ScreenBattle.on_card_deselect_event -= on_card_deselect_listener;
	}

	private void Awake()
	{
		// The array order here is the order in which mana fills the pips.
		m_mana_status = GameHelper.get_sorted_component_list<WidgetManaStatus>(this, true);
		for (int i=0; i<m_mana_status.Length; ++i)
		{
			m_mana_status[i].initialize();
		}
		m_anchor_glow = m_display_glow.transform;
		m_wait_for_seconds_mana_bonus = new WaitForSeconds(m_delay_mana_bonus);
	}
}
