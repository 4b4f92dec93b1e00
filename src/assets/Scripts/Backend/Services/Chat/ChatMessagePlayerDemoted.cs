/// <summary>
/// Demotion notice naming P2 and the role found after the last '|' in the message key.
/// </summary>
public class ChatMessagePlayerDemoted : ChatMessageBase
{
	public ChatMessagePlayerDemoted()
	{
	}

	protected override string localize_message()
	{
		string role = parse_display_role(MessageKey);
		return Localization.Format("LABEL_CLAN_CHAT_PLAYER_WAS_DEMOTED",
			P2DisplayName, role);
	}
}
