/// <summary>
/// Legendary card loot drop notice that shows the raw server message key.
/// </summary>
public class ChatMessagePlayerFoundCard : ChatMessageBase
{
	public ChatMessagePlayerFoundCard()
	{
	}
}
