/*
 * Holds the visual parts of one inventory card slot: buttons, labels, sprites, marker groups,
 * tweens and a glow renderer. It exposes them to WidgetCardSlotInventory, which decides what they
 * show. Button clicks are forwarded through OnCardInfoClickedCallback and OnUseClickedCallback,
 * which the slot sets when it creates the controller. Awake caches the upgrade button component
 * and the glow material. set_clipping feeds that material the clip rectangle of the NGUI panel
 * around the card, and return_to_pool restores its render queue before the controller goes back to
 * the pool.
 */
using UnityEngine;

public class WidgetCardSlotInventoryController : ResourceBase
{
	/// <summary>
	/// Shader property IDs shared by all controllers. Any controller with a glow renderer sets them
	/// in Awake.
	/// </summary>
	private static int s_shader_property_clip_range;

	private static int s_shader_property_clip_sharpness;

	[SerializeField]
	private GameObject m_button_info;

	[SerializeField]
	private GameObject m_group_card_unselected;

	[SerializeField]
	private GameObject m_group_card_selected;

	[SerializeField]
	private GameObject m_button_upgrade;

	[SerializeField]
	private UILabel m_label_card_count;

	[SerializeField]
	private UILabel[] m_label_card_level;

	[SerializeField]
	private UILabel[] m_label_card_rarity;

	[SerializeField]
	private UILabel m_label_upgrade_cost;

	[SerializeField]
	private GameObject[] m_objects_upgrade_available;

	[SerializeField]
	private GameObject[] m_objects_has_new_upgrade;

	[SerializeField]
	private GameObject[] m_objects_is_new_and_untouched;

	[SerializeField]
	private UIPanel m_panel_selected;

	[SerializeField]
	private UISprite m_sprite_card_count_icon;

	[SerializeField]
	private UISprite m_sprite_card_count_progress_bar;

	[SerializeField]
	private UITweener[] m_tweens_upgrade_available;

	[SerializeField]
	private UITweener[] m_tweens_selected;

	[SerializeField]
	private MeshRenderer m_mesh_renderer_glow_extended;

	private Material m_material_glow_extended;

	private UIButton m_button_upgrade_component;

	/// <summary>
	/// The render queue the glow material had at Awake. It stays -1 when there is no glow renderer,
	/// and then resets do nothing because there is no material.
	/// </summary>
	private int m_default_glow_render_queue = -1;

	public System.Action OnCardInfoClickedCallback { get; set; }

	public System.Action OnUseClickedCallback { get; set; }

	public GameObject ButtonInfo
	{
		get
		{
			return m_button_info;
		}
	}

	public GameObject ButtonUpgrade
	{
		get
		{
			return m_button_upgrade;
		}
	}

	public UIButton ButtonUpgradeComponent
	{
		get
		{
			return m_button_upgrade_component;
		}
	}

	public UILabel LabelCardCount
	{
		get
		{
			return m_label_card_count;
		}
	}

	public UILabel[] LabelCardLevel
	{
		get
		{
			return m_label_card_level;
		}
	}

	public UILabel[] LabelCardRarity
	{
		get
		{
			return m_label_card_rarity;
		}
	}

	public UILabel LabelUpgradeCost
	{
		get
		{
			return m_label_upgrade_cost;
		}
	}

	public GameObject[] ObjectsHasNewUpgrade
	{
		get
		{
			return m_objects_has_new_upgrade;
		}
	}

	public GameObject[] ObjectsIsNewAndUntouched
	{
		get
		{
			return m_objects_is_new_and_untouched;
		}
	}

	public UIPanel PanelSelected
	{
		get
		{
			return m_panel_selected;
		}
	}

	public UISprite SpriteCardCountIcon
	{
		get
		{
			return m_sprite_card_count_icon;
		}
	}

	public UISprite SpriteCardCountProgressBar
	{
		get
		{
			return m_sprite_card_count_progress_bar;
		}
	}

	public UITweener[] TweensSelected
	{
		get
		{
			return m_tweens_selected;
		}
	}

	public void set_upgrade_available(bool available)
	{
		// The ready state plays the upgrade tweens forward and shows the marker objects. Otherwise
		// the tweens are reset and the objects hidden.
		if (available)
		{
			NGUITools.play_tweens(m_tweens_upgrade_available, true);
		}
		else
		{
			NGUITools.reset_tweens(m_tweens_upgrade_available);
		}
		NGUITools.SetActive(m_objects_upgrade_available, available);
	}

	public void set_clipping(UIPanel clipping_panel)
	{
		if (!(m_material_glow_extended == null))
		{
			// Without a clipping panel the shader keyword is turned off and the clip vectors are
			// left as they were.
			if (clipping_panel == null)
			{
				m_material_glow_extended.DisableKeyword("CARD_CLIPPING_ENABLED");
				return;
			}
			m_material_glow_extended.EnableKeyword("CARD_CLIPPING_ENABLED");
			Vector2 clipSoftness = clipping_panel.clipSoftness;
			Vector4 drawCallClipRange = clipping_panel.drawCallClipRange;
			// Sharpness is the clip range's z or w divided by the softness on that axis. For
			// example, 200 over a softness of 4 gives 50, and zero softness keeps 1000.
			Vector2 sharpness = new Vector2(1000f, 1000f);
			if (clipSoftness.x > 0f)
			{
				sharpness.x = drawCallClipRange.z / clipSoftness.x;
			}
			if (clipSoftness.y > 0f)
			{
				sharpness.y = drawCallClipRange.w / clipSoftness.y;
			}
			Vector2 viewport_bottom_left = UIManager.Camera2D.WorldToViewportPoint(clipping_panel.worldCorners[0]);
			Vector2 viewport_top_right = UIManager.Camera2D.WorldToViewportPoint(clipping_panel.worldCorners[2]);
			// The clip range is the panel's bottom-left corner in viewport space plus its width
			// and height there. For example, corners at (0.1, 0.2) and (0.9, 0.7) give (0.1, 0.2,
			// 0.8, 0.5).
			Vector4 clip_range = new Vector4(viewport_bottom_left.x, viewport_bottom_left.y, viewport_top_right.x - viewport_bottom_left.x, viewport_top_right.y - viewport_bottom_left.y);
			Vector4 clip_sharpness = new Vector4(sharpness.x, sharpness.y, 0f, 0f);
			m_material_glow_extended.SetVector(s_shader_property_clip_range, clip_range);
			m_material_glow_extended.SetVector(s_shader_property_clip_sharpness, clip_sharpness);
		}
	}

	public void set_card_selected_objects(bool selected, bool unselected)
	{
		// The two flags are independent, so both groups can be hidden at once, as the slot does
		// when it has no card or no inventory entry.
		NGUITools.SetActive(m_group_card_selected, selected);
		NGUITools.SetActive(m_group_card_unselected, unselected);
	}

	public void on_card_info_clicked()
	{
		if (this.OnCardInfoClickedCallback != null)
		{
			this.OnCardInfoClickedCallback();
		}
	}

	public void on_use_button_click()
	{
		if (this.OnUseClickedCallback != null)
		{
			this.OnUseClickedCallback();
		}
	}

	public void reset_glow_render_queue()
	{
		set_glow_render_queue(m_default_glow_render_queue);
	}

	public void set_glow_render_queue(int render_queue)
	{
		if ((bool)m_material_glow_extended)
		{
			m_material_glow_extended.renderQueue = render_queue;
		}
	}

	public override void return_to_pool()
	{
		// Restores the render queue first, so whoever takes this controller from the pool next
		// starts from the default.
		reset_glow_render_queue();
		base.return_to_pool();
	}

	private void Awake()
	{
		if ((bool)m_button_upgrade)
		{
			m_button_upgrade_component = m_button_upgrade.GetComponent<UIButton>();
		}
		if ((bool)m_mesh_renderer_glow_extended)
		{
			// Renderer.material gives this renderer its own material copy, so keyword, vector and
			// render queue changes stay on this controller.
			m_material_glow_extended = m_mesh_renderer_glow_extended.material;
			m_default_glow_render_queue = m_material_glow_extended.renderQueue;
			s_shader_property_clip_range = Shader.PropertyToID("_ClipRange");
			s_shader_property_clip_sharpness = Shader.PropertyToID("_ClipSharpness");
		}
	}
}
