/// <summary>
/// Emote whose sender tag matches the local player; otherwise it behaves like the base type.
/// </summary>
public class ChatMessageEmoteSelf : ChatMessageBase
{
	public ChatMessageEmoteSelf()
	{
	}
}
