using UnityEngine;
using ArenaBreak;

/// Screen for viewing replays.
public class ScreenReplays : ScreenBase
{
}
