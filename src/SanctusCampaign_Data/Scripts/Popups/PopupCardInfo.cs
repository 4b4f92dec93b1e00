/*
 * Shows a popup describing one card. show stores the card, the inventory-button flag and the deck,
 * then the base show reaches on_show_start, which fills the card slot and calls refresh to set
 * labels, upgrade previews and banners. When inventory buttons are requested, refresh looks up the
 * card's inventory entry and stores it in m_inventory, which both click handlers read later;
 * on_use_click does nothing while it is null. Upgrade and use clicks are broadcast through static
 * events, and TutorialLocked blocks closing and using.
 */
using System;
using System.Linq;
using UnityEngine;

public class PopupCardInfo : PopupBase
{
	/// <summary>
	/// Raised on every upgrade click, before the inventory, upgradability and cost checks, so
	/// listeners also see clicks that end without an upgrade.
	/// </summary>
	public static event Action<CardReferenceBase> on_upgrade_clicked_event;

	/// <summary>
	/// Raised only after the use click passes the tutorial lock, inventory and not-in-deck checks,
	/// just before the popup dismisses.
	/// </summary>
	public static event Action<CardReferenceBase> on_use_clicked_event;

	/// <summary>
	/// Reset to false by each show; while true, on_close_click and on_use_click ignore input, while
	/// on_upgrade_click does not read it.
	/// </summary>
	public bool TutorialLocked { get; set; }

	public Transform Anchor
	{
		get
		{
			return this.m_anchor;
		}
	}

	public CardReferenceBase CardReference
	{
		get
		{
			return this.m_card_reference;
		}
	}

	/// <summary>
	/// A null current_deck falls back to the active deck as it is at call time. m_inventory is
	/// cleared so an entry from a previously shown card is not reused; refresh sets it again only
	/// when show_inventory_buttons is true.
	/// </summary>
	public void show(CardReferenceBase card, bool show_inventory_buttons = false, Deck current_deck = null)
	{
		this.TutorialLocked = false;
		this.m_card_reference = card;
		this.m_show_inventory_buttons = show_inventory_buttons;
		this.m_current_deck = (current_deck ?? Main.DeckManager.ActiveDeck);
		this.m_inventory = null;
		base.show(UIShowSource.Untracked);
	}

	public void on_close_click()
	{
		if (!this.TutorialLocked)
		{
			base.dismiss();
		}
	}

	public void on_upgrade_click()
	{
		if (PopupCardInfo.on_upgrade_clicked_event != null)
		{
			PopupCardInfo.on_upgrade_clicked_event(this.m_inventory.Card);
		}
		if (this.m_inventory == null || !this.m_inventory.CanUpgrade)
		{
			return;
		}
		// When the player cannot pay, the not-enough-currency popup is shown and the upgrade runs
		// from its callback instead; the callback reads this.m_inventory when it runs, not when
		// the popup opens.
		if (!MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(this.m_inventory.Cost))
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().show(this.m_inventory.Cost, PlayerResourceSource.CardUpgrade, this.m_card_reference.BaseID, UIShowSource.Untracked, delegate
			{
				Main.CardManager.upgrade(this.m_inventory);
			});
		}
		else
		{
			Main.CardManager.upgrade(this.m_inventory);
		}
	}

	public void on_use_click()
	{
		// Use needs an inventory entry found by refresh and a card not already in the deck;
		// refresh applies the same not-in-deck rule when showing m_parent_use.
		if (!this.TutorialLocked && this.m_inventory != null && !this.m_current_deck.Cards.Contains(this.m_inventory.Card))
		{
			if (PopupCardInfo.on_use_clicked_event != null)
			{
				PopupCardInfo.on_use_clicked_event(this.m_inventory.Card);
			}
			base.dismiss();
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		// When set_card returns false, refresh is skipped, so labels, banners and m_inventory keep
		// their earlier state (m_inventory stays null after show).
		if (!this.m_card_slot.set_card(this.m_card_reference, false))
		{
			return;
		}
		this.refresh();
	}

	/// <summary>
	/// Builds the view from m_card_reference, m_show_inventory_buttons and m_current_deck. The
	/// local flags start false so that, with inventory buttons off, the upgrade previews and
	/// upgrade objects stay hidden and the not-maxed objects stay shown.
	/// </summary>
	private void refresh()
	{
		CardReferenceUnit unit = this.m_card_reference as CardReferenceUnit;
		CardReferenceUnit upgradedUnit = null;
		bool inDeck = this.m_current_deck.Cards.Contains(this.m_card_reference);
		bool attackChanged = false;
		bool hpChanged = false;
		bool canUpgrade = false;
		bool isMaxLevel = false;
		this.m_label_display_name.text = this.m_card_reference.DisplayNameWithLevel;
		this.m_label_flavor_text.text = this.m_card_reference.FlavorText;
		UIHelper.set_text(this.m_label_description_primary, this.m_card_reference.DescriptionPrimary);
		UIHelper.set_text(this.m_label_description_secondary, this.m_card_reference.DescriptionSecondary);
		if (unit != null)
		{
			this.m_label_attack_damage.text = unit.AttackDamageAll.ToString();
			this.m_label_attack_range.text = unit.AttackRange.ToString();
			this.m_label_move_range.text = unit.MoveRange.ToString();
			this.m_label_hp.text = unit.HP.ToString();
		}
		NGUITools.SetActive(this.m_parent_description_primary, !string.IsNullOrEmpty(this.m_card_reference.DescriptionPrimary));
		NGUITools.SetActive(this.m_parent_description_secondary, !string.IsNullOrEmpty(this.m_card_reference.DescriptionSecondary));
		if (this.m_show_inventory_buttons)
		{
			// Returning here skips every SetActive call and the grid reposition below, so when the
			// card has no inventory entry only the text labels set above change.
			if (!Main.CardManager.Inventory.TryGetValue(this.m_card_reference.BaseID, out this.m_inventory))
			{
				return;
			}
			// Stat previews are computed only when the upgraded card is a unit; for example attack
			// 12 now and 15 after upgrade writes "+3", while equal HP leaves hpChanged false and
			// the HP preview hidden.
			upgradedUnit = (this.m_inventory.UpgradedCard as CardReferenceUnit);
			if (upgradedUnit != null)
			{
				attackChanged = (unit.AttackDamageAll != upgradedUnit.AttackDamageAll);
				hpChanged = (unit.HP != upgradedUnit.HP);
				if (attackChanged)
				{
					this.m_label_upgrade_attack.text = string.Format("+{0}", upgradedUnit.AttackDamageAll - unit.AttackDamageAll);
				}
				if (hpChanged)
				{
					this.m_label_upgrade_hp.text = string.Format("+{0}", upgradedUnit.HP - unit.HP);
				}
			}
			canUpgrade = this.m_inventory.CanUpgrade;
			isMaxLevel = this.m_card_reference.IsMaxLevel;
			if (canUpgrade)
			{
				// The reward label and affordability are set only when an upgrade is possible.
				// IsAvailable follows whether the player can pay, while isEnabled below depends
				// only on canUpgrade, so an unaffordable upgrade can still be clicked and reach
				// the not-enough-currency popup.
				this.m_label_upgrade_xp.text = StringDefinitions.build_string(this.m_inventory.Reward.PlayerResourceType, this.m_inventory.Reward.Amount, 0, 2, true);
				this.m_upgrade_button.IsAvailable = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(this.m_inventory.Cost);
				UIHelper.play_tween(this.m_tween_upgrade_available, true, true);
			}
			else
			{
				UIHelper.stop_tween_and_reset(this.m_tween_upgrade_available, false);
			}
			this.m_upgrade_button.isEnabled = canUpgrade;
			// At max level the cost label keeps its previous text; the maxed objects are shown and
			// the not-maxed ones hidden below.
			if (!isMaxLevel)
			{
				this.m_label_upgrade_cost.text = this.m_inventory.Cost.Amount.ToString();
			}
		}
		// m_inventory is null here when inventory buttons are off, since show cleared it and the
		// lookup above was skipped.
		this.m_widget_card_description_primary.populate(this.m_inventory, true);
		this.m_widget_card_description_secondary.populate(this.m_inventory, false);
		NGUITools.SetActive(this.m_group_unit_stats, unit != null);
		// The tutorial variant of the unit stats shows only for units while the multiplayer-unlock
		// tutorial is not completed.
		NGUITools.SetActive(this.m_group_unit_stats_ftue, unit != null && !MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>());
		NGUITools.SetActive(this.m_label_upgrade_cost, this.m_show_inventory_buttons);
		NGUITools.SetActive(this.m_parent_flavor_text, !string.IsNullOrEmpty(this.m_card_reference.FlavorText));
		NGUITools.SetActive(this.m_parent_upgraded_hp, canUpgrade && upgradedUnit != null && hpChanged);
		NGUITools.SetActive(this.m_parent_upgraded_attack, canUpgrade && upgradedUnit != null && attackChanged);
		NGUITools.SetActive(this.m_parent_use, this.m_show_inventory_buttons && !inDeck);
		NGUITools.SetActive(this.m_upgrade_objects, canUpgrade);
		NGUITools.SetActive(this.m_upgrade_maxed_objects, isMaxLevel);
		NGUITools.SetActive(this.m_upgrade_not_maxed_objects, !isMaxLevel);
		NGUITools.SetActive(this.m_upgrade_button, this.m_show_inventory_buttons);
		// At most one of the twelve banners is active: one for each pairing of spell, tower or
		// unit with common, rare, epic or legendary; any other type or rarity hides them all.
		bool isSpell = this.m_card_reference.CardType == CardType.Spell;
		bool isTower = this.m_card_reference.CardType == CardType.Tower;
		bool isUnit = this.m_card_reference.CardType == CardType.Unit;
		bool isCommon = this.m_card_reference.Rarity == CardRarity.Common;
		bool isRare = this.m_card_reference.Rarity == CardRarity.Rare;
		bool isEpic = this.m_card_reference.Rarity == CardRarity.Epic;
		bool isLegendary = this.m_card_reference.Rarity == CardRarity.Legendary;
		NGUITools.SetActive(this.m_display_rarity_banner_spell_common, isSpell && isCommon);
		NGUITools.SetActive(this.m_display_rarity_banner_spell_rare, isSpell && isRare);
		NGUITools.SetActive(this.m_display_rarity_banner_spell_epic, isSpell && isEpic);
		NGUITools.SetActive(this.m_display_rarity_banner_spell_legendary, isSpell && isLegendary);
		NGUITools.SetActive(this.m_display_rarity_banner_tower_common, isTower && isCommon);
		NGUITools.SetActive(this.m_display_rarity_banner_tower_rare, isTower && isRare);
		NGUITools.SetActive(this.m_display_rarity_banner_tower_epic, isTower && isEpic);
		NGUITools.SetActive(this.m_display_rarity_banner_tower_legendary, isTower && isLegendary);
		NGUITools.SetActive(this.m_display_rarity_banner_unit_common, isUnit && isCommon);
		NGUITools.SetActive(this.m_display_rarity_banner_unit_rare, isUnit && isRare);
		NGUITools.SetActive(this.m_display_rarity_banner_unit_epic, isUnit && isEpic);
		NGUITools.SetActive(this.m_display_rarity_banner_unit_legendary, isUnit && isLegendary);
		// The grid is repositioned through wait_to_call with zero delay after the description
		// parents and widgets above have been toggled.
		GameHelper.wait_to_call(this, delegate
		{
			this.m_grid_descriptions.Reposition();
		}, 0f, false);
	}

	[SerializeField]
	private Transform m_anchor;

	[SerializeField]
	private WidgetCardSlotInventory m_card_slot;

	[SerializeField]
	private GameObject m_display_rarity_banner_spell_common;

	[SerializeField]
	private GameObject m_display_rarity_banner_spell_rare;

	[SerializeField]
	private GameObject m_display_rarity_banner_spell_epic;

	[SerializeField]
	private GameObject m_display_rarity_banner_spell_legendary;

	[SerializeField]
	private GameObject m_display_rarity_banner_tower_common;

	[SerializeField]
	private GameObject m_display_rarity_banner_tower_rare;

	[SerializeField]
	private GameObject m_display_rarity_banner_tower_epic;

	[SerializeField]
	private GameObject m_display_rarity_banner_tower_legendary;

	[SerializeField]
	private GameObject m_display_rarity_banner_unit_common;

	[SerializeField]
	private GameObject m_display_rarity_banner_unit_rare;

	[SerializeField]
	private GameObject m_display_rarity_banner_unit_epic;

	[SerializeField]
	private GameObject m_display_rarity_banner_unit_legendary;

	[SerializeField]
	private UIGrid m_grid_descriptions;

	[SerializeField]
	private GameObject m_group_unit_stats_ftue;

	[SerializeField]
	private GameObject m_group_unit_stats;

	[SerializeField]
	private UILabel m_label_attack_damage;

	[SerializeField]
	private UILabel m_label_attack_range;

	[SerializeField]
	private UILabel m_label_display_name;

	/// <summary>
	/// Each label in the array receives the same description text through UIHelper.set_text.
	/// </summary>
	[SerializeField]
	private UILabel[] m_label_description_primary;

	[SerializeField]
	private UILabel[] m_label_description_secondary;

	[SerializeField]
	private UILabel m_label_flavor_text;

	[SerializeField]
	private UILabel m_label_hp;

	[SerializeField]
	private UILabel m_label_move_range;

	[SerializeField]
	private UILabel m_label_upgrade_hp;

	[SerializeField]
	private UILabel m_label_upgrade_attack;

	[SerializeField]
	private UILabel m_label_upgrade_cost;

	[SerializeField]
	private UILabel m_label_upgrade_xp;

	[SerializeField]
	private GameObject m_parent_description_primary;

	[SerializeField]
	private GameObject m_parent_description_secondary;

	[SerializeField]
	private GameObject m_parent_flavor_text;

	[SerializeField]
	private GameObject m_parent_upgraded_hp;

	[SerializeField]
	private GameObject m_parent_upgraded_attack;

	[SerializeField]
	private GameObject m_parent_use;

	[SerializeField]
	private WidgetCardDescription m_widget_card_description_primary;

	[SerializeField]
	private WidgetCardDescription m_widget_card_description_secondary;

	[SerializeField]
	private GameObject[] m_upgrade_objects;

	[SerializeField]
	private GameObject[] m_upgrade_maxed_objects;

	[SerializeField]
	private GameObject[] m_upgrade_not_maxed_objects;

	[SerializeField]
	private UIButton m_upgrade_button;

	[SerializeField]
	private UITweener m_tween_upgrade_available;

	/// <summary>
	/// Filled by refresh from the card manager's inventory keyed by the card's base ID; null from
	/// show until that lookup succeeds.
	/// </summary>
	private CardInventory m_inventory;

	private CardReferenceBase m_card_reference;

	private bool m_show_inventory_buttons;

	/// <summary>
	/// The deck passed to show, or the active deck at show time; used for both in-deck checks.
	/// </summary>
	private Deck m_current_deck;
}
