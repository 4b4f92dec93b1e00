/// <summary>
/// Chat emote from another player; its displayed text is the raw message key.
/// </summary>
public class ChatMessageEmote : ChatMessageBase
{
	public ChatMessageEmote()
	{
	}
}
