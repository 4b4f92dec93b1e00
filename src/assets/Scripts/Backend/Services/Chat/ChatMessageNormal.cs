/// <summary>
/// Plain player chat message, also used for the local player's own messages.
/// </summary>
public class ChatMessageNormal : ChatMessageBase
{
	public ChatMessageNormal()
	{
	}
}
