/*
 * Shows one card in an inventory-style slot and keeps its count, level, rarity, upgrade and
 * new-card markers in step with the player's card data. Each slot uses a controller that holds its
 * visuals. Typed slots get it lazily from UIPrefabReferences by slot type, and Invalid slots use
 * the child controller found in Awake. refresh() reads the card reference, the cached
 * CardInventory and predicted counts from Main.CardManager and pushes the result into that
 * controller, while set_selected moves, tweens and rescales the card as selection changes. Static
 * events from other slots, inventories and count predictions trigger deselection or refresh, and
 * disabling the slot resets it and returns a pooled controller.
 */
using System;
using UnityEngine;

public class WidgetCardSlotInventory : WidgetCardSlot
{
	/// <summary>
	/// Serialized fields store this enum by its numeric value, so the explicit numbers on the later
	/// entries must stay as they are for existing inspector settings to keep their meaning.
	/// </summary>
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

	/// <summary>
	/// -1 means no override. Any value of zero or more replaces the predicted count in refresh, but
	/// only while the slot has a CardInventory.
	/// </summary>
	private int m_count_override = -1;

	private bool m_is_controller_enabled = true;

	private bool m_is_selected;

	private Transform m_transform;

	private TweenRotation m_tween_rotation;

	public static event Action<WidgetCardSlotInventory> on_card_info_clicked_event;

	public static event Action<WidgetCardSlotInventory> on_use_button_clicked_event;

	public bool TutorialLocked { get; set; }

	/// <summary>
	/// The controller is built on first access. Its prefab type depends on m_slot_type, it is
	/// parented under m_controller_anchor or else the slot's own transform, and its button
	/// callbacks are wired back to this slot. For Invalid slots Awake already holds the child
	/// controller, so nothing is built here.
	/// </summary>
	public WidgetCardSlotInventoryController Controller
	{
		get
		{
			if (m_controller == null)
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
				Transform parent = ((!(m_controller_anchor != null)) ? m_transform : m_controller_anchor);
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
			// Returns the zero vector when the controller has no upgrade button. The button
			// transform is cached after the first lookup.
			if (Controller.ButtonUpgrade != null)
			{
				if (m_button_upgrade_transform == null)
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
		// Setting the override redraws at once. Assign -1 to go back to the predicted count.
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
			if (m_tween_rotation == null)
			{
				return false;
			}
			return m_tween_rotation.enabled;
		}
		set
		{
			// Without a TweenRotation on the card anchor the setter does nothing. Turning the
			// shake off snaps the rotation back to identity so the card is not left at a mid-tween
			// angle.
			if (!(m_tween_rotation == null))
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
				// Disabling the controller also deselects the slot. While it is disabled, OnClick
				// no longer toggles selection.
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
			// The inventory is looked up by the card's BaseID and cached. It stays null when the
			// card has no inventory entry, and the lookup is retried on each access until it
			// succeeds. detach_card and reset clear the cache.
			if (m_card_inventory == null && CardReference != null)
			{
				Main.CardManager.Inventory.TryGetValue(CardReference.BaseID, out m_card_inventory);
			}
			return m_card_inventory;
		}
	}

	public void clear_new_flags()
	{
		// Clears both flags in the stored inventory data, not just the markers, so later refreshes
		// keep them hidden.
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
		// On failure the selection groups are hidden only if a controller already exists. The
		// selected flag is then dropped and refresh redraws the empty state.
		if (!base.set_card(card, force))
		{
			if (m_controller != null)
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
		// Reapplies the current selection to the new card. Because the flag does not change, only
		// the selected and unselected groups are set, with no move or tween.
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
		// Use clicks are swallowed while TutorialLocked is set.
		if (!(CardReference == null) && !TutorialLocked && on_use_button_clicked_event != null)
		{
			on_use_button_clicked_event(this);
		}
	}

	public void set_selected(bool is_selected)
	{
		// With no card or no inventory entry, both selection groups are hidden and m_is_selected
		// is left as it was.
		if (Inventory == null || CardReference == null)
		{
			if (m_controller != null)
			{
				m_controller.set_card_selected_objects(false, false);
			}
			return;
		}
		bool was_selected = m_is_selected;
		m_is_selected = is_selected;
		Controller.set_card_selected_objects(is_selected, !is_selected);
		// Position, tweens and scale change only on a real transition, so repeated calls with the
		// same value only reapply the group visibility.
		if (was_selected != is_selected)
		{
			Vector3 localPosition = m_transform.localPosition;
			localPosition.z = (is_selected ? m_position_z_selected : m_position_z_unselected);
			m_transform.localPosition = localPosition;
			UIHelper.play_tweens(Controller.TweensSelected, is_selected, true);
			if (m_widget_card != null)
			{
				// The card is snapped to m_card_size before resizing, so every resize animation
				// starts from the base size.
				m_widget_card.LocalScale = m_card_size;
				Vector3 resize_target = ((!is_selected) ? m_card_size : m_card_size_selected);
				m_widget_card.resize(resize_target, true, MonoBehaviourSingleton<CardHelper>.Instance.AnimationCurveSelectCardInventory, MonoBehaviourSingleton<CardHelper>.Instance.DurationSelectInventoryScale);
			}
		}
	}

	public override void reset()
	{
		base.reset();
		if (m_controller != null)
		{
			// Typed slots hand their controller back to the pool and drop it, so the next access
			// to Controller builds a fresh one. Invalid slots keep their child controller and only
			// show its unselected group.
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
			// Toggles selection. A slot without a card reference always ends up deselected.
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
		// Disabling resets the slot, which returns a pooled controller. The refresh in OnEnable
		// then builds one again through Controller.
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
		// These are static events, so each subscription has to be removed in OnDestroy or the
		// destroyed slot would still be called.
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
		// With no card the collider is turned off and the whole controller is hidden before
		// anything else is drawn.
		bool has_card = CardReference != null;
		if (m_collider != null)
		{
			m_collider.enabled = has_card;
		}
		WidgetCardSlotInventoryController controller = Controller;
		NGUITools.SetActive(controller, has_card);
		if (!has_card)
		{
			return;
		}
		UIHelper.set_text(controller.LabelCardLevel, StringDefinitions.build_card_level(CardReference, Localization.Get("LABEL_MAX_LEVEL")), Color.white);
		UIHelper.set_text(controller.LabelCardRarity, StringDefinitions.DISPLAY_NAMES_CARD_RARITY[CardReference.Rarity], Color.white);
		// These first values come from the card definition and the predicted count. When an
		// inventory entry exists, they are replaced below by its requirement, upgrade check and
		// flags, plus the count override if one is set.
		int upgrade_requirement = CardReference.CardDefinition.get_first_upgrade_card_requirement(-1);
		int predicted_card_count = Main.CardManager.get_predicted_card_count(CardReference.BaseID);
		bool can_upgrade_card = CardReference.can_upgrade(predicted_card_count, upgrade_requirement);
		bool is_max_level = false;
		bool has_new_upgrade = false;
		// Without an inventory entry the card counts as new when its predicted count is below 1.
		bool is_new_and_untouched = predicted_card_count < 1;
		PlayerResourceChangeData upgrade_cost = null;
		if (Inventory == null)
		{
			set_selected(false);
		}
		else
		{
			is_max_level = Inventory.Card.IsMaxLevel;
			predicted_card_count = ((m_count_override >= 0) ? m_count_override : predicted_card_count);
			upgrade_requirement = Inventory.UpgradeRequirement;
			can_upgrade_card = Inventory.can_upgrade(predicted_card_count);
			has_new_upgrade = Inventory.HasNewUpgrade;
			// Shop slots never show the new-and-untouched marker for cards with an inventory
			// entry.
			is_new_and_untouched = Inventory.IsNewAndUntouched && m_slot_type != CardSlotInventoryType.Shop;
			upgrade_cost = Inventory.Cost;
		}
		float progress = 0f;
		// Fraction of the requirement reached. For example, 5 of 10 cards gives 0.5 and a bar 111
		// wide with the default 222 maximum. Mathf.Lerp clamps, so 15 of 10 stays at 222, and a
		// requirement of 0 or less gives an empty bar.
		progress = ((upgrade_requirement <= 0) ? 0f : ((float)predicted_card_count / (float)upgrade_requirement));
		bool show_upgrade_available = m_show_upgrade_available && has_new_upgrade && ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE.Value;
		// The upgrade marker takes precedence over the new-card marker, so the two are never shown
		// together. Each marker also needs its serialized switch and its ABVariables flag to be
		// on.
		bool show_new_and_untouched = m_show_new_and_untouched && is_new_and_untouched && !show_upgrade_available && ABVariables.TUTORIAL_NEW_CARD_UX_ACTIVE.Value;
		NGUITools.SetActive(controller.ObjectsHasNewUpgrade, show_upgrade_available);
		NGUITools.SetActive(controller.ObjectsIsNewAndUntouched, show_new_and_untouched);
		if (controller.LabelCardCount != null)
		{
			// Shows LABEL_MAX only when the card is at max level and the count reaches the
			// requirement. Otherwise it shows the count against the requirement.
			controller.LabelCardCount.text = ((is_max_level && predicted_card_count >= upgrade_requirement) ? Localization.Get("LABEL_MAX") : StringDefinitions.build_card_count(predicted_card_count, upgrade_requirement));
		}
		CardHelper card_helper = MonoBehaviourSingleton<CardHelper>.Instance;
		if (controller.SpriteCardCountIcon != null)
		{
			// The icon and the bar sprites share the same precedence: max level first, then
			// upgrade ready, then normal.
			if (is_max_level)
			{
				controller.SpriteCardCountIcon.spriteName = card_helper.SpriteNameCardCountIconMaxLevel;
			}
			else if (can_upgrade_card)
			{
				controller.SpriteCardCountIcon.spriteName = card_helper.SpriteNameCardCountIconUpgradeReady;
			}
			else
			{
				controller.SpriteCardCountIcon.spriteName = card_helper.SpriteNameCardCountIconNormal;
			}
		}
		if (controller.SpriteCardCountProgressBar != null)
		{
			if (is_max_level)
			{
				controller.SpriteCardCountProgressBar.spriteName = card_helper.SpriteNameCardCountProgressBarMaxLevel;
			}
			else if (can_upgrade_card)
			{
				controller.SpriteCardCountProgressBar.spriteName = card_helper.SpriteNameCardCountProgressBarUpgradeReady;
			}
			else
			{
				controller.SpriteCardCountProgressBar.spriteName = card_helper.SpriteNameCardCountProgressBarNormal;
			}
			controller.set_upgrade_available(can_upgrade_card);
			controller.SpriteCardCountProgressBar.width = (int)Mathf.Lerp(0f, m_progress_bar_max_width, progress);
		}
		if (controller.ButtonUpgrade != null)
		{
			controller.ButtonUpgrade.SetActive(can_upgrade_card);
			// Availability follows whether the player holds the upgrade cost. upgrade_cost stays
			// null for cards without an inventory entry.
			controller.ButtonUpgradeComponent.IsAvailable = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(upgrade_cost);
		}
		if (controller.ButtonInfo != null)
		{
			// Request slots always show the info button. Other slots show it only while the
			// upgrade button is hidden.
			controller.ButtonInfo.SetActive(m_slot_type == CardSlotInventoryType.Request || !can_upgrade_card);
		}
		if (controller.LabelUpgradeCost != null && upgrade_cost != null)
		{
			controller.LabelUpgradeCost.text = upgrade_cost.Amount.ToString();
		}
		if (m_widget_card != null)
		{
			controller.set_clipping(m_widget_card.ClippingPanel);
		}
	}

	private void on_card_slot_selected_listener(WidgetCardSlot slot)
	{
		// Deselects this active, select-enabled slot when a different slot raises the click event.
		if (base.gameObject.activeInHierarchy && !(slot == this) && m_select_enabled)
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
		// A slot that has a card but no inventory entry yet binds the updated inventory's card
		// when both share a card definition. If set_card rejects that card, nothing more happens.
		if (Inventory == null && (object)CardReference.CardDefinition == (object)inventory.Card.CardDefinition && !set_card(inventory.Card))
		{
			return;
		}
		// Only the slot whose cached inventory is this same object refreshes. The object casts
		// make the comparison by reference.
		if (Inventory == null || (object)Inventory != (object)inventory)
		{
			return;
		}
		refresh();
	}

	private void on_predict_card_count_delta_listener(string card_id)
	{
		// The card id is not compared, so any predicted count change refreshes every active slot
		// that has a card.
		if (base.gameObject.activeInHierarchy && Main.CardManager.IsSetup && CardReference != null)
		{
			refresh();
		}
	}
}
