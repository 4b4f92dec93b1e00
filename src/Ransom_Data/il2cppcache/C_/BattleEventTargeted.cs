using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is used to parse a targeted JSON event that is considered a child to an action event.  The child action won't occur
/// until the parent initiates the effect on the targeted board position.  The targeted event contains information about the
/// performer of the action (who plays/affects the action).  A targeted event tells you where it is on the board and who uses the targeted event.
/// It is common for visible unit effects to be targeted events.
/// </summary>
public abstract class BattleEventTargeted : UnitActionBase
{
	//
	// Constructors/Finalizer
	//

    public BattleEventTargeted(string name, UnitBase target_unit, BattleEventBase parent = null) : 
        base(name, target_unit)
    {
        Parent = parent;
        // Local events inherit the parent's ID so that apply_sub_event attaches them to that
        // parent.
        ParentID = parent != null ? parent.ID : -1;
        Position = target_unit.BoardPosition;

        // A card parent supplies PerformerCard, and a unit parent supplies PerformerUnit. Other
        // parents leave both null.
        if (parent is CardActionPlay)
        {
            PerformerCard = ( parent as CardActionPlay ).CardReference;
        }
        else if( parent is UnitActionBase )
        {
            PerformerUnit = ( parent as UnitActionBase ).Unit;
        }
    }

    public BattleEventTargeted(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
        : base(battle, units, event_dict)
    {
        IDictionary data_dict = get_data_dictionary(event_dict);
        if (data_dict == null)
        {
            return;
        }

        // If the performer cannot be resolved, the targeting method is left unparsed and
        // IsTargetProbabalistic stays false.
        if (!set_performer(units, data_dict, battle.CardManager))
        {
            return;
        }

        // get the optional targeting method (determines if the target was an avoidable miss)
        string target_method = null;
        this.IsTargetProbabalistic = DictHelper.try_get_object<string>(data_dict, KEY_TARGET_METHOD, out target_method, false) && target_method == "P";
    }

    //
    // Properties
	//

    public bool IsEffectProbabalistic { get; protected set; }

    public bool IsTargetProbabalistic { get; protected set; }

    /// <summary>
    /// A reference to the card that performed the damage.
    /// </summary>
    public CardReferenceBase PerformerCard
    {
        get; protected set;
    }

    /// <summary>
    /// Gets the unit that performed the tiled action.
    /// </summary>
    public UnitBase PerformerUnit
    {
        get; protected set;
    }

    public override bool IsProbabalistic { get { return this.IsEffectProbabalistic || this.IsTargetProbabalistic; } }
    /// <summary>
    /// This replaces the base ID check, so a targeted event is valid whenever it has a position,
    /// even with ID -1.
    /// </summary>
    public override bool IsValid { get { return this.Position != null; } }
    protected override string KeyPosition { get { return KEY_TARGET_POSITION; } }
    protected override string KeyUnitID { get { return KEY_TARGET_ID; } }

    //
    //
    // Public Methods
    //
    //

	/// <summary>
	/// Grabs the performer of the action.
	/// </summary>
	public IDamageSource Performer
    {
        get
        {
            // The unit takes priority over the card when both are set.
            IDamageSource performer = PerformerUnit as IDamageSource;
            performer = performer ?? PerformerCard as IDamageSource;
            return performer;
        }
    }

    /// <summary>
    /// Targeted events report no target tiles of their own, so the list is only cleared.
    /// </summary>
    public override void get_target_tiles(ref List<IntVector2> targets)
    {
        if (targets == null)
        {
            targets = new List<IntVector2>();
        }
        else
        {
            targets.Clear();
        }
    }

    /// <summary>
    /// Traverses the parent action chain to get the first, free-standing unit action that
    /// started this action (which may be an indirect parent, like when the unit action
    /// triggered a card that then uses this targeted event).
    /// </summary>
    public UnitActionBase find_source_unit_action()
    {
        BattleEventBase check_parent = this.Parent;
        while (check_parent != null)
        {
            UnitActionBase unit_action = check_parent as UnitActionBase;
            if (unit_action == null)
            {
                CardActionPlay card_action = check_parent as CardActionPlay;
                if (card_action != null)
                {
                    // A card play is traced through the tower ability action that started it.
                    unit_action = card_action.TowerAbilityAction;
                }
            }

            // The chain only ends at a unit action performed by this event's own PerformerUnit.
            // Other unit actions along the way are skipped.
            if (unit_action != null && unit_action.Unit == PerformerUnit)
            {
                return unit_action;
            }

            check_parent = check_parent.Parent;
        }
        return null;
    }

    //
    // Helper Methods
    //
	
    protected override void on_begin()
    {
        // trigger all tiled events directly below this event
        base.on_begin();

        this.trigger_flyoffs();

        // trigger splash damage inline, do not wait for animations
        if (PendingEvents.Count > 0 && PendingEvents[0].IsSplash)
        {
            // Only a run of consecutive splash children starting at index 0 is triggered.
            // Non-splash children wait for their own trigger.
            this.trigger_sub_events(0, true);
        }
    }
	
	//
	// Helper Methods
	//

    private bool set_performer(IDictionary<int, UnitBase> units, IDictionary data, CardManager card_manager)
    {
        if (card_manager == null)
        {
            return false;
        }

        // check for performer_base_id: Card, for spells
        string card_id = null;
        if (DictHelper.try_get_object<string>(data, KEY_PREFORMER_BASE_ID, out card_id, false) && !string.IsNullOrEmpty(card_id))
        {
            int card_level = -1;
            // A card performer needs a level. Without one, the whole performer lookup fails.
            if (!DictHelper.try_get_int(data, KEY_PERFORMER_LEVEL, out card_level, true))
            {
                return false;
            }
            PerformerCard = card_manager.get_card_reference(card_id, card_level);

            if (PerformerCard == null)
            {
                return false;
            }

            // Spells have no performing unit, so the unit lookup is skipped. Other cards may set
            // both a card and a unit.
            if (PerformerCard.CardType == CardType.Spell)
            {
                // Skip the unit for Spells
                return true;
            }
        }

        // if unit is present, use instead of card
        // check for performer_unit_id: Id, for units
        int performer_id = -1;
        // IDs of 0 or below and IDs missing from units are ignored, and the lookup still succeeds.
        if (DictHelper.try_get_int(data, KEY_PERFORMER_UNIT_ID, out performer_id, false) && performer_id > 0)
        {
            UnitBase performer_unit = null;
            if (units.TryGetValue(performer_id, out performer_unit))
            {
                PerformerUnit = performer_unit;
            }
        }

        return true;
    }

	//
	// Data
	//

    // JSON keys

    private const string KEY_PERFORMER_UNIT_ID = "performer_unit_id";
    private const string KEY_PREFORMER_BASE_ID = "performer_base_id";
    private const string KEY_PERFORMER_LEVEL = "performer_level";
    private const string KEY_TARGET_ID = "target_unit_id";
    private const string KEY_TARGET_METHOD = "target_method";
    private const string KEY_TARGET_POSITION = "target_position";
}
