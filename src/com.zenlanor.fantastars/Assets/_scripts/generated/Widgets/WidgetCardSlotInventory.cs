using System;
using UnityEngine;

public class WidgetCardSlotInventory : WidgetCardSlot
{
	private enum CardSlotInventoryType
	{
		Invalid,
		Deck,
		DeckTower,
		Inventory,
		ReplacementCard = 4,
		Shop = 7,
		Request = 8
	}

	[SerializeField]
	private Transform m_controller_anchor;

	[SerializeField]
	private Vector3 m_card_size_selected = new Vector3(0.5f, 0.5f, 0.5f);

	[SerializeField]
	private bool m_is_card_drag_destination;

	[SerializeField]
	private float m_position_z_selected = -100f;

	[SerializeField]
	private float m_position_z_unselected;

	[SerializeField]
	private float m_progress_bar_max_width = 222f;

	[SerializeField]
	private bool m_select_enabled;

	[SerializeField]
	private bool m_show_new_and_untouched;

	[SerializeField]
	private bool m_show_upgrade_available;

	[SerializeField]
	private CardSlotInventoryType m_slot_type;

	private Transform m_button_upgrade_transform;

	private CardInventory m_card_inventory;

	private BoxCollider2D m_collider;

	private WidgetCardSlotInventoryController m_controller;

	private int m_count_override = -1;

	private bool m_is_controller_enabled = true;

	private bool m_is_selected;

	private Transform m_transform;

	private TweenRotation m_tween_rotation;

	public static event Action<WidgetCardSlotInventory> on_card_info_clicked_event;

	public static event Action<WidgetCardSlotInventory> on_use_button_clicked_event;

	public bool TutorialLocked { get; set; }

	public WidgetCardSlotInventoryController Controller
	{
		get
		{
			if ((UnityEngine.Object)m_controller == (UnityEngine.Object)null)
			{
				switch (m_slot_type)
				{
				case CardSlotInventoryType.Deck:
					m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerDeck>();
					break;
				case CardSlotInventoryType.DeckTower:
					m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerDeckTower>();
					break;
				case CardSlotInventoryType.Inventory:
					m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerInventory>();
					break;
				case CardSlotInventoryType.ReplacementCard:
					m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerReplacementCard>();
					break;
				case CardSlotInventoryType.Shop:
					m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerShop>();
					break;
				case CardSlotInventoryType.Request:
					m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerRequest>();
					break;
				}
				Transform parent = ((!((UnityEngine.Object)m_controller_anchor != (UnityEngine.Object)null)) ? m_transform : m_controller_anchor);
				GameHelper.add_child_to_parent(m_controller.transform, parent);
				m_controller.OnCardInfoClickedCallback = on_card_info_clicked;
				m_controller.OnUseClickedCallback = on_use_button_click;
				NGUITools.SetActive(m_controller, true);
			}
			return m_controller;
		}
	}

	public Vector3 ButtonUpgradePosition
	{
		get
		{
			if ((UnityEngine.Object)Controller.ButtonUpgrade != (UnityEngine.Object)null)
			{
				if ((UnityEngine.Object)m_button_upgrade_transform == (UnityEngine.Object)null)
				{
					m_button_upgrade_transform = Controller.ButtonUpgrade.transform;
				}
				return m_button_upgrade_transform.position;
			}
			return MathHelper.VECTOR3_ZERO;
		}
	}

	public int CountOverride
	{
		get
		{
			return m_count_override;
		}
		set
		{
			m_count_override = value;
			refresh();
		}
	}

	public bool IsCardShakeEnabled
	{
		get
		{
			if ((UnityEngine.Object)m_tween_rotation == (UnityEngine.Object)null)
			{
				return false;
			}
			return m_tween_rotation.enabled;
		}
		set
		{
			if (!((UnityEngine.Object)m_tween_rotation == (UnityEngine.Object)null))
			{
				if (!value)
				{
					m_tween_rotation.transform.localRotation = Quaternion.identity;
				}
				m_tween_rotation.enabled = value;
			}
		}
	}

	public bool IsControllerEnabled
	{
		get
		{
			return m_is_controller_enabled;
		}
		set
		{
			if (m_is_controller_enabled != value)
			{
				m_is_controller_enabled = value;
				if (!m_is_controller_enabled)
				{
					set_selected(false);
				}
			}
		}
	}

	public bool IsCardDragDestination
	{
		get
		{
			return m_is_card_drag_destination;
		}
	}

	public bool IsSelected
	{
		get
		{
			return m_is_selected;
		}
	}

	public Transform Transform
	{
		get
		{
			return m_transform;
		}
	}

	public CardInventory Inventory
	{
		get
		{
			if (m_card_inventory == null && CardReference != null)
			{
				Main.CardManager.Inventory.TryGetValue(CardReference.BaseID, out m_card_inventory);
			}
			return m_card_inventory;
		}
	}

	public void clear_new_flags()
	{
		if (Inventory != null)
		{
			Inventory.HasNewUpgrade = false;
			NGUITools.SetActive(Controller.ObjectsHasNewUpgrade, false);
			Inventory.IsNewAndUntouched = false;
			NGUITools.SetActive(Controller.ObjectsIsNewAndUntouched, false);
		}
	}

	public override WidgetCardExternalBase detach_card()
	{
		m_card_inventory = null;
		return base.detach_card();
	}

	public override void localize_strings()
	{
		base.localize_strings();
		refresh();
	}

	public override bool set_card(CardReferenceBase card, bool force = false)
	{
		if (!base.set_card(card, force))
		{
			if ((UnityEngine.Object)m_controller != (UnityEngine.Object)null)
			{
				m_controller.set_card_selected_objects(false, false);
			}
			m_is_selected = false;
			refresh();
			return false;
		}
		refresh();
		return true;
	}

	protected override void create_card(CardReferenceBase card)
	{
		base.create_card(card);
		if (!(card == null))
		{
			refresh();
			set_selected(m_is_selected);
		}
	}

	public void on_card_info_clicked()
	{
		if (CardReference != null && on_card_info_clicked_event != null)
		{
			on_card_info_clicked_event(this);
		}
	}

	public void on_use_button_click()
	{
		if (!(CardReference == null) && !TutorialLocked && on_use_button_clicked_event != null)
		{
			on_use_button_clicked_event(this);
		}
	}

	public void set_selected(bool is_selected)
	{
		if (Inventory == null || CardReference == null)
		{
			if ((UnityEngine.Object)m_controller != (UnityEngine.Object)null)
			{
				m_controller.set_card_selected_objects(false, false);
			}
			return;
		}
		bool was_selected = m_is_selected;
		m_is_selected = is_selected;
		Controller.set_card_selected_objects(is_selected, !is_selected);
		if (was_selected != is_selected)
		{
			Vector3 localPosition = m_transform.localPosition;
			localPosition.z = (is_selected ? m_position_z_selected : m_position_z_unselected);
			m_transform.localPosition = localPosition;
			UIHelper.play_tweens(Controller.TweensSelected, is_selected, true);
			if ((UnityEngine.Object)m_widget_card != (UnityEngine.Object)null)
			{
				m_widget_card.LocalScale = m_card_size;
				Vector3 resize_target = ((!is_selected) ? m_card_size : m_card_size_selected);
				m_widget_card.resize(resize_target, true, MonoBehaviourSingleton<CardHelper>.Instance.AnimationCurveSelectCardInventory, MonoBehaviourSingleton<CardHelper>.Instance.DurationSelectInventoryScale);
			}
		}
	}

	public override void reset()
	{
		base.reset();
		if ((UnityEngine.Object)m_controller != (UnityEngine.Object)null)
		{
			if (m_slot_type != CardSlotInventoryType.Invalid)
			{
				m_controller.return_to_pool();
				m_controller = null;
			}
			else
			{
				Controller.set_card_selected_objects(false, true);
			}
		}
		m_count_override = -1;
		m_card_inventory = null;
	}

	protected override void OnClick()
	{
		if (!m_select_enabled)
		{
			return;
		}
		if (Inventory != null && m_is_controller_enabled)
		{
			set_selected(!m_is_selected && CardReference != null);
			refresh();
		}
		base.OnClick();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		refresh();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		reset();
	}

	protected override void Awake()
	{
		base.Awake();
		m_transform = base.transform;
		m_collider = GetComponentInChildren<BoxCollider2D>(true);
		m_tween_rotation = m_card_anchor.GetComponent<TweenRotation>();
		if (m_slot_type == CardSlotInventoryType.Invalid)
		{
			m_controller = GetComponentInChildren<WidgetCardSlotInventoryController>();
		}
		WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_selected_listener;
		CardInventory.on_inventory_updated_event += on_inventory_updated_listener;
		CardManager.on_predict_card_count_delta_event += on_predict_card_count_delta_listener;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_selected_listener;
		CardInventory.on_inventory_updated_event -= on_inventory_updated_listener;
		CardManager.on_predict_card_count_delta_event -= on_predict_card_count_delta_listener;
	}

	private void refresh()
	{
		bool flag = CardReference != null;
		if ((UnityEngine.Object)m_collider != (UnityEngine.Object)null)
		{
			m_collider.enabled = flag;
		}
		WidgetCardSlotInventoryController controller = Controller;
		NGUITools.SetActive(controller, flag);
		if (!flag)
		{
			return;
		}
		UIHelper.set_text(controller.LabelCardLevel, StringDefinitions.build_card_level(CardReference, Localization.Get("LABEL_MAX_LEVEL")), Color.white);
		UIHelper.set_text(controller.LabelCardRarity, StringDefinitions.DISPLAY_NAMES_CARD_RARITY[CardReference.Rarity], Color.white);
		int value = CardReference.CardDefinition.get_first_upgrade_card_requirement(-1);
		int predicted_card_count = Main.CardManager.get_predicted_card_count(CardReference.BaseID);
		bool flag2 = CardReference.can_upgrade(predicted_card_count, value);
		bool value2 = false;
		bool flag3 = false;
		bool flag4 = predicted_card_count < 1;
		PlayerResourceChangeData value3 = null;
		if (Inventory == null)
		{
			set_selected(false);
		}
		else
		{
			value2 = Inventory.Card.IsMaxLevel;
			predicted_card_count = ((m_count_override >= 0) ? m_count_override : predicted_card_count);
			value = Inventory.UpgradeRequirement;
			flag2 = Inventory.can_upgrade(predicted_card_count);
			flag3 = Inventory.HasNewUpgrade;
			flag4 = Inventory.IsNewAndUntouched && m_slot_type != CardSlotInventoryType.Shop;
			value3 = Inventory.Cost;
		}
		float num = 0f;
		num = ((value <= 0) ? 0f : ((float)predicted_card_count / (float)value));
		bool show_upgrade_available = m_show_upgrade_available && flag3 && ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE.Value;
		bool show_new_and_untouched = m_show_new_and_untouched && flag4 && !show_upgrade_available && ABVariables.TUTORIAL_NEW_CARD_UX_ACTIVE.Value;
		NGUITools.SetActive(controller.ObjectsHasNewUpgrade, show_upgrade_available);
		NGUITools.SetActive(controller.ObjectsIsNewAndUntouched, show_new_and_untouched);
		if ((UnityEngine.Object)controller.LabelCardCount != (UnityEngine.Object)null)
		{
			controller.LabelCardCount.text = ((value2 && predicted_card_count >= value) ? Localization.Get("LABEL_MAX") : StringDefinitions.build_card_count(predicted_card_count, value));
		}
		CardHelper instance = MonoBehaviourSingleton<CardHelper>.Instance;
		if ((UnityEngine.Object)controller.SpriteCardCountIcon != (UnityEngine.Object)null)
		{
			if (value2)
			{
				controller.SpriteCardCountIcon.spriteName = instance.SpriteNameCardCountIconMaxLevel;
			}
			else if (flag2)
			{
				controller.SpriteCardCountIcon.spriteName = instance.SpriteNameCardCountIconUpgradeReady;
			}
			else
			{
				controller.SpriteCardCountIcon.spriteName = instance.SpriteNameCardCountIconNormal;
			}
		}
		if ((UnityEngine.Object)controller.SpriteCardCountProgressBar != (UnityEngine.Object)null)
		{
			if (value2)
			{
				controller.SpriteCardCountProgressBar.spriteName = instance.SpriteNameCardCountProgressBarMaxLevel;
			}
			else if (flag2)
			{
				controller.SpriteCardCountProgressBar.spriteName = instance.SpriteNameCardCountProgressBarUpgradeReady;
			}
			else
			{
				controller.SpriteCardCountProgressBar.spriteName = instance.SpriteNameCardCountProgressBarNormal;
			}
			controller.set_upgrade_available(flag2);
			controller.SpriteCardCountProgressBar.width = (int)Mathf.Lerp(0f, m_progress_bar_max_width, num);
		}
		if ((UnityEngine.Object)controller.ButtonUpgrade != (UnityEngine.Object)null)
		{
			controller.ButtonUpgrade.SetActive(flag2);
			controller.ButtonUpgradeComponent.IsAvailable = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(value3);
		}
		if ((UnityEngine.Object)controller.ButtonInfo != (UnityEngine.Object)null)
		{
			controller.ButtonInfo.SetActive(m_slot_type == CardSlotInventoryType.Request || !flag2);
		}
		if ((UnityEngine.Object)controller.LabelUpgradeCost != (UnityEngine.Object)null && value3 != null)
		{
			controller.LabelUpgradeCost.text = value3.Amount.ToString();
		}
		if ((UnityEngine.Object)m_widget_card != (UnityEngine.Object)null)
		{
			controller.set_clipping(m_widget_card.ClippingPanel);
		}
	}

	private void on_card_slot_selected_listener(WidgetCardSlot slot)
	{
		if (base.gameObject.activeInHierarchy && !((UnityEngine.Object)slot == (UnityEngine.Object)this) && m_select_enabled)
		{
			set_selected(false);
		}
	}

	private void on_inventory_updated_listener(CardInventory inventory)
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (!Main.CardManager.IsSetup || CardReference == null)
		{
			return;
		}
		if (Inventory == null && (object)CardReference.CardDefinition == (object)inventory.Card.CardDefinition && !set_card(inventory.Card))
		{
			return;
		}
		if (Inventory == null || (object)Inventory != (object)inventory)
		{
			return;
		}
		refresh();
	}

	private void on_predict_card_count_delta_listener(string card_id)
	{
		if (base.gameObject.activeInHierarchy && Main.CardManager.IsSetup && CardReference != null)
		{
			refresh();
		}
	}
}
