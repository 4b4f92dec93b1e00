using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
///   Controls the Mulligan widget used in the battle UI. The mulligan is the first step of a battle where the
/// player can get rid of an unwanted card for a new one.
/// </summary>
public class WidgetMulligan : MonoBehaviour {
  const float SHOW_TIMER_AT = 16f;

  /// <summary>
  ///   Sent when the player selects or deselects a card during the mulligan step.
  /// </summary>
  public static event Action<WidgetCardExternalBase, bool> on_mulligan_card_select_event;

  /// <summary>
  ///   Sent when the mulligan step ends, broadcasting the new hand.
  /// </summary>
  public static event Action<List<WidgetCardExternalBase>, WidgetCardBase> on_mulligan_dismiss_event;

  /// <summary>
  ///   Sent by the mulligan widget when it receives the end of show event.
  /// </summary>
  public static event Action on_mulligan_show_event;

  /// <summary>
  ///   Sent when the mulligan timer is critical, so that some sfx or vfx can be played.
  /// </summary>
  public static event Action on_mulligan_timer_critical_event;

  /// <summary>
  ///   The transform of the anchor assigned to the expanded card on long press.
  /// </summary>
  [SerializeField]
  Transform m_anchor_expanded_card;

  /// <summary>
  ///   The size of the cards while displayed as part of the hand.
  /// </summary>
  [SerializeField]
  Vector3 m_card_size = new Vector3(0.55f, 0.55f, 0.55f);

  /// <summary>
  ///   The size of the cards when expanded, regardless of context.
  /// </summary>
  [SerializeField]
  Vector3 m_card_size_expanded = new Vector3(1.0f, 1.0f, 1.0f);

  /// <summary>
  ///   The GameObject for the confirm button.
  /// </summary>
  [SerializeField]
  GameObject m_button_confirm;

  /// <summary>
  ///   The time out label changes to this color when the mulligan is almost over.
  /// </summary>
  [SerializeField]
  Color m_color_time_out_critical;

  /// <summary>
  ///   The time out label normal color.
  /// </summary>
  [SerializeField]
  Color m_color_time_out_default;

  /// <summary>
  ///   An array with the MulliganCardSlot objects for holding the widgets currently displayed in the hand.
  /// </summary>
  [SerializeField]
  MulliganCardSlot[] m_card_slots;

  /// <summary>
  ///   The interval between two ellipsis steps while the mulligan widget is waiting for the opponent to finish.
  /// </summary>
  [SerializeField]
  float m_ellipse_interval = 0.3f;

  /// <summary>
  ///   The list of strings to set on the waiting label while it is waiting for the opponent.
  /// </summary>
  [SerializeField]
  string[] m_ellipses;

  /// <summary>
  ///   The label with the description for the mulligan.
  /// </summary>
  [SerializeField]
  UILabel m_label_mulligan;

  /// <summary>
  ///   The label with the timer for the mulligan.
  /// </summary>
  [SerializeField]
  UILabel m_label_time_out;

  /// <summary>
  ///   The label displayed when waiting for the opponent.
  /// </summary>
  [SerializeField]
  UILabel m_label_waiting;

  /// <summary>
  ///   The mana coin GameObject, displayed only when the local player has the mana coin.
  /// </summary>
  [SerializeField]
  GameObject m_mana_coin;

  /// <summary>
  ///   The anchor for the mana coin card.
  /// </summary>
  [SerializeField]
  Transform m_mana_coin_anchor;

  /// <summary>
  ///   A GameObject to enable while the timer is over.
  /// </summary>
  [SerializeField]
  GameObject m_background_time_out;

  /// <summary>
  ///   An array of PlaySoundData to cycle on each mulligan step.
  /// </summary>
  [SerializeField]
  PlaySoundData[] m_play_sound_data;

  /// <summary>
  ///   The sfx to play when the mulligan timer is near the end.
  /// </summary>
  [SerializeField]
  PlaySoundData m_play_sound_timer_heartbeat;

  /// <summary>
  ///   The time out critical level. At this point the timer starts being red, tweens are played and a heartbeat
  /// sfx starts playing.
  /// </summary>
  [SerializeField]
  float m_time_out_critical_threshold = 11f;

  /// <summary>
  ///   The time out critical level for the heartbeat sfx.
  /// </summary>
  [SerializeField]
  float m_time_out_heartbeat_threshold = 6f;

  /// <summary>
  ///   The animation curve to evaluate the position of the cards while moving towards the hand.
  /// </summary>
  [SerializeField]
  AnimationCurve m_transition_to_hand_tween_position_curve;

  /// <summary>
  ///   The animation curve to evaluate the scale of the cards while moving towards the hand.
  /// </summary>
  [SerializeField]
  AnimationCurve m_transition_to_hand_tween_scale_curve;

  /// <summary>
  ///   The size of the cards while moving towards the hand. This size is also the size of cards in the player's hand.
  /// </summary>
  [SerializeField]
  Vector3 m_transition_to_hand_card_size = new Vector3(0.37f, 0.37f, 0.37f);

  /// <summary>
  ///   The transform to parent the mana coin card when it moves towards the hand.
  /// </summary>
  [SerializeField]
  Transform m_transition_to_hand_mana_coin_targets;

  /// <summary>
  ///   The tween controller to play the player's first turn message when moving towards the hand.
  /// </summary>
  [SerializeField]
  TweenController m_transition_to_hand_first_turn_tween_controller;

  /// <summary>
  ///   The tween controller to play the player's second turn message when moving towards the hand.
  /// </summary>
  [SerializeField]
  TweenController m_transition_to_hand_second_turn_tween_controller;

  /// <summary>
  ///   The delay before starting any tween while the cards move towards the hand.
  /// </summary>
  [SerializeField]
  float m_transition_to_hand_delay = 1f;

  /// <summary>
  ///   The duration of the move towards the hand.
  /// </summary>
  [SerializeField]
  float m_transition_to_hand_duration = 1f;

  /// <summary>
  ///   The delay to delay before activating the fx objects for the cards being replaced.
  /// </summary>
  [SerializeField]
  float m_transition_to_hand_replace_fx_delay = 1.5f;

  /// <summary>
  ///   The list of in-game objects to be parent the mulligan widgets to.
  /// </summary>
  [SerializeField]
  Transform[] m_transition_to_hand_tween_targets;

  /// <summary>
  ///   The controller of the tween to play when showing the mulligan widget.
  /// </summary>
  [SerializeField]
  TweenController m_tween_controller_on_show;

  /// <summary>
  ///   The list of tweens to play after the mulligan is triggered while too many cards are selected.
  /// </summary>
  [SerializeField]
  UITweener[] m_tweens_on_too_many_mulligans;

  /// <summary>
  ///   The battle instance.
  /// </summary>
  Battle m_battle;

  /// <summary>
  ///   The widget card for the mana coin card.
  /// </summary>
  WidgetCardBase m_card_mana_coin;

  /// <summary>
  ///   Direction used to determine whether a card is in view for the mulligan replace.
  /// </summary>
  Vector3 m_forward = Vector3.zero;

  /// <summary>
  ///   The local BattlePlayer instance.
  /// </summary>
  BattlePlayer m_local_player;

  /// <summary>
  ///   True while waiting for the opponent to complete the mulligan step.
  /// </summary>
  bool m_is_waiting_for_opponent = true;

  /// <summary>
  ///   True when the mulligan step is confirmed and it is transitioning towards the hand.
  /// </summary>
  bool m_transition_to_hand_started;

  /// <summary>
  ///   A collection with the tween components on the time out label.
  /// </summary>
  UITweener[] m_time_out_tweens;

  /// <summary>
  ///   The coroutine reference for the timer on the UI.
  /// </summary>
  Coroutine m_timer_coroutine;

  /// <summary>
  ///   True when the mulligan show is completed and the widget is active for input.
  /// </summary>
  bool m_show_complete;

  /// <summary>
  ///   A collection with the tweens on the game object to enable when the timer is over.
  /// </summary>
  UITweener[] m_background_time_out_tweens;

  /// <summary>
  ///   The time out wait instruction used to tick the countdown on the UI.
  /// </summary>
  WaitForSeconds m_wait_time_out;

  /// <summary>
  ///   The wait instruction used to regulate the dots count in the waiting for opponent message.
  /// </summary>
  WaitForSeconds m_wait_ellipse_interval;

  /// <summary>
  ///   The wait instruction used to delay the card movement towards the hand.
  /// </summary>
  WaitForSeconds m_wait_transition_to_hand;

  /// <summary>
  ///   The wait instruction used to delay the activation of fx objects for the replaced cards.
  /// </summary>
  WaitForSeconds m_wait_transition_to_hand_replace_fx;

  /// <summary>
  ///   The NumCardsSelected property represents how many cards the user has selected for a given
  /// mulligan step.
  /// </summary>
  public int NumCardsSelected { get; private set; }

  /// <summary>
  ///   The IsWaitingForOpponent property represents whether this instance is waiting for the opponent to
  /// complete the mulligan step.
  /// </summary>
  public bool IsWaitingForOpponent {
    get {
      return m_is_waiting_for_opponent;
    }
    set {
      if (!value) {
        // This should reset the UI.
        NGUITools.SetActive(m_label_time_out, false);
        NGUITools.SetActive(m_label_waiting, false);
      }

      m_is_waiting_for_opponent = value;
    }
  }

  /// <summary>
  ///   The TransformButtonConfirm property represents the transform of the confirmation button. It is used by
  /// the slide mulligan handler to determine where to drop cards as a only input during mulligan.
  /// </summary>
  public Transform TransformButtonConfirm {
    get {
      return m_button_confirm.transform;
    }
  }

  /// <summary>
  ///   Populates the mulligan widget and sets it visible.
  /// </summary>
  /// <param name="battle">The battle instance with useful information for the mulligan widget.</param>
  public void show(Battle battle) {
    if (battle == null || gameObject.activeSelf) {
      return;
    }

    m_battle = battle;
    m_local_player = battle.get_player(BattlePlayerType.Local);
    m_transition_to_hand_started = false;

    populate(m_local_player);

    bool real_mulligan = m_battle.NumMulliganCards > 0;

    m_tween_controller_on_show.reset();
    m_transition_to_hand_first_turn_tween_controller.reset();
    m_transition_to_hand_second_turn_tween_controller.reset();

    IsWaitingForOpponent = true;
    m_show_complete = false;

    if (real_mulligan) {
      if (m_battle.NumMulliganCards == 1) {
        m_label_mulligan.text = Localization.Get("PHRASE_MULLIGAN_DESCRIPTION_SINGULAR");
      } else {
        m_label_mulligan.text = Localization.Format("PHRASE_MULLIGAN_DESCRIPTION_PLURAL", m_battle.NumMulliganCards);
      }
    }

    m_label_waiting.text = Localization.Format("PHRASE_WAITING_FOR_OPPONENT", string.Empty);

    NGUITools.SetActive(m_label_waiting, false);
    NGUITools.SetActive(m_label_mulligan, real_mulligan);
    NGUITools.SetActive(gameObject, true);
    NGUITools.SetActive(m_transition_to_hand_first_turn_tween_controller, !m_local_player.HasManaCoin);
    NGUITools.SetActive(m_transition_to_hand_second_turn_tween_controller, m_local_player.HasManaCoin);
    NGUITools.SetActive(m_mana_coin, m_local_player.HasManaCoin);
    NGUITools.SetActive(m_background_time_out, false);
    NGUITools.reset_tweens(m_background_time_out_tweens);

    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_data, 1f);

    var battle_tutorial = m_battle as BattleTutorial;
    show_confirm_button(battle_tutorial == null
      || battle_tutorial.TutorialMode == BattleTutorialMode.Freeplay && real_mulligan);

    m_tween_controller_on_show.play(0);
  }

  /// <summary>
  ///   Dismisses the mulligan widget interaction if it's not already dismissed.
  /// </summary>
  public void dismiss() {
    if (!gameObject.activeSelf) {
      return;
    }

    if (m_card_mana_coin != null) {
      m_card_mana_coin.return_to_pool();
    }

    for (int i = 0; i < m_card_slots.Length; ++i) {
      m_card_slots[i].WidgetCard.return_to_pool();
      m_card_slots[i].WidgetCard = null;
    }

    if (m_timer_coroutine != null) {
      StopCoroutine(m_timer_coroutine);
    }

    NGUITools.SetActive(m_label_time_out, false);
    NGUITools.SetActive(gameObject, false);
  }

  /// <summary>
  ///   Switches the activation state of the confirmation button.
  /// </summary>
  /// <param name="show">True if the button should show, False if it should hide.</param>
  public void show_confirm_button(bool show) {
    NGUITools.SetActive(m_button_confirm, show);
  }

  /// <summary>
  ///   Returns the transform of the slot meant to hold the provided card.
  /// </summary>
  /// <returns>The transform of the slot holding the provided card.</returns>
  /// <param name="card">The card whose slot to return.</param>
  public Transform get_card_anchor(CardReferenceBase card) {
    MulliganCardSlot slot = Array.Find(m_card_slots, x => x.WidgetCard != null && x.WidgetCard.CardReference == card);
    return slot != null ? slot.Anchor : null;
  }

  /// <summary>
  ///   Sets a countdown to the second expected from the server.
  /// </summary>
  /// <param name="time_out">The time, in seconds, the cowntdown should be set to.</param>
  public void set_timeout(double time_out) {
    if (m_timer_coroutine != null) {
      StopCoroutine(m_timer_coroutine);
    }

    m_timer_coroutine = StartCoroutine(time_out_coroutine(time_out));
  }

  /// <summary>
  ///   Prepares the mulligan widget to be moved towards the hand and to be dismissed after the server
  /// response. The parameter indicates whether the transition is due to a timer out.
  /// </summary>
  /// <param name="timed_out">True when the mulligan step is over because of a timer out.</param>
  public void mulligan_to_hand(bool timed_out) {
    if (m_transition_to_hand_started) {
      return;
    }

    if (timed_out) {
      if (m_timer_coroutine != null) {
        StopCoroutine(m_timer_coroutine);
      }

      // Reset the UI.
      NGUITools.SetActive(m_label_time_out, false);
      NGUITools.SetActive(m_button_confirm, false);
    }

    StartCoroutine(mulligan_to_hand_coroutine());
  }

  /// <summary>
  ///   Reponds to the confirmation button being clicked.
  /// </summary>
  public void on_confirm_clicked() {
    NGUITools.SetActive(m_button_confirm, false);
    NGUITools.SetActive(m_label_time_out, false);

    for (int i = 0; i < m_card_slots.Length; ++i) {
      m_card_slots[i].WidgetCard.ColliderEnabled = false;
    }

    List<CardReferenceBase> card_references = m_card_slots
        .Where(x => x.IsSelected)
        .Select(x => x.WidgetCard.CardReference)
        .ToList();

    m_battle.mulligan(card_references);
  }

  /// <summary>
  ///   Receives the animation event to be used as a callback on the animation that moves the cards
  /// into position.
  /// </summary>
  public void on_show_complete_receiver() {
    for (int i = 0; i < m_card_slots.Length; ++i) {
      m_card_slots[i].WidgetCard.ColliderEnabled = true;
    }

    m_show_complete = true;

    if (on_mulligan_show_event != null) {
      on_mulligan_show_event();
    }
  }

  /// <summary>
  ///   Called when the time out begins.
  /// </summary>
  public IEnumerator on_time_out_begin() {
    if (m_battle is BattleTutorial) {
      yield break;
    }

    Choreography.Options options = new Choreography.Options();
    options.Text = Localization.Get("PHRASE_MULLIGAN_TIME_UP");

    MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenTextMulliganTimer>(options);

    NGUITools.SetActive(m_background_time_out, true);
    NGUITools.play_tweens(m_background_time_out_tweens);

    yield return m_wait_time_out;
  }

  /// <summary>
  ///   Called when the time out ends.
  /// </summary>
  public void on_time_out_end() {
    IsWaitingForOpponent = false;

    if (!(m_battle is BattleTutorial)) {
      NGUITools.play_tweens(m_background_time_out_tweens, false);
    }

    mulligan_to_hand(true);
  }

  /// <summary>
  ///   Tries to set the glow on the card at index 0.
  /// </summary>
  public void try_set_glow_0() {
    try_set_glow(0);
  }

  /// <summary>
  ///   Tries to set the glow on the card at index 1.
  /// </summary>
  public void try_set_glow_1() {
    try_set_glow(1);
  }

  /// <summary>
  ///   Tries to set the glow on the card at index 2.
  /// </summary>
  public void try_set_glow_2() {
    try_set_glow(2);
  }

  /// <summary>
  ///   Tries to set the glow on the card at index 3.
  /// </summary>
  public void try_set_glow_3() {
    try_set_glow(3);
  }

  /// <summary>
  ///   Coroutine to replace a card, hiding its details and enabling its replace tween.
  ///   Once the card anchor faces forward again, the card details are shown again.
  /// </summary>
  /// <returns>The coroutine enumerator.</returns>
  /// <param name="slot">The mulligan card slot holding the card to replace.</param>
  IEnumerator replace_coroutine(MulliganCardSlot slot) {
    slot.WidgetCard.IsDetailed = false;
    slot.TweenReplace.enabled = true;

    while (true) {
      float dot = Vector3.Dot(slot.Anchor.forward, m_forward);
      if (dot > 0f) {
        break;
      }

      yield return null;
    }

    slot.WidgetCard.IsDetailed = true;
  }

  /// <summary>
  ///   Coroutine to track the progress of the mulligan timer and update the UI.
  /// </summary>
  /// <param name="time_out">The time remaining for the local player to choose replacements for the hand.</param>
  /// <returns>The coroutine enumerator.</returns>
  IEnumerator time_out_coroutine(double time_out) {
    bool is_real_mulligan = m_battle.NumMulliganCards > 0 && !(m_battle is BattleTutorial);
    bool is_critical = false;

    UIHelper.reset_tweens(m_time_out_tweens);

    m_label_time_out.color = m_color_time_out_default;

    double mulligan_end_time = Time.realtimeSinceStartup + time_out;

    while (time_out > 0.0) {
      time_out = mulligan_end_time - Time.realtimeSinceStartup;

      NGUITools.SetActive(m_label_time_out, is_real_mulligan && time_out < SHOW_TIMER_AT);

      if (is_real_mulligan) {
        string time_remaining_text_before_update = m_label_time_out.text;

        m_label_time_out.text = StringDefinitions.build_timer(time_out);

        bool time_remaining_text_changed = time_remaining_text_before_update != m_label_time_out.text;

        if (time_out <= m_time_out_critical_threshold) {
          if (!is_critical) {
            is_critical = true;

            m_label_time_out.color = m_color_time_out_critical;

            UIHelper.play_tweens(m_time_out_tweens, true);
          }

          if (time_remaining_text_changed && on_mulligan_timer_critical_event != null) {
            on_mulligan_timer_critical_event();
          }
        }

        if (time_remaining_text_changed && time_out <= m_time_out_heartbeat_threshold) {
          MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_timer_heartbeat);
        }
      }

      yield return UIManager.WAIT_FOR_TIMER_PRECISE;
    }
  }

  /// <summary>
  ///   Coroutine to animate the waiting for opponent message.
  /// </summary>
  /// <returns>The coroutine enumerator.</returns>
  IEnumerator waiting_coroutine() {
    if (!IsWaitingForOpponent) {
      yield break;
    }

    NGUITools.SetActive(m_label_waiting, true);

    for (int count = 0; ; ) {
      // Keep cycling the array of ellipsis.
      m_label_waiting.text = Localization.Format("PHRASE_WAITING_FOR_OPPONENT", m_ellipses[count++ % m_ellipses.Length]);

      yield return m_wait_ellipse_interval;
    }
  }

  /// <summary>
  ///   Coroutine to prepare the widget cards for their transition to the hand. Also, it unparents the cards
  /// and animates them to their final destination using tweens.
  /// </summary>
  /// <returns>The coroutine enumerator.</returns>
  IEnumerator mulligan_to_hand_coroutine() {
    m_transition_to_hand_started = true;

    NGUITools.SetActive(m_button_confirm, false);
    NGUITools.SetActive(m_label_mulligan, false);

    List<MulliganCardSlot> old_cards = new List<MulliganCardSlot>(m_card_slots);
    List<CardReferenceBase> new_cards = new List<CardReferenceBase>();

    for (int i = 0; i < m_local_player.Hand.Count; ++i) {
      MulliganCardSlot existing_card = m_card_slots.FirstOrDefault(x => x.WidgetCard.CardReference == m_local_player.Hand[i]);

      if (existing_card != null) {
        old_cards.Remove(existing_card);
      } else {
        new_cards.Add(m_local_player.Hand[i]);
      }
    }

    Vector3[] original_positions = new Vector3[m_card_slots.Length];
    Vector3[] original_scales = new Vector3[m_card_slots.Length];

    for (int i = 0; i < m_card_slots.Length; ++i) {
      original_positions[i] = m_card_slots[i].WidgetCard.Position;
      original_scales[i] = m_card_slots[i].WidgetCard.LocalScale;

      m_card_slots[i].set_selection(false);
      m_card_slots[i].WidgetCard.set_glow(false);
    }

    NumCardsSelected = 0;

    for (int i = 0; i < old_cards.Count; ++i) {
      MulliganCardSlot old_card = old_cards[i];

      old_card.WidgetCard.return_to_pool();
      old_card.FxReplace.SetActive(true);
    }

    for (int i = 0; i < m_card_slots.Length; ++i) {
      if (m_card_slots[i].WidgetCard.IsExpanded) {
        yield return m_card_slots[i].WidgetCard.shrink(m_card_size, CardExpandSource.LongPressCard);
      }
    }

    if (old_cards.Count > 0) {
      yield return m_wait_transition_to_hand_replace_fx;
    }

    for (int i = 0; i < old_cards.Count; ++i) {
      MulliganCardSlot new_card = old_cards[i];
      new_card.WidgetCard = WidgetCardExternalBase.create(new_cards[i], old_cards[i].Anchor);

      new_card.WidgetCard.IsBattleCard = true;
      new_card.WidgetCard.ColliderEnabled = false;
      new_card.WidgetCard.LocalScale = m_card_size;

      new_card.Anchor.localRotation = Quaternion.Euler(m_card_slots[i].Anchor.GetComponent<TweenRotation>().from);

      StartCoroutine(replace_coroutine(new_card));
    }

    if (old_cards.Count > 0) {
      yield return m_wait_transition_to_hand;
    }

    StartCoroutine(waiting_coroutine());

    while (IsWaitingForOpponent) {
      yield return null;
    }

    float player_turn_tween_duration = 0f;

    if (m_local_player.HasManaCoin) {
      player_turn_tween_duration = m_transition_to_hand_second_turn_tween_controller.play(0);
    } else {
      player_turn_tween_duration = m_transition_to_hand_first_turn_tween_controller.play(0);
    }

    float complete_duration = player_turn_tween_duration > m_transition_to_hand_duration
      ? player_turn_tween_duration
      : m_transition_to_hand_duration;

    this.wait_to_call(on_mulligan_to_hand_complete, complete_duration);

    float transition_time = 0f;
    while (transition_time < m_transition_to_hand_duration) {
      transition_time += Time.deltaTime;

      float t = Mathf.Min(transition_time / m_transition_to_hand_duration, 1f);

      for (int i = 0; i < m_card_slots.Length; ++i) {
        m_card_slots[i].WidgetCard.Position = Vector3.Lerp(
          original_positions[i],
          m_transition_to_hand_tween_targets[i].position,
          m_transition_to_hand_tween_position_curve.Evaluate(t));

        m_card_slots[i].WidgetCard.LocalScale = Vector3.Lerp(
          original_scales[i],
          m_transition_to_hand_card_size,
          m_transition_to_hand_tween_scale_curve.Evaluate(t));
      }

      yield return GameHelper.WAIT_FOR_END_OF_FRAME;
    }
  }

  /// <summary>
  ///   Reparents the card widgets back to the hand, updates their states and dismisses this instance.
  /// </summary>
  void on_mulligan_to_hand_complete() {
    if (m_card_mana_coin != null) {
      UIHelper.reparent(m_card_mana_coin, m_transition_to_hand_mana_coin_targets, false);
    }

    List<WidgetCardExternalBase> card_widgets = new List<WidgetCardExternalBase>(m_card_slots.Length);

    for (int i = 0; i < m_card_slots.Length; ++i) {
      MulliganCardSlot card_slot = m_card_slots[i];

      card_widgets.Add(card_slot.WidgetCard);

      UIHelper.reparent(card_slot.WidgetCard, m_transition_to_hand_tween_targets[i], true);
      card_slot.WidgetCard.LocalScale = m_transition_to_hand_card_size;
      card_slot.WidgetCard.IsDetailed = false;
      card_slot.WidgetCard = null;

      card_slot.TweenReplace.enabled = false;
    }

    if (on_mulligan_dismiss_event != null) {
      on_mulligan_dismiss_event(card_widgets, m_card_mana_coin);
    }

    NGUITools.SetActive(gameObject, false);
  }

  /// <summary>
  ///   Populates the local variables with data from the BattlePlayer instance.
  /// </summary>
  /// <param name="player">A BattlePlayer instance.</param>
  void populate(BattlePlayer player) {
    if (player == null) {
      return;
    }

    m_card_mana_coin = null;

    if (m_local_player.HasManaCoin) {
      m_card_mana_coin = WidgetCardManaCoin.create(Main.PlayerProfileManager.LocalProfile.CoinHP, m_mana_coin_anchor);
      m_card_mana_coin.IsBattleCard = true;
      m_card_mana_coin.ColliderEnabled = false;
    }

    if (player.Hand.Count != m_card_slots.Length) {
      return;
    }

    NumCardsSelected = 0;

    for (int i = 0; i < m_card_slots.Length; ++i) {
      MulliganCardSlot card_slot = m_card_slots[i];

      card_slot.WidgetCard = WidgetCardExternalBase.create(player.Hand[i], m_card_slots[i].Anchor);

      card_slot.WidgetCard.IsBattleCard = true;
      card_slot.WidgetCard.ColliderEnabled = false;
      card_slot.WidgetCard.LocalScale = m_card_size;

      card_slot.Anchor.localRotation = Quaternion.Euler(m_card_slots[i].Anchor.GetComponent<TweenRotation>().from);

      card_slot.set_selection(false);
      card_slot.WidgetCard.set_glow(false);
      card_slot.TweenReplace.enabled = false;
      card_slot.FxReplace.SetActive(false);
    }
  }

  /// <summary>
  ///   Expands a card on an input long press.
  /// </summary>
  /// <param name="card">The card being long pressed.</param>
  void on_card_press_long_listener(WidgetCardBase card) {
    MulliganCardSlot slot = null;
    for (int i = 0; i < m_card_slots.Length; ++i) {
      MulliganCardSlot s = m_card_slots[i];
      if (s.WidgetCard.IsExpanded) {
        s.WidgetCard.shrink(m_card_size, CardExpandSource.LongPressCard);
      }

      if (s.WidgetCard == card) {
        slot = s;
      }
    }

    if (!card.IsExpanded) {
      slot.hide();
      card.expand(m_card_size_expanded, m_anchor_expanded_card, CardExpandSource.LongPressCard);
    }
  }

  /// <summary>
  ///   Selects a card on input press. Then it checks for the success criteria on whether the card
  /// can be selected.
  /// </summary>
  /// <param name="card">The card being pressed.</param>
  /// <param name="is_pressed">True if the card should be expanded, False if it should shrink.</param>
  void on_card_press_listener(WidgetCardBase card, bool is_pressed) {
    if (!m_show_complete) {
      return;
    }

    // Only trigger toggle on release, not on press.
    if (is_pressed) {
      return;
    }

    if (m_transition_to_hand_started) {
      return;
    }

    MulliganCardSlot slot = m_card_slots.FirstOrDefault(x => x.WidgetCard == card);

    if (card.IsExpanded) {
      slot.unhide();

      card.shrink(m_card_size, CardExpandSource.LongPressCard);

      return;
    }

    WidgetCardExternalBase card_to_toggle = card as WidgetCardExternalBase;

    if (card_to_toggle == null) {
      return;
    }

    // A standard mulligan usually has more than 0 cards.
    bool real_mulligan = m_battle.NumMulliganCards > 0;

    // If it's not a standard mulligan, check whether it's a tutorial. It can still be a forced move, though.
    if (!real_mulligan && m_battle.ForcedMove == null && m_battle is BattleTutorial) {
      return;
    }

    // A mulligan with forced move has always 1 card and 1 move.
    if (m_battle.ForcedMove != null) {
      // Do not accept if the move type is not mulligan.
      if (m_battle.ForcedMove.MoveType != ForcedMoveType.Mulligan) {
        return;
      }

      // Do not accept if the card is already selected.
      if (slot.IsSelected) {
        return;
      }

      // Do not accept if any card is already selected.
      if (NumCardsSelected >= 1) {
        return;
      }

      // Do not accept if the card is not the required card.
      if (m_battle.ForcedMove.Card != card_to_toggle.CardReference) {
        return;
      }
    }

    if (slot.IsSelected) {
      slot.set_selection(false);
      NumCardsSelected--;
      if (on_mulligan_card_select_event != null) {
        on_mulligan_card_select_event(card_to_toggle, false);
      }
    } else if (NumCardsSelected >= m_battle.NumMulliganCards) {
      UIHelper.play_tweens(m_tweens_on_too_many_mulligans, true, true);
    } else {
      slot.set_selection(true);
      NumCardsSelected++;
      if (on_mulligan_card_select_event != null) {
        on_mulligan_card_select_event(card_to_toggle, true);
      }
    }
  }

  /// <summary>
  ///   Prepares to dismiss this instance if the battle has ended.
  /// </summary>
  /// <param name="battle">The battle instance that was ended.</param>
  void on_battle_quit_listener(Battle battle, BattleQuitSource source) {
    dismiss();
  }

  /// <summary>
  ///   Tries to set the glow on the card at the provided index.
  /// </summary>
  /// <param name="card_index">The index of the card that needs to get the glow.</param>
  void try_set_glow(int card_index) {
    if (0 <= card_index && card_index < m_card_slots.Length) {
      m_card_slots[card_index].WidgetCard.set_glow(m_battle.NumMulliganCards > 0);
    }
  }

  /// <summary>
  ///   Registers event listeners.
  /// </summary>
  void OnEnable() {
    Battle.on_battle_quit_event += on_battle_quit_listener;
    WidgetCardBase.on_card_press_event += on_card_press_listener;
    WidgetCardBase.on_card_press_long_event += on_card_press_long_listener;
  }

  /// <summary>
  ///   Unregisters event listeners.
  /// </summary>
  void OnDisable() {
    Battle.on_battle_quit_event -= on_battle_quit_listener;
    WidgetCardBase.on_card_press_event -= on_card_press_listener;
    WidgetCardBase.on_card_press_long_event -= on_card_press_long_listener;
  }

  /// <summary>
  ///   Sets instance references to local variables.
  /// </summary>
  void Awake() {
    m_time_out_tweens = m_label_time_out.GetComponents<UITweener>();
    m_background_time_out_tweens = m_background_time_out.GetComponents<UITweener>();
    m_wait_time_out = new WaitForSeconds(MonoBehaviourSingleton<FlyoffManager>.Instance.get_flyoff_duration<FlyoffScreenTextMulliganTimer>(1));
    m_wait_ellipse_interval = new WaitForSeconds(m_ellipse_interval);
    m_wait_transition_to_hand = new WaitForSeconds(m_transition_to_hand_delay);
    m_wait_transition_to_hand_replace_fx = new WaitForSeconds(m_transition_to_hand_replace_fx_delay);

    m_forward = transform.forward;
  }

  [Serializable]
  class MulliganCardSlot {
    /// <summary>
    ///   The anchor for the card to be displayed at.
    /// </summary>
    [SerializeField]
    Transform m_anchor;

    /// <summary>
    ///   The tween controller to use when playing a replace transition.
    /// </summary>
    [SerializeField]
    TweenController m_tween_replace;

    /// <summary>
    ///   The tween to hide the slot.
    /// </summary>
    [SerializeField]
    UITweener m_tween_hide;

    /// <summary>
    ///   The fx object to play when the card is replaced.
    /// </summary>
    [SerializeField]
    GameObject m_fx_replace;

    /// <summary>
    ///   A colllection of GameObjects to toggle when the selection state changes.
    /// </summary>
    [SerializeField]
    GameObject[] m_game_objects_selected;

    /// <summary>
    ///   The WidgetCard property holds a card meant to be displayed in the mulligan widget.
    /// </summary>
    public WidgetCardExternalBase WidgetCard { get; set; }

    /// <summary>
    ///   The IsSelected property represents whether the card in this slot is selected for a mulligan.
    /// </summary>
    public bool IsSelected { get; private set; }

    /// <summary>
    ///   The Anchor property returns the transform reference to this slot anchor.
    /// </summary>
    public Transform Anchor {
      get {
        return m_anchor;
      }
    }

    /// <summary>
    ///   The TweenReplace property returns the tween controller to use when this card is re-instanciated in
    /// its slot.
    /// </summary>
    public TweenController TweenReplace {
      get {
        return m_tween_replace;
      }
    }

    /// <summary>
    ///   The FxReplace property returns the GameObject to activate when the card is replaced.
    /// </summary>
    public GameObject FxReplace {
      get {
        return m_fx_replace;
      }
    }

    /// <summary>
    ///   Plays the hide tween forward when a card is expanded on user input.
    /// </summary>
    public void hide() {
      UIHelper.play_tween(m_tween_hide, true, false);
    }

    /// <summary>
    ///   Plays the hide tween backwards when a card is unexpanded on user input.
    /// </summary>
    public void unhide() {
      UIHelper.play_tween(m_tween_hide, false, false);
    }

    /// <summary>
    ///   Toggles the card glow and activates the GameObjects according to the current state of the
    /// local IsSelected boolean.
    /// </summary>
    public void set_selection(bool active) {
      IsSelected = active;
      WidgetCard.set_glow(!active);
      NGUITools.SetActive(m_game_objects_selected, active);
    }
  }
}
