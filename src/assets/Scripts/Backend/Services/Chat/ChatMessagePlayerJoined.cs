/// <summary>
/// Join notice whose localized text names only P1's display name.
/// </summary>
public class ChatMessagePlayerJoined : ChatMessageBase
{
	public ChatMessagePlayerJoined()
	{
	}

	protected override string localize_message()
	{
		return Localization.Format("LABEL_CLAN_CHAT_PLAYER_JOINED_CLAN", P1DisplayName);
	}
}
