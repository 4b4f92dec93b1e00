/*
 * Emote picker for a battle. On show, image and text slots are filled by index from EmoteManager's
 * lists, and slots beyond a list's length stay empty. Clicking any emote slot while showing sends
 * that emote through the battle and dismisses the popup. Dismissing clears the battle and empties
 * every slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupBattleEmotes : PopupBase
{
	[SerializeField] private UIGrid m_grid_images;
	[SerializeField] private UIGrid m_grid_text;

	private Battle						m_battle;
	private WidgetEmoteSlot[]			m_slots_image;
	private WidgetEmoteSlot[]			m_slots_text;

	/// <summary>
	/// With a null battle the popup is not shown, so m_battle is set whenever clicks are handled.
	/// </summary>
	public void show(Battle battle)
	{
		m_battle = battle;

		if (m_battle != null)
			show(UIShowSource.Untracked);
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		WidgetEmoteSlot.on_emote_click_event += on_emote_click_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		WidgetEmoteSlot.on_emote_click_event -= on_emote_click_listener;
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		m_battle = null;

		for (int i = 0; i < m_slots_image.Length; i++)
			m_slots_image[i].populate(null);

		for (int i = 0; i < m_slots_text.Length; i++)
			m_slots_text[i].populate(null);
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		List<EmoteImage> emotes_image = MonoBehaviourSingleton<EmoteManager>.Instance.EmotesImage;
		for (int i = 0; i < m_slots_image.Length; i++)
			m_slots_image[i].populate(emotes_image.is_index_valid(i) ? emotes_image[i] : null);

		List<EmoteText> emotes_text = MonoBehaviourSingleton<EmoteManager>.Instance.EmotesText;
		for (int i = 0; i < m_slots_text.Length; i++)
			m_slots_text[i].populate(emotes_text.is_index_valid(i) ? emotes_text[i] : null);
	}

	private void on_emote_click_listener(EmoteBase emote)
	{
		if (!IsShowing)
			return;
		
		// The IsShowing check above matters because every emote slot raises this event, not only
		// the slots in this popup.
		m_battle.send_emote(emote);

		dismiss();
	}

	protected override void Awake()
	{
		base.Awake();

		// Only direct children of each grid become slots.
		m_slots_image	= m_grid_images.GetComponentsInDirectChildren<WidgetEmoteSlot>();
		m_slots_text	= m_grid_text.GetComponentsInDirectChildren<WidgetEmoteSlot>();
	}
}
