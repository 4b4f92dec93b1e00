/// <summary>
/// Legendary chest loot drop notice that shows the raw server message key.
/// </summary>
public class ChatMessagePlayerFoundChest : ChatMessageBase
{
	public ChatMessagePlayerFoundChest()
	{
	}
}
