/// <summary>
/// Encapsulates a turn end battle event that happens between turn phases.  The turn end event is an instant event that simply represents
/// when a turn is over.
/// </summary>
public class BattleEventTurnEnd : BattleEventBase
{
	//
	// Constructors/Finalizer
	//

	// NOTE: playback is one frame in and determines immediately after it is constructed it will advance to the next event
	// in the queue
    public BattleEventTurnEnd() :
        base(NAME)
    {
    }

	//
	// Event Methods
	//

    protected override void on_begin()
    {
    }

	//
	// Data
	//
	
    public const string NAME = "turnEnd";
}
