/*
 * Shows one card ability's sprite and a line combining its display name and description, using
 * NGUI color markup. If either string is missing for the ability type, the widget is hidden
 * instead.
 */
using UnityEngine;

public class WidgetCardAbility : MonoBehaviour
{
	private const string DESCRIPTION_FORMAT = "[000000]{0} - [-][6c5237] {1}";

	[SerializeField] private UILabel m_label_description;
	[SerializeField] private UISprite m_sprite_ability;

	public void populate(CardAbilityType ability_type)
	{
		string name;
		if (!StringDefinitions.DISPLAY_NAMES_CARD_ABILITY.TryGetValue(ability_type, out name))
		{
			NGUITools.SetActive(this, false);
			return;
		}

		string description = null;
		if (string.IsNullOrEmpty(description) && !StringDefinitions.DESCRIPTIONS_CARD_ABILITY.TryGetValue(ability_type, out description))
		{
			NGUITools.SetActive(this, false);
			return;
		}

		NGUITools.SetActive(this, true);
		m_label_description.text = string.Format(DESCRIPTION_FORMAT, name, description);
		MonoBehaviourSingleton<CardHelper>.Instance.set_sprite_name(ability_type, m_sprite_ability);
	}
}
