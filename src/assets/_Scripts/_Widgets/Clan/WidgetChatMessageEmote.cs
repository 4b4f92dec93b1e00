/*
 * Emote chat row. After the base fill, it uses the message text as the EmoteManager key and fills
 * the emote slot; an unknown key leaves the slot as it was.
 */
using UnityEngine;

public class WidgetChatMessageEmote : WidgetChatMessageBase
{
	[SerializeField] private WidgetEmoteSlot m_widget_emote_slot;

	public override void populate(ISortable data)
	{
		base.populate(data);

		if (data == null)
		{
			return;
		}

		EmoteBase value = MonoBehaviourSingleton<EmoteManager>.Instance.get_emote(m_message.Message);
		if (value == null)
		{
			return;
		}

		m_widget_emote_slot.populate(value);
	}
}
