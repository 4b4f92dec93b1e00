using UnityEngine;

/// <summary>
/// A tutorial's overlay on an expanding card: a hint for what was done to the card (played, or long-pressed for its
/// details) and callouts of the stats that the card's kind shows.
/// </summary>
public class WidgetCardOverlay : ResourceBase
{
	#region Constants
	private const string KEY_HINT_CARD_PLAY = "TUTORIAL_CARD_OVERLAY_CARD_PLAY";
	private const string KEY_HINT_LONG_PRESS_CARD = "TUTORIAL_CARD_OVERLAY_LONG_PRESS_CARD";
	private const string KEY_HINT_LONG_PRESS_UNIT = "TUTORIAL_CARD_OVERLAY_LONG_PRESS_UNIT";
	#endregion

	#region Fields
	[SerializeField] private UILabel m_label_hint;
	[SerializeField] private GameObject[] m_displays_unit;
	[SerializeField] private GameObject[] m_displays_spell;
	[SerializeField] private GameObject[] m_displays_mana_coin;

	private CardExpandSource m_source = CardExpandSource.Invalid;
	#endregion

	#region Methods
	public void populate(WidgetCardBase widget_card, CardExpandSource source)
	{
		m_source = source;

		WidgetCardExternalBase card_external = widget_card as WidgetCardExternalBase;
		CardType card_type = (card_external != null && card_external.CardReference != null) ? card_external.CardReference.CardType : CardType.Invalid;
		NGUITools.SetActive(m_displays_unit, card_type == CardType.Unit);
		NGUITools.SetActive(m_displays_spell, card_type == CardType.Spell || card_type == CardType.Tower);
		NGUITools.SetActive(m_displays_mana_coin, widget_card is WidgetCardManaCoin);

		localize_strings();
	}

	public override void localize_strings()
	{
		base.localize_strings();
		if (m_label_hint == null)
		{
			return;
		}

		string key = get_hint_key(m_source);
		NGUITools.SetActive(m_label_hint.gameObject, key != null);
		m_label_hint.text = key != null ? Localization.Get(key) : string.Empty;
	}

	public override void return_to_pool()
	{
		m_source = CardExpandSource.Invalid;
		base.return_to_pool();
	}

	private static string get_hint_key(CardExpandSource source)
	{
		switch (source)
		{
			case CardExpandSource.CardPlay:
				return KEY_HINT_CARD_PLAY;
			case CardExpandSource.LongPressCard:
				return KEY_HINT_LONG_PRESS_CARD;
			case CardExpandSource.LongPressUnit:
				return KEY_HINT_LONG_PRESS_UNIT;
			default:
				return null;
		}
	}
	#endregion
}
