using UnityEngine;

/// <summary>
/// A status effect of a unit (attack buff, disarm, freeze, haste...) in the battle's unit info panel: the effect's icon,
/// hidden when the slot has no effect.
/// </summary>
public class WidgetStatusEffect : MonoBehaviour
{
	#region Serialized Fields
	[SerializeField] private UISprite m_sprite_status_effect;
	#endregion

	#region Public Methods
	public void populate(StatusEffectType status_effect_type)
	{
		string sprite_name;
		if (status_effect_type == StatusEffectType.Invalid
			|| !StatusEffectHelper.SPRITE_NAMES.TryGetValue(status_effect_type, out sprite_name)
			|| string.IsNullOrEmpty(sprite_name))
		{
			NGUITools.SetActive(this, false);
			return;
		}

		NGUITools.SetActive(this, true);
		m_sprite_status_effect.spriteName = sprite_name;
	}
	#endregion
}
