/*
 * Runs the opening battle tutorial. Showing it darkens the battle camera, spawns a light effect
 * and shows a logo. intro_coroutine then waits until the intro delay has passed and a battle (or
 * the sandbox) is running, creates the chest widget and shows step 0 of m_steps. Each completed
 * step advances m_current_step, and running past the end of the array completes the tutorial. The
 * public methods drive the chest animation and the card widgets.
 * m_transition_card_to_hand_coroutine is shared by the card-to-hand coroutine and
 * on_step_complete, so advancing waits while a card is still moving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*
 * What you will need:
 * - Animaitons
 *      - Must have start and end times terminated with a zero key value.
 * - Play Music Data
 */
public class TutorialBattleIntro : TutorialBase
{
#pragma warning disable 0649 // Referenced below in the inspector.
    /// <summary>
    /// Base ID of the card placed on the center fan anchor; show_cards skips it in the deck list
    /// and looks its definition up by this key.
    /// </summary>
    [Tooltip("Format: 'U1234'")]
    [SerializeField]
    string m_card_fan_center_card = "U1001";

    /// <summary>
    /// Uniform scale given to every card widget that show_cards and sandbox_show_cards create.
    /// </summary>
    [SerializeField]
    float m_card_scale = 1.0f;

    /// <summary>
    /// Elapsed time is divided by this to sample both card-to-hand curves, e.g. 1s into a 2s
    /// duration evaluates them at 0.5.
    /// </summary>
    [Tooltip("The duration to spend on each segment of the animation. Used for checking state and decoupling animations.")]
    [SerializeField]
    float m_card_to_hand_duration = 2.0f;

    [SerializeField]
    AnimationClip m_animation_clip_chest_ready;

    [SerializeField]
    AnimationClip m_animation_clip_chest_open_fan;

    [SerializeField]
    AnimationClip m_animation_clip_chest_idle;

    /// <summary>
    /// Crossfaded onto the chest when a card-to-hand transition begins.
    /// </summary>
    [SerializeField]
    AnimationClip m_animation_clip_fan_to_hand;

    /// <summary>
    /// With the fan anchors, sets how many deck positions show_cards walks: the longer of the two
    /// arrays.
    /// </summary>
    [Tooltip("Position to explode into.")]
    [SerializeField]
    Transform[] m_card_explosion_anchors;

    [Tooltip("Fanning card positioning anchors.")]
    [SerializeField]
    Transform[] m_card_fan_anchors;
    [SerializeField]
    Transform m_card_fan_center_anchor;

    /// <summary>
    /// Output drives an unclamped position lerp, so values outside 0..1 overshoot the start or end.
    /// </summary>
    [SerializeField]
    AnimationCurve m_card_to_hand_animation_curve_position;

    /// <summary>
    /// Drives both the rotation toward identity and the scale toward m_card_to_hand_scale_final.
    /// </summary>
    [SerializeField]
    AnimationCurve m_card_to_hand_animation_curve_scale;

    [SerializeField]
    Vector3 m_card_to_hand_scale_final = new Vector3(0.37f, 0.37f, 0.37f);

    /// <summary>
    /// World position the center card reaches at the end of the transition.
    /// </summary>
    [SerializeField]
    Transform m_card_to_hand_position_final_anchor;

    /// <summary>
    /// Passed with m_card to TutorialManager.return_to_pool on dismiss.
    /// </summary>
    [SerializeField]
    [Tooltip("Delay in returning card to pool")]
    float m_card_to_hand_pool_delay = 0.5f;

    [Tooltip("Determines which type of chest animation to use.")]
    [SerializeField]
    ChestType m_chest_type = ChestType.Invalid;

    /// <summary>
    /// Must carry an Animation component, which Awake caches, and is passed to WidgetChest.create.
    /// </summary>
    [SerializeField]
    Transform m_chest_anchor;

    [SerializeField]
    GameObject m_display_logo;

    /// <summary>
    /// Seconds after the show time that can_begin_steps must wait before steps may start.
    /// </summary>
    [SerializeField]
    private float m_intro_delay;

    [Tooltip("PlayMusicData prefab")]
    [SerializeField]
    PlayMusicData m_play_music_chest_open;

    /// <summary>
    /// Ordered steps indexed by m_current_step.
    /// </summary>
    [SerializeField]
    ResourceID[] m_steps;
#pragma warning restore 0649

    Animation m_animation_chest;
    /// <summary>
    /// Set only when a card-to-hand transition has run.
    /// </summary>
    WidgetCardBase m_card;
    /// <summary>
    /// Widgets created on the explosion and fan anchors; the center card is not added, so
    /// pool_cards leaves it.
    /// </summary>
    List<WidgetCardBase> m_cards = new List<WidgetCardBase>(10);
    /// <summary>
    /// -1 means no step yet; advance() with no argument increments, so the next step is index 0.
    /// </summary>
    int m_current_step = -1;
    VisualEffectBase m_visual_effect_light;
    WidgetChest m_widget_chest;
    /// <summary>
    /// Non-null while a transition runs; setting it to null makes the running coroutine's loop stop
    /// on its next frame.
    /// </summary>
    Coroutine m_transition_card_to_hand_coroutine;

    ResourceID CurrentStepResourceID
    {
        // Null for -1 before the start and for any index past the end.
        get { return m_steps.is_index_valid(m_current_step) ? m_steps[m_current_step] : null; }
    }

    /// <summary>
    /// Calls compile away unless UNITY_EDITOR is defined. The first call only shows the tutorial;
    /// once the index is past the end it wraps to -1, so advance restarts at step 0.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void editor_advance()
    {
        if (!IsShowing)
        {
            show();
            return;
        }

        if (m_current_step >= m_steps.Length)
        {
            m_current_step = -1;
        }

        advance();
    }

    public void open_chest()
    {
        // Starts the chest-open clip and its music together.
        m_animation_chest.CrossFade(m_animation_clip_chest_open_fan.name);
        MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_chest_open);
    }

    /// <summary>
    /// Clearing after pooling means a second call does not return the same widgets again.
    /// </summary>
    public void pool_cards()
    {
        for (int i = 0; i < m_cards.Count; i++)
        {
            m_cards[i].return_to_pool();
        }
        m_cards.Clear();
    }

    public void show_cards()
    {
        // The sandbox and a missing active deck both leave the anchors empty.
        if (Bootstrapper.IsSandbox)
            return;

        if (Main.DeckManager.ActiveDeck == null)
            return;

        List<CardReferenceBase> cards = Main.DeckManager.ActiveDeck.Cards;

        // Take the larger anchor count so both anchor sets are fully walked.
        int count = (m_card_explosion_anchors.Length > m_card_fan_anchors.Length)
            ? m_card_explosion_anchors.Length
            : m_card_fan_anchors.Length;
        int index = 0;
        int start = 0;
        // start shifts lookups past the center card. For deck [A, U1001, B, C]: index 0 takes A,
        // index 1 sees U1001 and takes cards[2]=B, index 2 takes cards[3]=C. The same card goes on
        // both the explosion and fan anchor at each index.
        for (; index < count; index++)
        {
            if (cards.is_index_valid(index))
            {
                //skip the card at center
                if (cards[index].BaseID == m_card_fan_center_card)
                    start++;

                // The shifted index can run past the deck's end, so it is checked separately from
                // index.
                if (m_card_explosion_anchors.is_index_valid(index) && cards.is_index_valid(index + start))
                {
                    WidgetCardBase widgetCardBase = WidgetCardExternalBase.create(cards[index + start], m_card_explosion_anchors[index], false, false);
                    widgetCardBase.LocalScale = new Vector3(m_card_scale, m_card_scale, m_card_scale);
                    m_cards.Add(widgetCardBase);
                }
                if (m_card_fan_anchors.is_index_valid(index) && cards.is_index_valid(index + start))
                {
                    WidgetCardBase widgetCardBase = WidgetCardExternalBase.create(cards[index + start], m_card_fan_anchors[index], false, false);
                    widgetCardBase.LocalScale = new Vector3(m_card_scale, m_card_scale, m_card_scale);
                    m_cards.Add(widgetCardBase);
                }
            }
        }

        // The center card comes from its definition rather than the deck, and
        // transition_card_to_hand later takes the first child of this anchor as the card to move.
        CardDefinitionExternalBase cardTemplate = Main.CardManager.DefinitionsExternal[m_card_fan_center_card];

        WidgetCardBase center = WidgetCardBase.create(cardTemplate, m_card_fan_center_anchor, false, false);
        center.LocalScale = new Vector3(m_card_scale, m_card_scale, m_card_scale);
    }

    /// <summary>
    /// Editor-only: fills every anchor and the center with WidgetCardManaCoin widgets created with
    /// argument 2 instead of deck cards.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    void sandbox_show_cards()
    {
        for (int i = 0; i < m_card_explosion_anchors.Length; i++)
        {
            WidgetCardBase card = WidgetCardManaCoin.create(2, m_card_explosion_anchors[i], false, false);
            card.LocalScale = new Vector3(m_card_scale, m_card_scale, m_card_scale);
            m_cards.Add(card);
        }
        for (int i = 0; i < m_card_fan_anchors.Length; i++)
        {
            WidgetCardBase card = WidgetCardManaCoin.create(2, m_card_fan_anchors[i], false, false);
            card.LocalScale = new Vector3(m_card_scale, m_card_scale, m_card_scale);
            m_cards.Add(card);
        }

        WidgetCardBase center = WidgetCardManaCoin.create(2, m_card_fan_center_anchor, false, false);
        center.LocalScale = new Vector3(m_card_scale, m_card_scale, m_card_scale);
    }

    public void transition_card_to_hand(TutorialStepBase step)
    {
        // With nothing under the center anchor there is no card to move, so the call does nothing.
        if (m_card_fan_center_anchor.childCount == 0) return;

        Transform cardTransform = m_card_fan_center_anchor.GetChild(0);

        // A second call while running clears the field, which ends the loop early and snaps the
        // card to its final values.
        if (m_transition_card_to_hand_coroutine == null)
            m_transition_card_to_hand_coroutine = StartCoroutine(transition_card_to_hand_coroutine(cardTransform, step));
        else
            m_transition_card_to_hand_coroutine = null;
    }

    public void on_chest_open_finish_receiver()
    {
        // Returns the chest to its idle clip after the open animation.
        m_animation_chest.CrossFade(m_animation_clip_chest_idle.name);
    }

    protected override void add_listeners()
    {
        base.add_listeners();
        // A battle quit or a failed tutorial server connect dismisses this tutorial;
        // remove_listeners mirrors these subscriptions.
        Battle.on_battle_quit_event += on_battle_quit_listener;
        BattleManager.on_tutorial_server_connect_failed_event += on_tutorial_server_connect_failed_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        Battle.on_battle_quit_event -= on_battle_quit_listener;
        BattleManager.on_tutorial_server_connect_failed_event -= on_tutorial_server_connect_failed_listener;
    }

    protected override void on_show_start()
    {
        base.on_show_start();
        Main.Dolly.gameObject.SetActive(true);

        // Play Visual Effect
        m_visual_effect_light = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(VisualEffectType.TutorialBattleIntroLight, Vector3.zero, 0);
        // float.MaxValue keeps the screen dark until undarken_screen runs in on_dismiss_start.
        MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(float.MaxValue);
        StartCoroutine(intro_coroutine());
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();
        pool_chest();
        MonoBehaviourSingleton<TutorialManager>.Instance.return_to_pool(m_card, m_card_to_hand_pool_delay);
        MonoBehaviourSingleton<BattleCameraController>.Instance.undarken_screen();
        if (m_visual_effect_light != null)
        {
            m_visual_effect_light.stop();
        }
    }

    protected override void on_step_complete(TutorialStepBase tutorial_step)
    {
        base.on_step_complete(tutorial_step);

        // wait if there are transitions
        if (m_transition_card_to_hand_coroutine != null)
            GameHelper.wait_to_call_until(this, () => { advance(); }, () => { return m_transition_card_to_hand_coroutine == null; });
        else
            advance();
    }

    protected override void Awake()
    {
        base.Awake();
        m_animation_chest = m_chest_anchor.GetComponent<Animation>();
    }

    void advance(int next_step = -1)
    {
        // A negative next_step steps forward by one and any other value jumps to it. The old step
        // is dismissed first, and an index past the end completes the tutorial, e.g. with 3 steps,
        // going from 2 to 3 calls complete().
        if (!IsShowing) return;

        if (next_step < 0)
            m_current_step++;
        else
            m_current_step = next_step;

        if (CurrentStep != null)
            CurrentStep.dismiss();

        if (m_steps.is_index_valid(m_current_step))
            show_current_step();
        else
            complete();
    }

    bool can_begin_steps()
    {
        // Both the intro delay and an active battle (or the sandbox) are required.
        if (Time.time < get_time_show<TutorialBattleIntro>() + m_intro_delay)
            return false;

        return Bootstrapper.IsSandbox || Main.BattleManager.IsInBattle;
    }

    void pool_chest()
    {
        // Nulling after pooling makes repeated calls do nothing.
        if (m_widget_chest != null)
        {
            m_widget_chest.return_to_pool();
            m_widget_chest = null;
        }
    }

    void show_current_step()
    {
        if (CurrentStepResourceID == null) return;

        show_step(CurrentStepResourceID);

        // Only disable UI if the UI isn't already disable
        if (CurrentStep.DisableUI && !m_disable_ui)
            disable_ui();
    }

    void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        // Quits caused by cancelling the tutorial are left to other handlers; every other quit
        // source dismisses.
        if (source != BattleQuitSource.TutorialCancelled)
            dismiss();
    }

    void on_tutorial_server_connect_failed_listener()
    {
        dismiss();
    }

    /// <summary>
    /// Order: show the logo, wait for can_begin_steps, create the chest, show step 0, play the
    /// ready clip, then hide the logo.
    /// </summary>
    IEnumerator intro_coroutine()
    {
        NGUITools.SetActive(m_display_logo, true);
        yield return new WaitUntil(can_begin_steps);

        m_widget_chest = WidgetChest.create(m_chest_type, m_chest_anchor);

        advance(0);
        m_animation_chest.Play(m_animation_clip_chest_ready.name);
        NGUITools.SetActive(m_display_logo, false);
    }

    IEnumerator transition_card_to_hand_coroutine(Transform card_transform, TutorialStepBase step)
    {
        // dismiss character prematurely, because the animation curves should cancel out
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();

        m_animation_chest.CrossFade(m_animation_clip_fan_to_hand.name);

        m_card = card_transform.GetComponent<WidgetCardBase>();

        // set transform for card
        card_transform.parent = TransformPanel;

        Quaternion start_rotation = card_transform.localRotation; // this depends on THether the cards are pivoted with respect to the camera or the ground
        Vector3 start_scale = card_transform.localScale;
        Vector3 start_position = card_transform.position;

        Vector3 end_position = m_card_to_hand_position_final_anchor.position;

        // With a 2s duration, 0.5s in, both curves are evaluated at 0.25.
        float time_start = Time.time;
        do
        {
            float t_position = m_card_to_hand_animation_curve_position.Evaluate((Time.time - time_start) / m_card_to_hand_duration);
            float t_scale = m_card_to_hand_animation_curve_scale.Evaluate((Time.time - time_start) / m_card_to_hand_duration);

            card_transform.position = Vector3.LerpUnclamped(start_position, end_position, t_position);
            // The rotation follows the scale curve, not the position curve.
            card_transform.localRotation = Quaternion.LerpUnclamped(start_rotation, MathHelper.QUATERNION_IDENTITY, t_scale);
            card_transform.localScale = Vector3.LerpUnclamped(start_scale, m_card_to_hand_scale_final, t_scale);

            yield return null;
        } while (Time.time <= m_card_to_hand_duration + time_start && m_transition_card_to_hand_coroutine != null);

        // ensure final values are set to be exact
        card_transform.position = end_position;
        card_transform.rotation = MathHelper.QUATERNION_IDENTITY; // counters scale.y = 1 and -1 weirdness
        card_transform.localScale = m_card_to_hand_scale_final;

        // reset
        m_transition_card_to_hand_coroutine = null;

        pool_cards();
        step.dismiss();
        yield break;
    }
}
