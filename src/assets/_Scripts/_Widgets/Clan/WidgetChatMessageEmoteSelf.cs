/*
 * Emote chat row. After the base fill, it looks up the emote named by the message text and fills
 * the slot; a null message or unknown emote leaves it unchanged.
 */
using UnityEngine;

public class WidgetChatMessageEmoteSelf : WidgetChatMessageBase
{
	[SerializeField] private WidgetEmoteSlot m_widget_emote_slot;

	public override void populate(ISortable data)
	{
		base.populate(data);
		if (m_message == null)
		{
			return;
		}
		EmoteBase emote = MonoBehaviourSingleton<EmoteManager>.Instance.get_emote(m_message.Message);
		if (emote == null)
		{
			return;
		}
		m_widget_emote_slot.populate(emote);
	}
}
