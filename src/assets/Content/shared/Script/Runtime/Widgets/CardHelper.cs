/*
 * Holds the Inspector-set look that card widgets share: scaling curves, the shading values for
 * darkened or desaturated cards, the rarity colours, and the sprite names for the card count
 * display. It also turns an ability or stat type into an icon sprite name. Widgets read these
 * through the singleton instance that Awake assigns. The only logic is the rarity-to-colour switch
 * and the sprite-name formatting.
 */
using UnityEngine;

/// <summary>
/// The look shared by every card widget: the scaling curves and durations of card widgets, the darkened and desaturated
/// shading of cards, the colors of the rarities and the sprites of the card count display, of abilities and of stats.
/// </summary>
public class CardHelper : MonoBehaviourSingleton<CardHelper>
{
	#region Fields
	/// <summary>
	/// Scaling curve for card widgets in a battle; the next two fields hold the inventory selection
	/// curve and its duration in seconds.
	/// </summary>
	[SerializeField] private AnimationCurveVector3Base m_animation_curve_battle_scaling;
	[SerializeField] private AnimationCurveVector3Base m_animation_curve_select_card_inventory;
	[SerializeField] private float m_duration_select_inventory_scale = 0.15f;

	/// <summary>
	/// Darkening and desaturation settings for a card's shading. This class only exposes them; the
	/// widgets apply them.
	/// </summary>
	[SerializeField] private float m_darken_percent = 0.5f;
	[SerializeField] private float m_desaturate_amount_default = 1.0f;
	[SerializeField] private Color m_desaturate_color_default = new Color(0.6f, 0.6f, 0.6f, 1.0f);
	[SerializeField] private Shader m_shader_card_desaturate;
	[SerializeField] private Color m_shader_color_default = Color.white;

	/// <summary>
	/// One colour for each named rarity. get_color returns these.
	/// </summary>
	[SerializeField] private Color m_color_rarity_common = new Color(0.85f, 0.85f, 0.85f, 1.0f);
	[SerializeField] private Color m_color_rarity_rare = new Color(1.0f, 0.6f, 0.15f, 1.0f);
	[SerializeField] private Color m_color_rarity_epic = new Color(0.75f, 0.3f, 1.0f, 1.0f);
	[SerializeField] private Color m_color_rarity_legendary = new Color(1.0f, 0.85f, 0.2f, 1.0f);
	/// <summary>
	/// Used for CardRarity.Invalid and for any value outside the four named rarities.
	/// </summary>
	[SerializeField] private Color m_color_rarity_none = Color.white;

	/// <summary>
	/// The card count display has three states (normal, upgrade ready, max level), each with an
	/// icon and a progress-bar sprite.
	/// </summary>
	[SerializeField] private string m_sprite_name_card_count_icon_max_level = "card_count_icon_max_level";
	[SerializeField] private string m_sprite_name_card_count_icon_normal = "card_count_icon_normal";
	[SerializeField] private string m_sprite_name_card_count_icon_upgrade_ready = "card_count_icon_upgrade_ready";
	[SerializeField] private string m_sprite_name_card_count_progress_bar_max_level = "card_count_progress_bar_max_level";
	[SerializeField] private string m_sprite_name_card_count_progress_bar_normal = "card_count_progress_bar_normal";
	[SerializeField] private string m_sprite_name_card_count_progress_bar_upgrade_ready = "card_count_progress_bar_upgrade_ready";

	// Ability and stat icons are named after the ability or stat, e.g. "icon_ability_Taunt", "icon_stat_HP".
	[SerializeField] private string m_sprite_name_format_ability = "icon_ability_{0}";
	[SerializeField] private string m_sprite_name_format_stat = "icon_stat_{0}";
	#endregion

	#region Properties
	/// <summary>
	/// Read-only pass-throughs. Nothing in this class changes the serialized values at runtime.
	/// </summary>
	public AnimationCurveVector3Base AnimationCurveBattleScaling { get { return m_animation_curve_battle_scaling; } }
	public AnimationCurveVector3Base AnimationCurveSelectCardInventory { get { return m_animation_curve_select_card_inventory; } }
	public float DurationSelectInventoryScale { get { return m_duration_select_inventory_scale; } }

	public float DarkenPercent { get { return m_darken_percent; } }
	public float DesaturateAmountDefault { get { return m_desaturate_amount_default; } }
	public Color DesaturateColorDefault { get { return m_desaturate_color_default; } }
	public Shader ShaderCardDesaturate { get { return m_shader_card_desaturate; } }
	public Color ShaderColorDefault { get { return m_shader_color_default; } }

	public string SpriteNameCardCountIconMaxLevel { get { return m_sprite_name_card_count_icon_max_level; } }
	public string SpriteNameCardCountIconNormal { get { return m_sprite_name_card_count_icon_normal; } }
	public string SpriteNameCardCountIconUpgradeReady { get { return m_sprite_name_card_count_icon_upgrade_ready; } }
	public string SpriteNameCardCountProgressBarMaxLevel { get { return m_sprite_name_card_count_progress_bar_max_level; } }
	public string SpriteNameCardCountProgressBarNormal { get { return m_sprite_name_card_count_progress_bar_normal; } }
	public string SpriteNameCardCountProgressBarUpgradeReady { get { return m_sprite_name_card_count_progress_bar_upgrade_ready; } }
	#endregion

	#region Methods
	/// <summary>Colors a label in the color of a rarity (no rarity: the default color).</summary>
	public void set_color(CardRarity rarity, UILabel label)
	{
		// A null label is ignored.
		if (label == null)
		{
			return;
		}
		// The colour comes from get_color, so Invalid gets m_color_rarity_none.
		label.color = get_color(rarity);
	}

	/// <summary>Shows an ability's icon on a sprite.</summary>
	public void set_sprite_name(CardAbilityType ability_type, UISprite sprite)
	{
		if (sprite == null)
		{
			return;
		}
		// string.Format writes the enum's name, and a value with no name is written as its number.
		sprite.spriteName = string.Format(m_sprite_name_format_ability, ability_type);
	}

	/// <summary>Shows a stat's icon on a sprite; a sprite for no stat is hidden.</summary>
	public void set_sprite_name(CardStatType stat_type, UISprite sprite)
	{
		if (sprite == null)
		{
			return;
		}
		// For Invalid the sprite is hidden, but its name is still set to the Invalid icon name.
		// Showing it again needs a later call with a real stat.
		NGUITools.SetActive(sprite.gameObject, stat_type != CardStatType.Invalid);
		sprite.spriteName = string.Format(m_sprite_name_format_stat, stat_type);
	}

	private Color get_color(CardRarity rarity)
	{
		// Invalid (-1) falls through to default along with any unnamed value.
		switch (rarity)
		{
			case CardRarity.Common:
				return m_color_rarity_common;
			case CardRarity.Rare:
				return m_color_rarity_rare;
			case CardRarity.Epic:
				return m_color_rarity_epic;
			case CardRarity.Legendary:
				return m_color_rarity_legendary;
			default:
				return m_color_rarity_none;
		}
	}
	#endregion

	#region Unity
	private void Awake()
	{
		// Assigns this object as the instance that card widgets read these settings from.
		MonoBehaviourSingleton<CardHelper>.Instance = this;
	}
	#endregion
}
