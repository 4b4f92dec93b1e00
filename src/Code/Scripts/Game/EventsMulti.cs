/*
 * Two payloads for matchmaking start and end notifications. Each copies battle type, game mode and
 * tutorial ID from a BattleMetaData, then adds either the source or the result.
 */
using UnityEngine;
using SRF;
using SelvoTro.Networking;

/* Multiplayer -> UI */
public struct OnMatchMakingBeginEventData
{
    public string Source;
    public BattleType BattleType;
    public GameMode GameMode;
    public string TutorialID;

    public OnMatchMakingBeginEventData(string source, BattleMetaData meta_data)
    {
        Source = source;
        BattleType = meta_data.BattleType;
        GameMode = meta_data.GameMode;
        TutorialID = meta_data.TutorialID;
    }
}

public struct OnMatchMakingEndEventData
{
    /// <summary>
    /// Result carries the matchmaking outcome next to the same three metadata fields as the begin
    /// payload.
    /// </summary>
    public MatchMakingResult Result;
    public BattleType BattleType;
    public GameMode GameMode;
    public string TutorialID;

    public OnMatchMakingEndEventData(MatchMakingResult result, BattleMetaData meta_data)
    {
        Result = result;
        BattleType = meta_data.BattleType;
        GameMode = meta_data.GameMode;
        TutorialID = meta_data.TutorialID;
    }
}
