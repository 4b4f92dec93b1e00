using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Handles drawing cards into the hand positions.
/// </summary>
public class WidgetHand : MonoBehaviour
{
    /// <summary>
    /// One hand slot: the transform, its show and hide effects, its resting pose and the widget it
    /// currently holds.
    /// </summary>
    public class CardAnchor
    {
        WidgetCardBase m_card;
        WidgetCardExternalBase m_card_external;
 
        public Transform Anchor { get; set; }
        public ParticleSystem EffectHideCard { get; set; }
        public ParticleSystem EffectShowCard { get; set; }
        public Vector3 RestingPosition { get; set; }
        public Quaternion RestingRotation { get; set; }
        public Vector3 RestingScale { get; set; }
        public WidgetCardBase Card
        {
            get { return m_card; }
            set
            {
                // Assign widgets only through Card so CardExternal stays in step. CardExternal is
                // null whenever the widget is not a WidgetCardExternalBase.
                m_card = value;
                m_card_external = value as WidgetCardExternalBase;
            }
        }
        public WidgetCardExternalBase CardExternal { get { return m_card_external; } }
    }

    [SerializeField] Transform m_anchor_tutorial;
    [SerializeField] GameObject m_display_tower_card;
    [SerializeField] float m_card_drag_z_offset = -50f;
    [SerializeField] Transform m_mana_coin_flyoff_target;
    [SerializeField] UIGrid m_grid;
    [SerializeField] Transform m_mana_coin_anchor;
    [SerializeField] PlaySoundData m_sound_draw_card;
    [SerializeField] Transform m_tower_card_anchor;
    [SerializeField] Transform m_tower_card_anchor_parent;
    [SerializeField] UIWidgetColor m_widget_color_tower; // Used to fade color of Tower Card.
    Animation[] m_animations_draw;
    WaitForSeconds[] m_animations_draw_wait;

    [SerializeField]
    Vector3 m_selected_tween_position_mana_coin_delta = MathHelper.VECTOR3_ZERO;

    [SerializeField]
    Vector3 m_selected_tween_position_delta = MathHelper.VECTOR3_ZERO;

    [SerializeField]
    float m_selected_tween_position_duration = 0.1f;

    BattlePlayer m_player;
    CardAnchor[] m_cards;
    CardAnchor m_mana_card;
    int m_num_cards;
    Animator m_tower_animator;
    CardAnchor m_tower_card;

    /// <summary>
    /// Is tower card visible to the player?
    /// </summary>
    public bool IsTowerCardVisible { get { return m_player != null && m_player.IsTowerCardAvailable; } }
    public Transform TutorialAnchor { get { return m_anchor_tutorial; } }
    public Transform ManaCardAnchor { get { return m_mana_coin_anchor; } }
    public WidgetCardManaCoin ManaCard { get { return m_mana_card.Card as WidgetCardManaCoin; } }
    public WidgetCardTower TowerCard { get { return m_tower_card.Card as WidgetCardTower; } }
    public Transform TowerCardAnchor { get { return m_tower_card_anchor; } }
    /// <summary>
    /// Hashed once so the animator calls avoid string lookups.
    /// </summary>
    static readonly int ANIM_PARAM_IS_LOCKED = Animator.StringToHash("is_locked");

    /// <summary>
    /// Was a special mode introduced where the player is presented with only one card? (Used by Tutorial.)
    /// Forced cards are presented one at a time as a first card which can only be played to fulfil the move,
    /// while the rest of the hand is presented after a forced card has been played.
    /// This is distinct from Tutorial mode as the player can still interact with (main) the HUD, e.g. 
    /// by aiming a Meteor Spell while they are required to spawn a unit as part of a tutorial.
    /// </summary>
    static bool ShowOnlyForcedCard { get { return BattleTutorial.is_battle_tutorial<TutorialBattle01>() && BattleTutorial.is_battle_tutorial_scripted(); } }

    //===============================================================================================================
    // The following functions are used to debug the hand.
    //===============================================================================================================

    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public void debug_play_card(CardReferenceBase card, IntVector2 position)
    {
        if (!UnityEngine.Debug.isDebugBuild) return; // Ignore release builds (DEBUG flag can be set on release builds)

        var target_card = Array.Find(m_cards, x => x.CardExternal != null && x.CardExternal.CardReference == card);
        if (target_card != null)
        {
            target_card.Card.play_card(position, false); // No sound because it's a debug feature.
        }
    }

    //===============================================================================================================
    // Start/Stop
    //===============================================================================================================

    /// <summary>
    /// Called when battle is established so the Hand class can listen to game events.
    /// </summary>
    public void setup()
    {
        // The events are static, so every setup needs a matching shutdown. A second setup would
        // run each handler twice, and the handlers keep this object referenced until removed.
        Battle.on_battle_debug_set_deck_event += on_battle_debug_set_deck_listener;
        Battle.on_battle_debug_shuffle_cards_event += on_battle_debug_shuffle_cards_listener;
        Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
        Battle.on_battle_turn_end_event += on_battle_turn_end_listener;
        BattlePlayer.on_battle_player_mana_changed_event += on_player_mana_changed_listener;
        BattlePlayer.on_battle_player_mana_coin_used_event += on_battle_player_mana_coin_used_listener;
        BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;
        UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
        UnitBase.on_unit_spawn_event += on_unit_spawn_listener;
        WidgetCardBase.on_card_play_event += on_card_play_listener;
    }

    /// <summary>
    /// Called when the battle has ended.
    /// </summary>
    public void shutdown()
    {
        Battle.on_battle_debug_set_deck_event -= on_battle_debug_set_deck_listener;
        Battle.on_battle_debug_shuffle_cards_event -= on_battle_debug_shuffle_cards_listener;
        Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
        Battle.on_battle_turn_end_event -= on_battle_turn_end_listener;
        BattlePlayer.on_battle_player_mana_changed_event -= on_player_mana_changed_listener;
        BattlePlayer.on_battle_player_mana_coin_used_event -= on_battle_player_mana_coin_used_listener;
        BattleTutorial.on_battle_tutorial_force_move_event -= on_battle_tutorial_force_move_listener;
        UnitActionBase.on_unit_action_begin_event -= on_unit_action_begin_listener;
        UnitBase.on_unit_spawn_event -= on_unit_spawn_listener;
        WidgetCardBase.on_card_play_event -= on_card_play_listener;
    }

    /// <summary>
    /// Event subscriptions are kept; only the widgets and the player are released.
    /// </summary>
    public void clear()
    {
        pool_all_cards();
        m_player = null;
    }

    void reset_card_anchors()
    {
        foreach (var anchor in m_cards)
        {
            anchor.Anchor.localPosition = anchor.RestingPosition;
            anchor.Anchor.localRotation = anchor.RestingRotation;
            anchor.Anchor.localScale = anchor.RestingScale;
        }
    }

    //===============================================================================================================
    // Monobehaviour
    //===============================================================================================================

    /// <summary>
    /// Called on scene shutdown so that new battle reloads fresh hand.
    /// </summary>
    void OnDisable()
    {
        // Restores every anchor's resting pose so a later battle starts from the Awake layout.
        reset_card_anchors();
    }

    /// <summary>
    /// Unity lifecycle function.
    /// </summary>
    void Awake()
    {
        Transform grid_transform = m_grid.transform;
        Transform[] card_anchors = grid_transform.get_components_in_direct_children<Transform>(true);
        // The tutorial anchor is appended as the last slot, so m_cards has one more entry than the
        // grid has direct children.
        Transform[] card_anchors_addon = new Transform[card_anchors.Length + 1];
        card_anchors.CopyTo(card_anchors_addon, 0);
        card_anchors_addon[card_anchors.Length] = m_anchor_tutorial;
        // In sandbox the anchors are created inactive.
        NGUITools.SetActive(card_anchors_addon, !Bootstrapper.IsSandbox);
        ParticleSystem[] particle_systems = null;
        m_cards = new CardAnchor[card_anchors_addon.Length];
        m_animations_draw = new Animation[card_anchors_addon.Length];
        m_animations_draw_wait = new WaitForSeconds[card_anchors_addon.Length];
        for (int i = 0; i < m_cards.Length; ++i)
        {
            Transform anchor = card_anchors_addon[i];
            // Each anchor needs at least two direct-child particle systems. The first is the hide
            // effect and the second the show effect; fewer throws here.
            particle_systems = anchor.get_components_in_direct_children<ParticleSystem>(true);
            m_cards[i] = new CardAnchor
            {
                Anchor = anchor,
                EffectHideCard = particle_systems[0],
                EffectShowCard = particle_systems[1],
                RestingPosition = anchor.localPosition,
                RestingRotation = anchor.localRotation,
                RestingScale = anchor.localScale
            };
            Animation animation = anchor.GetComponent<Animation>();
            m_animations_draw[i] = animation;
            // Each anchor needs an Animation with a clip. The wait is built once per anchor so
            // every draw reuses it.
            m_animations_draw_wait[i] = new WaitForSeconds(animation.clip.length);
        }
        particle_systems = m_tower_card_anchor.get_components_in_direct_children<ParticleSystem>(true);
        m_tower_card = new CardAnchor
        {
            Anchor = m_tower_card_anchor,
            EffectHideCard = particle_systems[0],
            EffectShowCard = particle_systems[1],
            RestingPosition = m_tower_card_anchor.localPosition,
            RestingRotation = m_tower_card_anchor.localRotation,
            RestingScale = m_tower_card_anchor.localScale
        };
        particle_systems = m_mana_coin_anchor.get_components_in_direct_children<ParticleSystem>(true);
        m_mana_card = new CardAnchor
        {
            Anchor = m_mana_coin_anchor,
            EffectHideCard = particle_systems[0],
            EffectShowCard = particle_systems[1],
            RestingPosition = m_mana_coin_anchor.localPosition,
            RestingRotation = m_mana_coin_anchor.localRotation,
            RestingScale = m_mana_coin_anchor.localScale
        };
        m_tower_animator = m_tower_card_anchor.GetComponent<Animator>();
    }

    /// <summary>
    /// Lock/Unlock card to set how its visual state (not related to playability).
    /// </summary>
    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public void debug_toggle_tower_card_lock()
    {
        // Flips whatever lock value the animator currently holds.
        lock_tower_card(!m_tower_animator.GetBool(ANIM_PARAM_IS_LOCKED));
    }

    /// <summary>
    /// Lock/Unlock card to set how its visual state (not related to playability).
    /// </summary>
    void lock_tower_card(bool is_locked)
    {
        // While the tower display is hidden, the lock request is dropped rather than stored.
        if (m_display_tower_card.gameObject.activeSelf) m_tower_animator.SetBool(ANIM_PARAM_IS_LOCKED, is_locked);
    }

    //===============================================================================================================
    // The following functions will iterate through the anchors and Apply the changes.
    //===============================================================================================================

    /// <summary>
    /// Return all cards to pool.
    /// </summary>
    void pool_all_cards()
    {
        // The count is cleared first; every non-null widget is then pooled and its slot emptied.
        m_num_cards = 0;
        if (m_mana_card.Card != null)
        {
            m_mana_card.Card.return_to_pool();
            m_mana_card.Card = null;
        }
        if (m_tower_card.Card != null)
        {
            m_tower_card.Card.return_to_pool();
            m_tower_card.Card = null;
        }
        for (int i = 0; i < m_cards.Length; ++i)
        {
            if (m_cards[i].Card != null)
            {
                m_cards[i].Card.return_to_pool();
                m_cards[i].Card = null;
            }
        }
    }

    //===============================================================================================================
    // The following functions are main script for all actions being taken by this script.
    //===============================================================================================================

    /// <summary>
    /// Darken the cards to use as a visual indicator.
    /// </summary>
    public void darken_cards(bool active)
    {
        // This is false whenever there is no battle manager or no battle in progress.
        bool is_active_player = Main.BattleManager != null && Main.BattleManager.IsInBattle &&
                                Main.BattleManager.Battle.PlayerActive == m_player;
        for (int i = 0; i < m_cards.Length; ++i)
        {
            WidgetCardBase card = m_cards[i].Card;
            if (card != null)
            {
                card.darken(active);
                refresh_card(m_cards[i].CardExternal, is_active_player);
            }
        }
    }

    public void darken_mana_card(bool active)
    {
        if (ManaCard != null)
        {
            ManaCard.darken(active);
            bool is_active_player = Main.BattleManager != null && Main.BattleManager.IsInBattle &&
                                    Main.BattleManager.Battle.PlayerActive == m_player;
            refresh_mana_card(is_active_player);
        }
    }

    /// <summary>
    /// Darken the tower to use as a visual indicator.
    /// </summary>
    public void darken_tower(bool active)
    {
        if (TowerCard != null)
        {
            TowerCard.darken(active);

            // The only reason to refresh the card is to gray it out if not usable.
            // It seems to be greyed out whenever the tower is darkened (unavailable to player).
            bool is_active_player = Main.BattleManager != null && Main.BattleManager.IsInBattle &&
                        Main.BattleManager.Battle.PlayerActive == m_player;
            refresh_card(TowerCard, is_active_player);
        }

        // Fade the tower out of the tower animation sequence when the tower card is darkened (unavailable to player)
        if (m_widget_color_tower != null)
        {
            m_widget_color_tower.play_tween(active);
        }
    }

    //===============================================================================================================
    // Support for TutorialScreenEffect
    //===============================================================================================================

    public CardAnchor get_card_anchor(CardDefinitionBase card_definition)
    {
        // Match the tower card.
        if (TowerCard != null && card_definition == TowerCard.CardDefinitionExternal)
        {
            return m_tower_card;
        }

        // Match other cards
        var card_anchor = Array.Find(m_cards,
            x => x.Card != null && x.CardExternal.CardDefinitionExternal == card_definition);

        return card_anchor;
    }

    public Transform get_anchor(CardReferenceBase card)
    {
        // card must not be null. The result is null when no slot holds that definition.
        var target_card_anchor = get_card_anchor(card.CardDefinition);

        return target_card_anchor != null ? target_card_anchor.Anchor : null;
    }

    public WidgetCardBase get_widget_card(CardReferenceBase card)
    {
        var target_card_anchor = get_card_anchor(card.CardDefinition);

        return target_card_anchor != null ? target_card_anchor.Card : null;
    }

    //===============================================================================================================
    //
    //===============================================================================================================

    /// <summary>
    /// Update the cards
    /// </summary>
    public void populate(Battle battle)
    {
        var cards = new List<WidgetCardExternalBase>();

        var player = battle.get_player(BattlePlayerType.Local);
        int hand_size = get_hand_size(player);
        int anchor_offset = get_anchor_offset(player);
        int next_card_offset = get_next_card_offset(battle, player);
        for (int i = 0; i < hand_size; ++i)
        {
            var card = player.Hand[i + next_card_offset];
            // A null entry still adds a list element, so list index i stays aligned with anchor
            // anchor_offset + i when the list is passed to the overload.
            if (card == null) // Leave an empty slot if there is no card in the hand at this index.
            {
                cards.Add(null);
                continue;
            }
            var parent = m_cards[anchor_offset + i].Anchor;
            var widget = WidgetCardExternalBase.create(card, parent);
            widget.IsBattleCard = true;
            cards.Add(widget);
        }

        WidgetCardBase card_mana = null;
        if (player.HasManaCoin)
        {
            card_mana = WidgetCardManaCoin.create(
                Main.PlayerProfileManager.LocalProfile.CoinHP, m_mana_coin_anchor);
            card_mana.IsBattleCard = true;
        }

        // Reset the tower tint in case the popup was interrupted.
        if (m_widget_color_tower != null)
        {
            m_widget_color_tower.reset_tween();
        }

        populate(cards, card_mana, player);
    }

    /// <summary>
    /// Update the cards
    /// </summary>
    public void populate(List<WidgetCardExternalBase> cards, WidgetCardBase card_mana_coin, BattlePlayer player)
    {
        // m_player is assigned before the null check, so a null player forgets the previous player
        // but leaves the current widgets in place.
        m_player = player;
        if (m_player == null) return;
        int anchor_offset = get_anchor_offset(player);
        int valid_card_anchor_count = get_valid_card_anchor_count(player);
        // A count mismatch is only logged. More cards than anchors would still index past m_cards
        // below.
        if (cards.Count != valid_card_anchor_count)
        {
            Log.warning("WidgetHand.populate number of cards is different from the number of card anchors.");
        }
        // pool_all_cards also zeroes m_num_cards, so the count is rebuilt here from the non-null
        // cards only.
        pool_all_cards();
        for (int i = 0; i < cards.Count; ++i)
        {
            var anchor = m_cards[anchor_offset + i];
            anchor.Card = cards[i];
            if (anchor != null && anchor.Card != null)
            {
                m_num_cards++;
                anchor.Card.ColliderEnabled = true;
                anchor.Card.IsBattleCard = true;
            }
        }
        // The tower widget is recreated on every populate, after the pooling above has released
        // the previous one.
        m_tower_card.Card = WidgetCardExternalBase.create(m_player.TowerCard, m_tower_card.Anchor);
        m_tower_card.Card.IsBattleCard = true;
        m_mana_card.Card = card_mana_coin;
        if (m_mana_card.Card != null)
        {
            m_mana_card.Card.ColliderEnabled = true;
            m_mana_card.Card.IsBattleCard = true;
        }
        {
            bool is_active_player = Main.BattleManager != null && Main.BattleManager.IsInBattle &&
                                    Main.BattleManager.Battle.PlayerActive == m_player;
            refresh_cards(is_active_player);
        }
        // Mirrors the current visibility of the tower display, so populating never shows or hides
        // the tower card itself.
        m_player.IsTowerCardAvailable = m_display_tower_card.activeSelf;
    }

    public void show_effect_hide(WidgetCardBase card)
    {
        // The search order is hand, then tower, then mana coin. Only the first match plays its
        // effect, and an unknown card plays nothing.
        foreach (var anchor in m_cards)
        {
            if (anchor.Card == card)
            {
                anchor.EffectHideCard.Play();
                return;
            }
        }
        if (m_tower_card.Card == card)
        {
            m_tower_card.EffectHideCard.Play();
            return;
        }
        if (m_mana_card.Card == card)
        {
            m_mana_card.EffectHideCard.Play();
            return;
        }
    }

    public void show_effect_show(WidgetCardBase card)
    {
        foreach (var anchor in m_cards)
        {
            if (anchor.Card == card)
            {
                anchor.EffectShowCard.Play();
                return;
            }
        }
        if (m_tower_card.Card == card)
        {
            m_tower_card.EffectShowCard.Play();
            return;
        }
        if (m_mana_card.Card == card)
        {
            m_mana_card.EffectShowCard.Play();
            return;
        }
    }

    /// <summary>
    /// show tower card
    /// </summary>
    public void show_tower_card(bool show)
    {
        if (m_player != null)
        {
            m_player.IsTowerCardAvailable = show;
        }

        // This must come before lock_tower_card, which ignores the lock while the display is
        // inactive. Otherwise a newly shown tower card would keep its old lock state.
        NGUITools.SetActive(m_display_tower_card, show);

        if (show)
        {
            bool is_active_player = Main.BattleManager != null && Main.BattleManager.IsInBattle &&
                                    Main.BattleManager.Battle.PlayerActive == m_player;
            lock_tower_card(!is_active_player || !m_player.CanPlayTowerCard);

            if (m_tower_card.Card != null)
            {
                refresh_card(m_tower_card.CardExternal, is_active_player);
            }
        }
    }

    /// <summary>
    /// Update the card greying/opacity/interactability for whose turn it is and whether the player can cast the card.
    /// </summary>
    void refresh_card(WidgetCardExternalBase card, bool is_active_player)
    {
        if (card != null)
        {
            // Playable needs the local turn, no cast error, and no darkening. Draggable also needs
            // valid play locations. So a playable card with nowhere to go stays in colour but has
            // no glow and cannot be dragged.
            bool is_card_playable = is_active_player && m_player.can_cast_card(card.CardReference) == PlayerActionError.None && !card.IsDarkened;
            bool draggable = is_card_playable && (card.CardReference.HasValidCardPlayLocations);
            card.IsDragEnabled = draggable;
            card.set_glow(draggable);
            card.set_card_desaturate(!is_card_playable);
        }
    }

    void refresh_mana_card(bool is_active_player)
    {
        if (m_mana_card.Card != null)
        {
            bool manaCardActive = is_active_player && !m_mana_card.Card.IsDarkened;
            Battle battle = Main.BattleManager.Battle;
            // During a forced move the mana coin stays active only when that move is a mana coin
            // move.
            if (manaCardActive && battle != null && battle.HasForcedMove)
            {
                manaCardActive = battle.ForcedMove.MoveType == ForcedMoveType.ManaCoin;
            }
            m_mana_card.Card.IsDragEnabled = manaCardActive;
            m_mana_card.Card.set_glow(manaCardActive);
        }
    }

    /// <summary>
    /// Update the cards for whose turn it is and whether the player can cast the card.
    /// </summary>
    void refresh_cards(bool is_active_player)
    {
        if (m_player == null) return;

        refresh_mana_card(is_active_player);

        if (m_tower_card.Card != null)
        {
            var card = m_tower_card.CardExternal;
            refresh_card(card, is_active_player);
        }
        // refresh each card in hand
        for (int i = 0; i < m_cards.Length; ++i)
        {
            var card = m_cards[i].CardExternal;
            refresh_card(card, is_active_player);
        }
    }

    /// <summary>
    /// This resets the position of the card within the anchor.
    /// </summary>
    public void reset_position(WidgetCardBase card)
    {
        // Check that it was the mana card first.
        if (m_mana_card.Card == card)
        {
            // Clears the z drag offset set by reset_to_selected_position. The mana and tower
            // branches do not return, so the hand loop still runs afterwards.
            var pos = m_mana_coin_anchor.localPosition;
            pos.z = 0f;
            m_mana_coin_anchor.localPosition = pos;
            m_mana_card.Card.reset_position();
        }
        // Check that it was the tower card second.
        if (m_tower_card.Card == card)
        {
            var pos = m_tower_card_anchor_parent.localPosition;
            pos.z = 0f;
            m_tower_card_anchor_parent.localPosition = pos;
            m_tower_card.Card.reset_position();
        }
        for (int i = 0; i < m_cards.Length; ++i)
        {
            if (m_cards[i].Card == card)
            {
                var pos = m_cards[i].Anchor.transform.localPosition;
                pos.z = 0f;
                m_cards[i].Anchor.transform.localPosition = pos;
                m_cards[i].Card.reset_position();
                return; // done... overlapping cards not supported.
            }
        }
    }

    /// <summary>
    /// This moves the card to an offset when it is first selected
    /// -- There is only one card at a time that is approached through this API.
    /// </summary>
    public void reset_to_selected_position(WidgetCardBase card)
    {
        // Check that it was the mana card first.
        if (m_mana_card.Card == card)
        {
            var pos = m_mana_coin_anchor.localPosition;
            // Pushes the anchor along z by m_card_drag_z_offset, -50 by default, while the card is
            // held. The delta is converted into the anchor's local space before tweening.
            pos.z = m_card_drag_z_offset;
            m_mana_coin_anchor.localPosition = pos;
            card.move_to_local(m_mana_coin_anchor.InverseTransformVector(m_selected_tween_position_mana_coin_delta),
                Quaternion.identity, m_selected_tween_position_duration);
        }
        // Check that it was the tower card second.
        if (m_tower_card.Card == card)
        {
            // The tower card moves its anchor's parent, not the anchor, so the animator on the
            // anchor keeps its own transform.
            var pos = m_tower_card_anchor_parent.localPosition;
            pos.z = m_card_drag_z_offset;
            m_tower_card_anchor_parent.localPosition = pos;
            card.move_to_local(m_tower_card_anchor_parent.InverseTransformVector(m_selected_tween_position_delta),
                Quaternion.identity, m_selected_tween_position_duration);
        }
        // lastly, check to see if it is one of the cards
        foreach (var anchor in m_cards)
        {
            if (anchor.Card == card)
            {
                var pos = anchor.Anchor.transform.localPosition;
                pos.z = m_card_drag_z_offset;
                anchor.Anchor.transform.localPosition = pos;
                // Hand cards use the overload without a rotation, unlike the mana and tower cards.
                card.move_to_local(anchor.Anchor.InverseTransformVector(m_selected_tween_position_delta),
                    m_selected_tween_position_duration);
                return; // done... overlapping cards not supported.
            }
        }
    }

    /// <summary>
    /// Continually fill card anchors gradually from the overflow.
    /// </summary>
    IEnumerator draw_cards_coroutine(Battle battle)
    {
        int hand_size = get_hand_size(m_player);
        int anchor_offset = get_anchor_offset(m_player);
        int valid_card_anchor_count = get_valid_card_anchor_count(m_player);
        int next_card_offset = get_next_card_offset(battle, m_player);
        for (int i = 0; i < hand_size; ++i)
        {
            // Exit early if we got past the number of actually played cards.
            if (m_num_cards >= valid_card_anchor_count) yield break;

            var card = m_player.Hand[i + next_card_offset];

            // Do not redraw a card if it already existed on screen.
            if (card == null || Array.Find(m_cards, x => x.Card != null && x.CardExternal.CardReference == card) != null) continue;

            // Searches only hand_size anchors starting at anchor_offset, so anchor_offset +
            // hand_size must not exceed m_cards.Length. The result is -1 when every slot in that
            // range is occupied.
            int anchor_index = Array.FindIndex(m_cards, anchor_offset, hand_size, x => x.Card == null);

            // Not index is out of bounds...
            if (!m_cards.is_index_valid(anchor_index)) yield break;

            var empty_anchor = m_cards[anchor_index];

            // Counted before the animation wait, so a card played during the wait decrements a
            // count that already includes it.
            m_num_cards++;

            // no animation for this anchor
            if (!m_animations_draw.is_index_valid(anchor_index) || m_animations_draw[anchor_index] == null)
            {
                empty_anchor.Card = WidgetCardExternalBase.create(card, empty_anchor.Anchor);
                empty_anchor.Card.IsBattleCard = true;
            }
            else
            {
                // Setup the card from the hand.
                empty_anchor.Card = WidgetCardExternalBase.create(card, empty_anchor.Anchor);
                empty_anchor.Card.IsBattleCard = true;

                // Play Animation
                m_animations_draw[anchor_index].Play();
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_sound_draw_card);
                // The widget can be played and pooled while this waits, which sets Card to null.
                // That is why the null check follows before anything else touches the card.
                yield return m_animations_draw_wait[anchor_index];

                // Bail out if card was popped from underneath!
                if (empty_anchor.Card == null) yield break;
                // Refreshed only after the animation, so the card does not glow or drag while it
                // is still flying in.
                refresh_card(empty_anchor.CardExternal, battle.PlayerActive == m_player);
                empty_anchor.Card.reset_position(false);
            }
        }
    }

    /// <summary>
    /// Calculate the number of cards in the player's hand that should be made available to the player.
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    static int get_hand_size(BattlePlayer player)
    {
        // In forced-card mode only one card is ever shown.
        return ShowOnlyForcedCard ? 1 : player.Hand.Count;
    }

    /// <summary>
    /// Calculate the index in the Card Anchor array where the player's hand should start.
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    static int get_anchor_offset(BattlePlayer player)
    {
        // In forced-card mode the single card goes to the anchor at index Hand.Count, after the
        // normal hand slots. For example, with 4 hand entries it lands in m_cards[4], so m_cards
        // must be longer than Hand.Count.
        return ShowOnlyForcedCard ? player.Hand.Count : 0;
    }

    int get_valid_card_anchor_count(BattlePlayer player)
    {
        // Slots the hand may fill, capped by the anchors left after the offset. For example, a
        // 6-card hand with 5 anchors and offset 0 gives 5. In forced-card mode with Hand.Count 4
        // and 5 anchors, it gives min(1, 1) = 1.
        return Mathf.Min(get_hand_size(player), m_cards.Length - get_anchor_offset(player));
    }

    /// <summary>
    /// Picks which hand index feeds the single forced-card slot, in the range 0..3. A negative
    /// round counts as 0, and the opponent's turn adds one. For example, round 5 on the opponent's
    /// turn gives (5 + 1) % 4 = 2. Outside forced-card mode it is always 0. Hand must hold more
    /// entries than the returned offset, or the lookups in populate, draw_cards_coroutine and
    /// redraw_hand go out of range.
    /// </summary>
    static int get_next_card_offset(Battle battle, BattlePlayer local_player)
    {
        if (!ShowOnlyForcedCard) return 0;
        bool is_local_player_turn = battle.PlayerActive == local_player;
        int extra_offset = Mathf.Max(0, battle.Round);
        if (!is_local_player_turn) extra_offset ++;
        return extra_offset % 4;
    }

    void redraw_hand(Battle battle)
    {
        // Only the local player's hand is redrawn.
        if (m_player == null || m_player.BattlePlayerType != BattlePlayerType.Local) return;

        m_num_cards = 0;
        int anchor_offset = get_anchor_offset(m_player);
        int hand_size = get_hand_size(m_player);
        int next_card_offset = get_next_card_offset(battle, m_player);
        for (int i = 0; i < hand_size ; ++i)
        {
            var card = m_player.Hand[i + next_card_offset];

            // Skip the tower
            if (card is CardReferenceTower) continue;

            // Finds the next anchor not holding a tower widget. The search then restarts one past
            // it, so each hand card gets its own anchor. Tower references were skipped above
            // without using up an anchor.
            int anchor_index = Array.FindIndex(m_cards, anchor_offset, x => !(x.Card is WidgetCardTower));
            anchor_offset = anchor_index + 1;

            // ignore if not an index
            if (!m_cards.is_index_valid(anchor_index)) return;

            CardAnchor anchor = m_cards[anchor_index];
            m_num_cards++;

            // it is expected that there is nothing in the anchor slot at this time
            if (anchor.Card != null)
            {
                // Any widget already in the slot is pooled before it is replaced, so redrawing
                // does not leak widgets.
                anchor.Card.return_to_pool();
            }

            // Setup the card from the hand...
            anchor.Card = WidgetCardExternalBase.create(card, anchor.Anchor);
            anchor.Card.IsBattleCard = true;

            refresh_card(anchor.CardExternal, battle.PlayerActive == m_player);

            // Restores.
            anchor.Card.reset_position(false);
        }
    }

    //===============================================================================================================
    // Event Listeners
    //===============================================================================================================

    void on_battle_debug_set_deck_listener(Battle battle)
    {
        populate(battle);
    }

    void on_battle_debug_shuffle_cards_listener(Battle battle)
    {
        redraw_hand(battle);
    }

    void on_battle_turn_begin_listener(Battle battle, BattleEventTurnBegin turn_begin_event)
    {
        // Cards are drawn when the opponent's turn begins; on the local turn the existing cards
        // are only refreshed.
        if (m_player == null || m_player.BattlePlayerType != BattlePlayerType.Local) return;
        bool is_my_turn = battle.PlayerActive == m_player;
        lock_tower_card(!is_my_turn || !m_player.CanPlayTowerCard);
        if (!is_my_turn)
        {
            refresh_cards(false);

            // The server handles the actual numbers. This just shows the card after it is drawn.
            StartCoroutine(draw_cards_coroutine(battle));
        }
        else
        {
            refresh_cards(true);
        }
    }

    void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining)
    {
        if (m_player == null) return;
        // Anchors go back to their resting pose first, which also clears any z drag offset, and
        // then dragging is turned off for all cards.
        reset_card_anchors();
        refresh_cards(false);

        if (m_mana_card.Card != null)
        {
            m_mana_card.Card.reset_position(false);
        }
        if (m_tower_card.Card != null)
        {
            m_tower_card.Card.reset_position(false);
        }
        foreach (var anchor in m_cards)
        {
            if (anchor.Card != null)
            {
                anchor.Card.reset_position(false);
            }
        }
    }

    /// <summary>
    /// Using this to change state so tower and mana card get darkened if trying
    /// to use them late when forcing movements on new player who got cards.
    /// </summary>
    void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type)
    {
        // Make sure the tower and such get darkened....
        refresh_cards(true);
    }

    /// <summary>
    /// Remove card from the hand.
    /// </summary>
    void on_card_play_listener(WidgetCardBase widget_card)
    {
        // The tower card is locked and made undraggable but kept, because it is not in m_cards.
        if (widget_card == m_tower_card.Card)
        {
            widget_card.IsDragEnabled = false;
            lock_tower_card(true);
        }

        // Check card is visible even if it can be played (Mulligan cards are played first and then hidden from the hand interface).
        var target_card = Array.Find(m_cards, x => x.Card == widget_card);
        // Cards not found in the hand slots, such as the mana coin or cards already hidden, leave
        // the count unchanged.
        if (target_card == null) return;
        target_card.Card.return_to_pool();
        target_card.Card = null;
        m_num_cards--;
    }

    void on_player_mana_changed_listener(BattlePlayer player, int delta)
    {
        // Only the owner's mana changes during its own turn trigger a refresh.
        if (player != m_player) return;
        if (Main.BattleManager == null || !Main.BattleManager.IsInBattle ||
            Main.BattleManager.Battle.PlayerActive != m_player)
        {
            return;
        }

        refresh_cards(true);
    }

    void on_battle_player_mana_coin_used_listener(BattlePlayer player, BattleEventManaCoin mana_coin_event)
    {
        // Only the local player's coin has a widget to fly off.
        if (player.BattlePlayerType != BattlePlayerType.Local || m_mana_card.Card == null) return;

        Choreography.Options flyoff_options = new Choreography.Options();
        // The flyoff origin is read before the widget is pooled and cleared below.
        flyoff_options.ChoreographyOrigin = m_mana_card.Card.transform;
        flyoff_options.BezierOptions.End = m_mana_coin_flyoff_target;
        // When the first flyoff lands, a second flyoff shows the gained mana at the target.
        flyoff_options.BezierOptions.OnFinishedEvent += on_mana_coin_flyoff_finished_listener;
        MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenManaBonus>(flyoff_options);

        m_mana_card.Card.return_to_pool();
        m_mana_card.Card = null;
    }

    void on_mana_coin_flyoff_finished_listener()
    {
        Choreography.Options flyoff_options = new Choreography.Options();
        flyoff_options.ChoreographyOrigin = m_mana_coin_flyoff_target;
        flyoff_options.Text = "+1";
        MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenMana>(flyoff_options);
    }

    void on_unit_action_begin_listener(UnitActionBase action)
    {
        if (Main.BattleManager == null || !Main.BattleManager.IsInBattle ||
            Main.BattleManager.Battle.PlayerActive != m_player)
        {
            return;
        }

        refresh_cards(true);
    }

    void on_unit_spawn_listener(UnitBase unit)
    {
        // This uses IsLocalPlayerTurn rather than comparing PlayerActive with m_player as the
        // other listeners do.
        if (Main.BattleManager == null || !Main.BattleManager.IsInBattle ||
            !Main.BattleManager.Battle.IsLocalPlayerTurn)
        {
            return;
        }

        refresh_cards(true);
    }
}
