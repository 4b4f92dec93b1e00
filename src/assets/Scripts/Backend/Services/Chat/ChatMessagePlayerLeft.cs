/// <summary>
/// Leave notice whose localized text names only P1's display name.
/// </summary>
public class ChatMessagePlayerLeft : ChatMessageBase
{
	public ChatMessagePlayerLeft()
	{
	}

	protected override string localize_message()
	{
		return Localization.Format("LABEL_PLAYER_HAS_LEFT_THE_CLAN", P1DisplayName);
	}
}
