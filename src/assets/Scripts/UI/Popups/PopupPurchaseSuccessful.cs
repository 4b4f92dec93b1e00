/*
 * Shows the rewards from a completed in-app purchase, one widget per resource change, and plays
 * their flyoffs. Receipt IDs wait in the static Pending list, and show_if_pending takes one off
 * only when a main screen is up and no tutorial is running. A single reward plays its flyoffs
 * automatically after the show tweens. Several rewards play them on continue and then dismiss.
 * Rewards are consumed through ProductManager, and a chest reward opens the chest screen on
 * dismiss.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupPurchaseSuccessful : PopupBase
{
	[SerializeField]
	private UIGrid m_grid;

	[SerializeField]
	private TweenWidth m_tween_width;

	private string m_receipt_id;
	private IAPReward m_reward_data;
	private WidgetPlayerResourceChangeData[] m_widgets_resource_change;

	public static List<string> Pending { get; set; }

	// Public.
	static PopupPurchaseSuccessful()
	{
		Pending = new List<string>();
	}

	public static bool show_if_pending()
	{
		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return false;
		}

		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}

		if (Pending.Count == 0)
		{
			return false;
		}

		// The ID is removed before it is checked, so a null or empty entry is discarded without
		// showing anything.
		var receipt_id = Pending.pop();
		if (String.IsNullOrEmpty(receipt_id))
		{
			return false;
		}

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPurchaseSuccessful>()
			.show(receipt_id);
		return true;
	}

	// Interface.
	public void on_continue_click()
	{
		// Single resource purchase.
		if (m_reward_data.ResourceChangeData.Count == 1)
		{
			dismiss();
		}
		// Complex purchase, display flyoffs.
		else
		{
			show_flyoffs(0f, dismiss_on_complete: true);
		}
	}

	/// <summary>
	/// Shows nothing when rewards are no longer pending for this ID, and clears the ID in that
	/// case.
	/// </summary>
	public void show(string receipt_id)
	{
		m_receipt_id = receipt_id;
		if (m_receipt_id == null)
		{
			return;
		}

		m_reward_data = MonoBehaviourSingleton<ProductManager>.Instance.get_pending_iap_rewards(receipt_id);
		if (m_reward_data == null) // Has this transaction been consumed?
		{
			m_receipt_id = null;
			return;
		}

		show();
	}

	// Show/Dismiss.
	protected override void on_show_start()
	{
		base.on_show_start();

		var change_data_count = m_reward_data.ResourceChangeData.Count;
		// Three or more rewards switch the tween to its wide state; one or two keep it narrow.
		var is_wide = change_data_count >= 3;
		UIHelper.reset_tween(m_tween_width, is_wide);
		for (var index = 0; index < m_widgets_resource_change.Length; index++)
		{
			var widget = m_widgets_resource_change[index];
			// Widgets beyond the reward count are populated with null.
			var data = m_reward_data.ResourceChangeData.is_index_valid(index) ? m_reward_data.ResourceChangeData[index] : null;
			widget.populate(data);
		}

		m_grid.repositionNow = true;
	}

	protected override void on_show_tweens_complete()
	{
		base.on_show_tweens_complete();

		// Single resource, automatically show flyoffs.
		if (m_reward_data.ResourceChangeData.Count == 1)
		{
			// The delay equals the show tween duration, so the flyoffs start once the popup has
			// finished appearing.
			var delay = UIHelper.get_tween_duration(m_show_tweens);
			show_flyoffs(delay, dismiss_on_complete: false);
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		// In case we've dismissed when only one resource was changed and did not show the flyoffs.
		// Should be safe to call even in this case as it only celebrates complete purchases.
		MonoBehaviourSingleton<ProductManager>.Instance.consume_pending_iap_rewards(m_receipt_id);
		m_receipt_id = null;

		// The chest screen opens after the rewards are consumed and the receipt ID is cleared,
		// using the reward data cached at show.
		if (m_reward_data.ChestReward != null)
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenChestOpen>()
				.show(m_reward_data.ChestReward);
		}
	}

	// Utility.
	private void show_flyoffs(float delay, bool dismiss_on_complete)
	{
		disable_input(this);

		// Tracks the latest finish time among the active widgets, so input stays disabled and the
		// dismiss waits until the last flyoff ends.
		var max_complete_time = 0f;
		for (var index = 0; index < m_widgets_resource_change.Length; index++)
		{
			var widget_resource_change_data = m_widgets_resource_change[index];
			if (!widget_resource_change_data.gameObject.activeSelf)
			{
				continue;
			}

			var complete_time = widget_resource_change_data.show_flyoffs(delay);
			max_complete_time = Math.Max(max_complete_time, complete_time);
		}

		// Rewards are consumed as soon as the flyoffs are started, not when they finish.
		MonoBehaviourSingleton<ProductManager>.Instance.consume_pending_iap_rewards(m_receipt_id);

		enable_input(this, max_complete_time);
		if (dismiss_on_complete)
		{
			GameHelper.wait_to_call(this, dismiss, max_complete_time, use_unscaled_time: false);
		}
	}

	// Unity.
	protected override void Awake()
	{
		base.Awake();
		m_widgets_resource_change = m_grid.get_sorted_components_in_direct_children<WidgetPlayerResourceChangeData>();
	}
}
