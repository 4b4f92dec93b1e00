/*
 * Board overlay that follows one unit and shows its level and name, attack, HP, which actions it
 * can still take, a cycling status effect icon and damage or heal flyoff text. populate binds the
 * unit, places the widget on its tile and fills the labels. After that, static game events
 * subscribed in OnEnable drive refresh, refresh_hp, movement and the icon cycle, and each listener
 * ignores events for other units by comparing against m_unit. The status effect coroutine and the
 * add and remove listeners share the index, current effect and coroutine handle fields.
 * m_is_darkened freezes the label colours while the darken tween owns them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public class WidgetBoardUnitInfo : WidgetBoardBase
{
	[SerializeField]
	private UnityEngine.ParticleSystem m_effect_availability_removed_attack;

	[SerializeField]
	private UnityEngine.ParticleSystem m_effect_availability_removed_move;

	[SerializeField]
	private Transform m_flyoff_text_origin;

	[SerializeField]
	private WidgetIcon2D m_icon_status_effect;

	[SerializeField]
	private UILabel m_label_attack_damage;

	[SerializeField]
	private UILabel m_label_hp;

	[SerializeField]
	private UILabel m_label_name;

	[SerializeField]
	private GameObject m_object_actions_available;

	[SerializeField]
	private GameObject m_object_can_attack;

	[SerializeField]
	private GameObject m_object_can_move;

	[SerializeField]
	private UITweener m_tween_ftue_attack;

	[SerializeField]
	private UITweener m_tween_ftue_move;

	[SerializeField]
	private UITweener m_tween_pulse;

	[SerializeField]
	private UITweener m_tween_status_effect;

	[SerializeField]
	private Color m_color_buff = Color.white;

	[SerializeField]
	private Color m_color_debuff = Color.white;

	[SerializeField]
	private float m_status_effect_delay = 1.0f;

	/// <summary>
	/// Null before populate and after return_to_pool; most listeners return early when it is null
	/// or differs from the event's unit.
	/// </summary>
	protected UnitBase m_unit;

	/// <summary>
	/// Handle of the running status effect cycle, or null when none runs; the add listener only
	/// starts a new cycle when this is null.
	/// </summary>
	private Coroutine m_coroutine_status_effect;

	/// <summary>
	/// While true, set_stat_label_color leaves label colours alone so they do not fight the darken
	/// tween.
	/// </summary>
	private bool m_is_darkened;

	/// <summary>
	/// Position in the unit's StatusEffects of the effect being shown; it wraps to 0 once it passes
	/// the end.
	/// </summary>
	private int m_status_effect_index;

	/// <summary>
	/// Effect currently on the icon, or Invalid when none is shown, which makes the next loop set
	/// the sprite and play the reveal tween.
	/// </summary>
	private StatusEffectType m_status_effect_current;

	/// <summary>
	/// One options object is reused for every flyoff; populate resets it and sets its origin.
	/// </summary>
	private Choreography.Options m_flyoff_options = new Choreography.Options();

	private UITweener m_tween_name;

	private UIWidgetColor m_widget_color;
	
	public override void return_to_pool()
	{
		base.return_to_pool();

		// Cleared so a pooled widget stops reacting to events for its old unit.
		m_unit = null;
	}

	public virtual void populate(UnitBase unit)
	{
		// Tutorial hint tweens left over from a previous unit are stopped before the new unit is
		// bound.
		UIHelper.stop_tween_and_reset(m_tween_ftue_attack);
		UIHelper.stop_tween_and_reset(m_tween_ftue_move);
		m_unit = unit;

		// The widget is hidden, with no further setup, when there is no unit or when snap_to_tile
		// returns false for the unit's board position.
		if(m_unit == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}
		else if(!snap_to_tile(m_unit.BoardPosition))
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}
		else
		{
			NGUITools.SetActive(gameObject, true);
		}

		if(m_label_name != null)
		{
			m_label_name.text = Localization.Format("LABEL_CARD_LVL_NAME", unit.Level, unit.Name);
		}

		UIHelper.reset_tween(m_tween_name);

		// Cleared before refresh so the label colours below are actually written.
		m_is_darkened = false;
		if(m_widget_color != null)
		{
			m_widget_color.reset_tween();
		}

		refresh();
		refresh_hp();

		// The icon is visible only while the unit has effects, and only then does the cycle start.
		NGUITools.SetActive(m_icon_status_effect, m_unit.StatusEffects.Count > 0);

		if(m_unit.StatusEffects.Count > 0)
		{
			m_coroutine_status_effect = StartCoroutine(status_effect_coroutine());
		}

		// Flyoffs for this unit start from m_flyoff_text_origin.
		m_flyoff_options.reset();
		m_flyoff_options.ChoreographyOrigin = m_flyoff_text_origin;
	}

	/// <summary>
	/// Refresh the information on this icon.
	/// </summary>
	/// <param name="force_deactivate_action_objects">If set to <c>true</c> then the action attack and move indicators will not be displayed regardless of unit state.</param>
	public virtual void refresh(bool force_deactivate_action_objects)
	{
		// Outside a battle nothing is updated.
		if(m_unit == null || !Main.BattleManager.IsInBattle)
		{
			return;
		}

		ForcedMove move = Main.BattleManager.Battle.ForcedMove;
		// During a tutorial forced move on this unit, the hint tween matching the move type plays;
		// other move types play nothing.
		if(move != null && move.Unit == m_unit)
		{
			switch(move.MoveType)
			{
			case ForcedMoveType.UnitAttack:
				UIHelper.play_tween(m_tween_ftue_attack, true);
				break;
			case ForcedMoveType.UnitMove:
				UIHelper.play_tween(m_tween_ftue_move, true);
				break;
			}
		}

		if(m_label_attack_damage != null)
		{
			// The bonus is compared with the default max of 0, so a bonus of 2 gives the buff
			// colour, -1 the debuff colour and 0 white.
			set_stat_label_color(m_label_attack_damage, m_unit.AttackDamageBonus);
			m_label_attack_damage.text = m_unit.AttackDamageTotal.ToString();
		}

		// Action indicators can only show for a non-tower unit owned by the active player, unless
		// the caller forces them off.
		bool can_do_actions = 	!force_deactivate_action_objects &&
								m_unit.UnitType != UnitType.Tower &&
								m_unit.Owner == Main.BattleManager.Battle.PlayerActive;

		NGUITools.SetActive(m_object_actions_available, can_do_actions && m_unit.has_remaining_actions());

		// The previous indicator states are read before they are updated, so a change from
		// available to unavailable can be detected.
		bool can_already_attack = NGUITools.GetActive(m_object_can_attack);
		bool can_already_move = NGUITools.GetActive(m_object_can_move);

		// Attacking counts as available if the unit can attack in place or move and then attack.
		bool can_attack = 	can_do_actions &&
							(m_unit.can_attack() || m_unit.can_move_attack());

		bool can_move = 	can_do_actions &&
							m_unit.can_move();

		BattlePlayer owner = m_unit.Owner;
		// Only the local player's units play the removal particle and stop the hint tween when an
		// availability is lost.
		if(owner != null && owner.BattlePlayerType == BattlePlayerType.Local)
		{
			if(can_already_attack && !can_attack)
			{
				m_effect_availability_removed_attack.Play();
				UIHelper.stop_tween_and_reset(m_tween_ftue_attack);
			}
			if(can_already_move && !can_move)
			{
				m_effect_availability_removed_move.Play();
				UIHelper.stop_tween_and_reset(m_tween_ftue_move);
			}
		}

		NGUITools.SetActive(m_object_can_attack, can_attack);
		NGUITools.SetActive(m_object_can_move, can_move);
	}

	public void begin_pulse()
	{
		// Paired with end_pulse, which stops the pulse tween and resets it.
		UIHelper.play_tween(m_tween_pulse, true, true);
	}

	public void end_pulse()
	{
		UIHelper.stop_tween_and_reset(m_tween_pulse);
	}

	public void darken(bool active)
	{
		// Recording the flag first stops later refreshes from recolouring the labels while they
		// are darkened.
		m_is_darkened = active;

		if(m_widget_color != null)
		{
			// The colours the labels return to are recomputed from current stats (HP against max,
			// attack bonus against 0) before the tween plays.
			m_widget_color.set_original_color(m_label_hp, fetch_stat_label_color(m_unit.CurrentHP, m_unit.MaxHP));
			m_widget_color.set_original_color(m_label_attack_damage, fetch_stat_label_color(m_unit.AttackDamageBonus));
			m_widget_color.play_tween(active);
		}
	}

	public void refresh()
	{
		// Shorthand that lets the action indicators show when the unit state allows them.
		refresh(false);
	}

	protected virtual void refresh_hp()
	{
		if(m_unit == null)
		{
			return;
		}

		if(m_label_hp != null)
		{
			// HP is coloured against max HP: 12 of 10 gives the buff colour, 7 of 10 the debuff
			// colour and 10 of 10 white.
			set_stat_label_color(m_label_hp, m_unit.CurrentHP, m_unit.MaxHP);
			m_label_hp.text = m_unit.CurrentHP.ToString();
		}
	}

	//================================================================================
	// Callbacks
	//================================================================================

	private void show_flyoff<T>(int delta) where T : FlyoffTextUp
	{
		// Positive deltas get a plus sign and negative ones keep their own minus, so 3 becomes
		// "+3" and -5 becomes "-5".
		m_flyoff_options.Text = string.Format(delta < 0 ? "{0}" : "+{0}", delta);
		MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<T>(m_flyoff_options);

		// The HP label is refreshed through GameHelper.wait_to_call, not at the moment the flyoff
		// appears.
		GameHelper.wait_to_call(this, () => refresh_hp());
	}

	private IEnumerator move_coroutine(UnitActionMove action)
	{
		// A path needs at least two points to be animated.
		if(action.Path == null || action.Path.Count < 2)
		{
			yield break;
		}

		Vector3[] path = new Vector3[action.Path.Count];
		// Board positions become screen positions so the widget can be placed directly on the path
		// curve.
		path = action.Path.Select(x => get_screen_position(x)).ToArray();

		// Each frame the widget goes to the bezier point at the action's progress. The loop stops
		// once progress reaches 1, and the complete listener then snaps the widget to the final
		// tile.
		while(action.Progress < 1.0f)
		{
			yield return null;

			Vector3 pos;
			Vector3 direction;
			MathHelperTacticz.bezier_evaluate(path, action.Progress, out pos, out direction);
			m_transform.position = pos;
		}
	}

	/// <summary>
	/// Loops while the unit has effects, showing each one for m_status_effect_delay plus the length
	/// of the reveal tween. It plays the hide tween before switching, but only when there is more
	/// than one effect, so a single effect stays on screen with no tween replaying.
	/// </summary>
	private IEnumerator status_effect_coroutine()
	{
		while(m_unit != null && m_unit.StatusEffects.Count > 0)
		{
			// Wraps after the last effect, or after effects were removed so the list is shorter
			// than the index.
			if(m_status_effect_index >= m_unit.StatusEffects.Count)
			{
				m_status_effect_index = 0;
			}

			float delay = 0.0f;
			if(m_status_effect_current != m_unit.StatusEffects[m_status_effect_index])
			{
				// The status effect has changed since the last loop so update our displayed status and play the tween.
				m_status_effect_current = m_unit.StatusEffects[m_status_effect_index];
				m_icon_status_effect.change_sprite(StatusEffectHelper.SPRITE_NAMES[m_status_effect_current]);
				// The tween's returned duration is added to the hold time so the reveal finishes
				// before the hold is counted.
				delay = UIHelper.play_tween(m_tween_status_effect, false, true);
			}

			// Hold our current status effect on screen.
			yield return new WaitForSeconds(m_status_effect_delay + delay);

			if(m_unit.StatusEffects.Count > 1)
			{
				// If we have another status effect play our tween to prepare to change it.
				delay = UIHelper.play_tween(m_tween_status_effect, true, true);
				yield return new WaitForSeconds(delay);
			}

			// Check to make sure we're displaying the correct status effect (might have been removed).
			if(m_unit != null && 
				m_unit.StatusEffects.is_index_valid(m_status_effect_index) && 
				m_unit.StatusEffects[m_status_effect_index] == m_status_effect_current)
			{
				m_status_effect_index++;
			}
		}

		// Clearing these lets the add listener start a fresh cycle later.
		m_status_effect_current = StatusEffectType.Invalid;
		m_coroutine_status_effect = null;
	}

	private void on_battle_turn_begin_listener(Battle battle, BattleEventTurnBegin turn_begin_event)
	{
		refresh();
		refresh_hp();
	}

	private void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining)
	{
		// At turn end the action indicators are forced off for every unit.
		refresh(true);
	}

	private void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type)
	{
		refresh();
	}

	private void on_battle_tutorial_force_move_complete_listener(ForcedMove forced_move)
	{
		refresh();
	}

	private void on_battle_event_cancel_listener(BattleEventBase battle_event)
	{
		if(battle_event is UnitActionMove)
		{
			// A cancelled move returns the widget to the unit's board position after
			// move_coroutine may have moved it.
			snap_to_tile(m_unit.BoardPosition);
		}
		refresh();
		refresh_hp();
	}

	private void on_battle_event_flyoff_trigger_listener(BattleEventBase battle_event)
	{
		BattleEventTargeted targeted_event = battle_event as BattleEventTargeted;
		
		 if(targeted_event == null)
		{
			return;
		}
		
		// Only events aimed at this widget's unit produce flyoffs.
		if(m_unit == null || m_unit != targeted_event.Unit)
		{
			return;
		}

		if(targeted_event is BattleEventDamage)
		{
			BattleEventDamage damage = targeted_event as BattleEventDamage;
			// Zero damage shows no flyoff; other damage is negated, so 4 damage shows "-4", and
			// critical hits use their own flyoff type.
			if(damage.DamageAmount == 0)
			{
				return;
			}
			
			if(damage.IsCritical)
			{
				show_flyoff<FlyoffScreenTextCritical>(-damage.DamageAmount);
			}
			else
			{
				show_flyoff<FlyoffScreenTextDamage>(-damage.DamageAmount);
			}
		}
		else if(targeted_event is BattleEventHeal)
		{
			BattleEventHeal heal = targeted_event as BattleEventHeal;
			// A heal of 0 shows nothing; a heal of 3 shows "+3".
			if(heal.HealAmount != 0)
			{
				show_flyoff<FlyoffScreenTextHeal>(heal.HealAmount);
			}
		}
	}

	private void on_unit_action_begin_listener(UnitActionBase action)
	{
		if(m_unit == null || m_unit != action.Unit)
		{
			return;
		}

		// Any action by this unit hides the enemy name label.
		hide_unit_name();

		if(action is UnitActionMove)
		{
			StartCoroutine(move_coroutine(action as UnitActionMove));
		}
		else if(action is UnitActionSpawn)
		{
			// Spawns place the widget on the action's position at once, without animating.
			snap_to_tile(action.Position);
		}
	}

	private void on_unit_action_complete_listener(UnitActionBase action)
	{
		if(m_unit == null)
		{
			return;
		}

		// Returns when both sides match. This unit's own death and other units' non-death actions
		// are ignored, while this unit's other actions and other units' deaths cause a refresh.
		if((m_unit == action.Unit) == (action is UnitActionDie))
		{
			return;
		}

		if(action is UnitActionMove)
		{
			// Moves end with a snap to the unit's final tile, since the bezier loop may stop short
			// of the end point.
			snap_to_tile(m_unit.BoardPosition);
		}
		
		refresh();
	}

	private void on_unit_force_sychronize_listener(UnitBase unit)
	{
		if(m_unit != unit)
		{
			return;
		}

		// A forced sync repositions the widget and updates every label from current unit state.
		snap_to_tile(m_unit.BoardPosition);
		refresh();
		refresh_hp();
	}

	private void on_unit_select_listener(WorldObjectUnit world_object_unit)
	{
		// Any selection other than this unit hides the name.
		if(m_unit == null || m_unit != world_object_unit.Unit)
		{
			hide_unit_name();
			return;
		}
		
		// The name is only revealed for units owned by the enemy player.
		if(m_unit.Owner == null || m_unit.Owner.BattlePlayerType != BattlePlayerType.Enemy)
		{
			hide_unit_name();
			return;
		}

		// The reveal tween is skipped when the label is already visible, and hide_unit_name skips
		// its tween when the label is already fully transparent.
		if(m_label_name == null || m_label_name.alpha > 0.0f)
		{
			return;
		}

		UIHelper.play_tween(m_tween_name, true, true);
	}

	private void hide_unit_name()
	{
		if(m_label_name == null || m_label_name.alpha == 0.0f)
		{
			return;
		}
		
		UIHelper.play_tween(m_tween_name, false, false);
	}

	private void on_unit_deselect_listener()
	{
		hide_unit_name();
	}

	private void on_unit_status_effect_added_listener(UnitBase unit, StatusEffectType status_effect_type)
	{
		if(m_unit == null || m_unit != unit)
		{
			return;
		}

		NGUITools.SetActive(m_icon_status_effect, true);
		// A new cycle starts only if none is running, so adding a second effect joins the existing
		// cycle.
		if(m_coroutine_status_effect == null)
		{
			m_coroutine_status_effect = StartCoroutine(status_effect_coroutine());
		}
		refresh();
	}

	private void on_unit_status_effect_removed_listener(UnitBase unit, StatusEffectType status_effect_type)
	{
		if(m_unit == null || m_unit != unit)
		{
			return;
		}

		// If the removed effect is the one on screen, the cycle is restarted at once so the icon
		// moves on without waiting out the hold, or stops when no effects remain.
		if(m_coroutine_status_effect != null && m_status_effect_current == status_effect_type)
		{
			StopCoroutine(m_coroutine_status_effect);
			m_status_effect_current = StatusEffectType.Invalid;
			m_coroutine_status_effect = m_unit.StatusEffects.Count > 0 ? StartCoroutine(status_effect_coroutine()) : null;
		}

		if(m_unit.StatusEffects.Count == 0)
		{
			// With no effects left, the tween plays and the icon is deactivated once its duration
			// has passed.
			float delay = UIHelper.play_tween(m_tween_status_effect, true, true);
			GameHelper.wait_to_call(this, () => NGUITools.SetActive(m_icon_status_effect, false), delay);
		}
		refresh();
	}

	//================================================================================
	// Utility
	//================================================================================

	void set_stat_label_color(UILabel label, int current, int max = 0)
	{
		// While darkened the colours belong to the darken tween, so nothing is written.
		if(m_is_darkened)
		{
			return;
		}

		label.color = fetch_stat_label_color(current, max);
	}

	/// <summary>
	/// Compares current with max, using a default max of 0 so attack bonuses are judged by their
	/// sign alone.
	/// </summary>
	Color fetch_stat_label_color(int current, int max = 0)
	{
		Color color;
		if(current > max)
		{
			color = m_color_buff;
		}
		else if(current < max)
		{
			color = m_color_debuff;
		}
		else
		{
			color = Color.white;
		}

		return color;
	}

	///
	/// UnityEngine
	/// 
	private void OnEnable()
	{
		// The events are static, so each subscription here is matched by a removal in OnDisable;
		// otherwise disabled or pooled widgets would keep receiving them.
		Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
		Battle.on_battle_turn_end_event += on_battle_turn_end_listener;

		BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;
		BattleTutorial.on_battle_tutorial_force_move_complete_event += on_battle_tutorial_force_move_complete_listener;

		BattleEventBase.on_battle_event_cancel_event += on_battle_event_cancel_listener;
		BattleEventBase.on_battle_event_flyoff_trigger_event += on_battle_event_flyoff_trigger_listener;

		ScreenBattle.on_unit_deselect_event += on_unit_deselect_listener;
		ScreenBattle.on_unit_select_event += on_unit_select_listener;

		UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
		UnitActionBase.on_unit_action_complete_event += on_unit_action_complete_listener;

		UnitBase.on_unit_force_sychronize_event += on_unit_force_sychronize_listener;
		UnitBase.on_unit_status_effect_added_event += on_unit_status_effect_added_listener;
		UnitBase.on_unit_status_effect_removed_event += on_unit_status_effect_removed_listener;
	}

	private void OnDisable()
	{
		// Unity stops a behaviour's coroutines when its GameObject is deactivated, so the handle
		// is cleared to let a later add or remove start a new cycle.
		m_coroutine_status_effect = null;
		
		Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
		Battle.on_battle_turn_end_event -= on_battle_turn_end_listener;

		BattleTutorial.on_battle_tutorial_force_move_event -= on_battle_tutorial_force_move_listener;
		BattleTutorial.on_battle_tutorial_force_move_complete_event -= on_battle_tutorial_force_move_complete_listener;

		BattleEventBase.on_battle_event_cancel_event -= on_battle_event_cancel_listener;
		BattleEventBase.on_battle_event_flyoff_trigger_event -= on_battle_event_flyoff_trigger_listener;

		ScreenBattle.on_unit_deselect_event -= on_unit_deselect_listener;
		ScreenBattle.on_unit_select_event -= on_unit_select_listener;

		UnitActionBase.on_unit_action_begin_event -= on_unit_action_begin_listener;
		UnitActionBase.on_unit_action_complete_event -= on_unit_action_complete_listener;

		UnitBase.on_unit_force_sychronize_event -= on_unit_force_sychronize_listener;
		UnitBase.on_unit_status_effect_added_event -= on_unit_status_effect_added_listener;
		UnitBase.on_unit_status_effect_removed_event -= on_unit_status_effect_removed_listener;
	}

	protected override void Awake()
	{
		base.Awake();

		if(m_label_name != null)
		{
			// The name tween sits on the name label's GameObject; it stays null when there is no
			// name label.
			m_tween_name = m_label_name.GetComponent<UITweener>();
		}

		// Optional component; when it is absent, darken changes only the flag.
		m_widget_color = GetComponent<UIWidgetColor>();

		// The particle objects are activated here so that the Play calls in refresh act on active
		// objects.
		NGUITools.SetActive(m_effect_availability_removed_attack, true);
		NGUITools.SetActive(m_effect_availability_removed_move, true);
	}
}
