/*
 * Represents playing one card onto the board as a battle event, built either from a serialized
 * event dictionary or directly from a card reference, target and owner. Tower cards also get a
 * UnitActionTowerAbility for the owner's tower. on_queued records that ability's dependency on the
 * tower's last queued action, and resolve() starts the ability instead of spawning visuals
 * directly. After resolve() gathers the targets, visuals are spawned at most once per instance.
 * on_tower_ability_action_complete either completes the event or spawns those visuals. The static
 * events let outside code observe card plays as they begin, resolve and complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardActionPlay : BattleEventBase {
    public const string NAME = "card_play";
    private const string KEY_CARD_ID = "card_id";
    private const string KEY_CARD_LEVEL = "card_level";
    private const string KEY_POSITIONS = "positions";
    private const string SPAWN_VISUALS_COROUTINE = "spawn_visuals_coroutine";
    private List<IntVector2> m_targets;

    /// <summary>
    /// Any failed check returns early and leaves CardReference null, which makes IsValid false.
    /// Only the first parsed position is kept, and the owner is always the currently active player.
    /// </summary>
    public CardActionPlay(Battle battle, IDictionary event_dict) : base(battle, event_dict) {
        IDictionary dict = get_data_dictionary(event_dict);
        if (dict == null) {
            return;
        }
        if (!DictHelper.contains_all_keys(dict, KEY_CARD_ID, KEY_CARD_LEVEL, KEY_POSITIONS)) {
            return;
        }
        string id = dict[KEY_CARD_ID] as string;
        if (string.IsNullOrEmpty(id)) {
            return;
        }
        int level = Convert.ToInt32(dict[KEY_CARD_LEVEL]);
        CardReferenceBase card = battle.CardManager.get_card_reference(id, level);
        if (card == null) {
            return;
        }
        List<IntVector2> positions = IntVector2.create_list(dict[KEY_POSITIONS]);
        if (positions == null) {
            return;
        }
        // Position must be set before setup_tower_ability_action, because the tower ability is
        // created with it.
        this.Position = positions.first();
        this.CardReference = card;
        this.OwnerType = battle.PlayerActive.BattlePlayerType;
        setup_tower_ability_action(battle);
    }

    /// <summary>
    /// A null card or an Invalid owner returns early with CardReference unset, so IsValid is false.
    /// </summary>
    public CardActionPlay(Battle battle, CardReferenceBase card, IntVector2 target, BattlePlayerType owner_type) : base(NAME) {
        if (card == null) {
            return;
        }
        if (owner_type == BattlePlayerType.Invalid) {
            return;
        }
        this.CardReference = card;
        this.OwnerType = owner_type;
        this.Position = target;
        setup_tower_ability_action(battle);
    }

    /// <summary>
    /// Static, so one subscription hears every card play; `new` hides same-named base members.
    /// </summary>
    public static new event Action<CardActionPlay> on_card_action_complete_event;

    public static new event Action<CardActionPlay> on_card_action_resolve_event;

    public static new event Action<CardActionPlay> on_card_play_begin_event;

    public static ICardVisualManager CardVisualManager {
        get;
        set;
    }

    public CardReferenceBase CardReference {
        get;
        private set;
    }

    public DamageStats DamageStats {
        get;
        private set;
    }

    public bool HasSpawnedVisuals {
        get;
        private set;
    }

    public List<WorldObjectProjectile> LaunchedProjectiles {
        get;
        set;
    }

    public BattlePlayerType OwnerType {
        get;
        private set;
    }

    public UnitActionTowerAbility TowerAbilityAction {
        get;
        private set;
    }

    public override bool IsValid {
        get {
            return this.CardReference != null;
        }
    }

    /// <summary>
    /// With no pending events the card's own Position is the only tile. Otherwise only pending
    /// events that have a position contribute, and Position itself is not included.
    /// </summary>
    public override IEnumerable<IntVector2> get_effected_tiles() {
        if (this.PendingEvents.Count == 0) {
            yield return this.Position;
        }
        for (int i = 0; i < this.PendingEvents.Count; i++) {
            if (this.PendingEvents[i].Position != null) {
                yield return this.PendingEvents[i].Position;
            }
        }
    }

    /// <summary>
    /// Falls back to the play Position when the base gathering yields no targets, so a single-tile
    /// play still has one target.
    /// </summary>
    public override void get_target_tiles(ref List<IntVector2> targets) {
        base.get_target_tiles(ref targets);
        if (targets.Count == 0) {
            targets.Add(this.Position);
        }
    }

    /// <summary>
    /// Damage stats are computed fresh each time the event is queued. The tower unit's last queued
    /// action is recorded as a dependency of this event, and the ability is then queued itself with
    /// sequence id -1.
    /// </summary>
    public override void on_queued(int sequence_id) {
        base.on_queued(sequence_id);
        this.DamageStats = new DamageStats();
        calculate_damage_stats(this.DamageStats, this.CardReference);
        if (this.TowerAbilityAction != null) {
            if (this.TowerAbilityAction.Unit != null && this.TowerAbilityAction.Unit.ActionQueue.Count > 0) {
                this.Dependencies.add_unique<BattleEventBase>(this.TowerAbilityAction.Unit.ActionQueue.last<UnitActionBase>());
            }
            this.TowerAbilityAction.on_queued(-1);
        }
    }

    /// <summary>
    /// Flashes tiles only when the card asset sets a flash type. Without a splash effect (non-spell
    /// cards, or spells that have none), the flash is at the given board_position. A spell with a
    /// splash effect flashes around its own Position, and only when no targets were gathered.
    /// </summary>
    public override void trigger_sub_events(IntVector2 board_position, bool trigger_splash) {
        base.trigger_sub_events(board_position, trigger_splash);
        if (board_position == null) {
            return;
        }
        CardAssetInfo info = this.CardReference.AssetInfo;
        if (info.TileFlashType == VisualEffectTileFlashType.Invalid) {
            return;
        }
        CardEffectReferenceSplash splash = null;
        CardReferenceSpell spell_reference = this.CardReference as CardReferenceSpell;
        if (spell_reference != null) {
            splash = spell_reference.Effects.FirstOrDefault(x => x is CardEffectReferenceSplash) as CardEffectReferenceSplash;
        }
        if (splash == null) {
            MonoBehaviourSingleton<BoardManager>.Instance.flash_tiles(info.TileFlashType, board_position, splash, info.TileFlashDelay);
        } else if (this.m_targets.Count == 0) {
            MonoBehaviourSingleton<BoardManager>.Instance.flash_tiles(info.TileFlashType, this.Position, splash, info.TileFlashDelay);
        }
    }

    /// <summary>
    /// If any launched projectiles are listed, returns without completing or spawning. With no
    /// gathered targets the event completes without visuals; otherwise visuals are spawned.
    /// </summary>
    public void on_tower_ability_action_complete() {
        if (this.LaunchedProjectiles != null && this.LaunchedProjectiles.Count > 0) {
            return;
        }
        if (this.m_targets == null || this.m_targets.Count == 0) {
            this.complete();
            return;
        }
        spawn_visuals();
    }

    /// <summary>
    /// Targets are gathered first because spawn_visuals and on_tower_ability_action_complete read
    /// m_targets. The resolve event fires after the tower ability has begun or visuals were
    /// requested.
    /// </summary>
    public void resolve() {
        get_target_tiles(ref this.m_targets);
        if (this.TowerAbilityAction != null) {
            this.TowerAbilityAction.begin();
        } else {
            spawn_visuals();
        }
        if (on_card_action_resolve_event != null) {
            on_card_action_resolve_event(this);
        }
    }

    /// <summary>
    /// HasSpawnedVisuals stops a second spawn when both the direct path and the tower ability path
    /// reach here. The visual manager falls back to the CardVisualsManager singleton if none was
    /// assigned.
    /// </summary>
    public void spawn_visuals() {
        if (!this.HasSpawnedVisuals) {
            if (CardVisualManager == null) {
                CardVisualManager = MonoBehaviourSingleton<CardVisualsManager>.Instance;
            }
            CardVisualManager.spawn_visuals(this, this.m_targets);
        }
        this.HasSpawnedVisuals = true;
    }

    /// <summary>
    /// Nothing is announced for an event without a card.
    /// </summary>
    protected override void on_begin() {
        if (this.CardReference == null) {
            return;
        }
        if (on_card_play_begin_event != null) {
            on_card_play_begin_event(this);
        }
    }

    protected override void on_complete() {
        if (on_card_action_complete_event != null) {
            on_card_action_complete_event(this);
        }
    }

    /// <summary>
    /// Only Tower cards whose owner currently has a tower get an ability action; every other card
    /// goes straight to visuals in resolve().
    /// </summary>
    private void setup_tower_ability_action(Battle battle) {
        if (this.CardReference.CardType != CardType.Tower) {
            return;
        }
        UnitBase tower = battle.UnitManager.get_tower(this.OwnerType);
        if (tower == null) {
            return;
        }
        this.TowerAbilityAction = new UnitActionTowerAbility(this, tower, this.Position);
    }

}
