/// <summary>
/// Kick notice formatted with P2's display name first and then P1's.
/// </summary>
public class ChatMessagePlayerKicked : ChatMessageBase
{
	public ChatMessagePlayerKicked()
	{
	}

	protected override string localize_message()
	{
		return Localization.Format("LABEL_CLAN_CHAT_PLAYER_WAS_KICKED",
			P2DisplayName, P1DisplayName);
	}
}
