using System;

/// <summary>
/// What ClanManager.on_clan_request_join_response_event reports about a request to join a clan: the server's error code
/// (None when the request was sent), the request text as the profanity filter left it (PROFANE_TEXT), and the status and
/// end of the cooldown of the request already pending (JOIN_REQUEST_COOLDOWN).
/// </summary>
public class OnClanRequestJoinResponseEventData
{
	#region Properties
	public RESTfulServerCallBase.ErrorCode ErrorCode { get; set; }
	public string FilteredText { get; set; }
	public DateTime RequestCooldownEnd { get; set; }
	public ClanJoinStatus RequestStatus { get; set; }
	#endregion
}
