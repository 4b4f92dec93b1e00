/// <summary>
/// Accepted join request notice; its displayed text is the unformatted server message key.
/// </summary>
public class ChatMessageJoinRequestAccepted : ChatMessageBase
{
	public ChatMessageJoinRequestAccepted()
	{
	}
}
