/*
 * Base popup describing a chest from m_chest_definition, which must be set before show because
 * every step of on_show_start reads it. Showing fills the optional arena, name and soft-currency
 * labels, spawns a pooled chest widget, lists the minimum card count for each configured rarity,
 * then calls the virtual refresh. Dismissing returns the widget to the pool.
 */
using System;
using System.Linq;
using UnityEngine;

public abstract class PopupChestBase : PopupBase
{
	protected override void on_dismiss_start()
	{
		// Nulling the field after returning it to the pool stops show_chest_widget from reusing or
		// returning the same widget again.
		base.on_dismiss_start();
		if (this.m_widget_chest != null)
		{
			this.m_widget_chest.return_to_pool();
			this.m_widget_chest = null;
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		if (this.m_label_arena_name != null)
		{
			Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault((Arena x) => x.ID == this.m_chest_definition.Arena);
			this.m_label_arena_name.text = arena.DisplayArenaLevel;
		}
		if (this.m_label_chest_name != null)
		{
			this.m_label_chest_name.text = this.m_chest_definition.DisplayName;
		}
		if (this.m_label_currency_soft != null)
		{
			int currencySoftMin = this.m_chest_definition.CurrencySoftMin;
			int currencySoftMax = this.m_chest_definition.CurrencySoftMax;
			// A fixed amount shows one number; a range of 50 to 120 shows "50 - 120".
			if (currencySoftMin == currencySoftMax)
			{
				this.m_label_currency_soft.text = currencySoftMin.ToString();
			}
			else
			{
				this.m_label_currency_soft.text = string.Format("{0} - {1}", currencySoftMin, currencySoftMax);
			}
		}
		this.show_chest_widget();
		bool active = false;
		// A row shows only when get_card_total_min for its rarity is above zero; a minimum of 2
		// formats its count label and sets active, 0 hides the row, and when every row is 0 the
		// whole rarity block is hidden.
		for (int i = 0; i < this.m_rarity_info.Length; i++)
		{
			int card_total_min = this.m_chest_definition.get_card_total_min(this.m_rarity_info[i].m_rarity);
			if (card_total_min > 0)
			{
				this.m_rarity_info[i].m_label_count.text = Localization.Format("LABEL_MULTIPLIER_PRE", new object[]
				{
					card_total_min
				});
				active = true;
			}
			NGUITools.SetActive(this.m_rarity_info[i].m_display, card_total_min > 0);
		}
		if (this.m_grid_rarity_info != null)
		{
			// Flagged after the rows are toggled so the grid lays out only the visible ones.
			this.m_grid_rarity_info.repositionNow = true;
		}
		NGUITools.SetActive(this.m_display_rarity_info, active);
		if (this.m_grid_info != null)
		{
			this.m_grid_info.repositionNow = true;
		}
		this.refresh();
	}

	protected virtual void refresh()
	{
		this.m_label_num_cards.text = Localization.Format("LABEL_MULTIPLIER_PRE", new object[]
		{
			this.m_chest_definition.TotalCards
		});
	}

	private void show_chest_widget()
	{
		ResourceID chest_resource_id = MonoBehaviourSingleton<ChestManager>.Instance.get_chest_resource_id(this.m_chest_definition.ChestType);
		// Without a valid resource ID the current widget, if any, is kept as it is.
		if (chest_resource_id == null || !chest_resource_id.IsValid)
		{
			return;
		}
		if (this.m_widget_chest != null)
		{
			// A widget that already has this resource ID is kept and the animation is not
			// replayed; otherwise it is returned to the pool before a new one is created.
			if (this.m_widget_chest.ResourceID == chest_resource_id)
			{
				return;
			}
			this.m_widget_chest.return_to_pool();
			this.m_widget_chest = null;
		}
		this.m_widget_chest = WidgetChest.create(this.m_chest_definition.ChestType, this.m_chest_anchor);
		// The chest animation plays only when a new widget was created.
		if (this.m_widget_chest != null)
		{
			this.m_chest_animation.Play();
		}
	}

	[SerializeField]
	private Transform m_chest_anchor;

	[SerializeField]
	private Animation m_chest_animation;

	[SerializeField]
	private GameObject m_display_rarity_info;

	[SerializeField]
	private UIGrid m_grid_info;

	[SerializeField]
	private UIGrid m_grid_rarity_info;

	[SerializeField]
	private UILabel m_label_arena_name;

	[SerializeField]
	private UILabel m_label_chest_name;

	[SerializeField]
	private UILabel m_label_currency_soft;

	[SerializeField]
	private UILabel m_label_num_cards;

	[SerializeField]
	private PopupChestBase.RarityInfo[] m_rarity_info;

	protected ChestDefinition m_chest_definition;

	protected WidgetChest m_widget_chest;

	[Serializable]
	private class RarityInfo
	{
		[SerializeField]
		internal GameObject m_display;

		[SerializeField]
		internal UILabel m_label_count;

		/// <summary>
		/// Stays Invalid unless set in the inspector.
		/// </summary>
		[SerializeField]
		internal CardRarity m_rarity = CardRarity.Invalid;
	}
}
