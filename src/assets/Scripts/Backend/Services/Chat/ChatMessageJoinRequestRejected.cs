/// <summary>
/// Rejection notice, formatted with the P2 display name first and then P1's.
/// </summary>
public class ChatMessageJoinRequestRejected : ChatMessageBase
{
	public ChatMessageJoinRequestRejected()
	{
	}

	protected override string localize_message()
	{
		return Localization.Format("LABEL_CLAN_CHAT_JOIN_REQUEST_REJECTED",
			P2DisplayName, P1DisplayName);
	}
}
