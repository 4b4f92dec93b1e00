/*
 * Keeps a table of which notice types are active, recomputed from achievement, card, inbox and
 * shop state whenever those systems raise events. on_notice_active_event is raised only when a
 * stored value actually changes. setup must be called to subscribe. The full update_notices pass
 * waits for server data, and a successful load also starts a timer that re-checks shop notices
 * every two seconds. Suppression flags are stored and announced separately; nothing shown here
 * lets them change the active flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NoticeManager : MonoBehaviourSingleton<NoticeManager>
{
	public static event Action<NoticeType, bool> on_notice_active_event = null;
	public static event Action<NoticeType, bool> on_notice_suppressed_event = null;

	/// <summary>
	/// Player-settings key for LastShopCardsNoticeTime, which update_shop_notices compares against
	/// the product manager's LastCardsResetTime.
	/// </summary>
	private const string SAVE_KEY_SHOP_CARDS_NOTICE_TIME = "NoticeManager::ShopCardsNoticeTime";

	/// <summary>
	/// A missing key reads as false in both tables, so no entry needs seeding before a type is
	/// queried.
	/// </summary>
	private Dictionary<NoticeType, bool> m_notices = new Dictionary<NoticeType, bool>(8, new EnumEqualityComparer<NoticeType>());
	private Dictionary<NoticeType, bool> m_notice_suppression = new Dictionary<NoticeType, bool>(8, new EnumEqualityComparer<NoticeType>());
	/// <summary>
	/// Holds the pending one-frame card collection update, or null when none is queued.
	/// </summary>
	private Coroutine m_update_card_collection_notice_coroutine;

	/// <summary>
	/// A single cached wait object, reused by every yield of the polling coroutine.
	/// </summary>
	private static readonly WaitForSeconds WAIT_FOR_POLL = new WaitForSeconds(1.0f);

	/// <summary>
	/// Persisted through PlayerSettingsManager. When nothing is stored it reads as 0, so the shop
	/// cards notice is active whenever LastCardsResetTime is positive.
	/// </summary>
	public double LastShopCardsNoticeTime
	{
		get { return Main.PlayerSettingsManager.get_double(SAVE_KEY_SHOP_CARDS_NOTICE_TIME, 0d); }
		set { Main.PlayerSettingsManager.set_double(SAVE_KEY_SHOP_CARDS_NOTICE_TIME, value); }
	}

	/// <summary>
	/// Awake only assigns Instance, so the manager reacts to no events until this has been called.
	/// </summary>
	public void setup()
	{
		add_listeners();
	}

	/// <summary>
	/// Returns true on the first active type. A null or empty array gives false.
	/// </summary>
	public bool is_any_notice_active(NoticeType[] notice_types)
	{
		if (notice_types == null)
			return false;

		for (int i = 0, cnt = notice_types.Length; i < cnt; ++i)
		{
			if (is_notice_active(notice_types[i]))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Three types are counted from live data instead of from their stored flag, so the result can
	/// be nonzero while the flag is false (for example Achievements while
	/// ScreenAchievements.IsLocked). Example: for {Achievements, ShopCards}, with 3 unclaimed
	/// achievements and ShopCards active, the result is 3 + 1 = 4. A type listed twice is counted
	/// twice.
	/// </summary>
	public int num_notice_active(NoticeType[] notice_types)
	{
		if (notice_types == null)
			return 0;

		int count = 0;
		for (int i = 0, iend = notice_types.Length; i < iend; ++i)
		{
			NoticeType notice_type = notice_types[i];
			switch (notice_type)
			{
				case NoticeType.CardUpgradeCollection:
				{
					// Counts each inventory entry whose upgrade can currently be purchased.
					count += Main.CardManager.Inventory.Where(x => x.Value.CanPurchaseUpgrade).Count();
					break;
				}
				case NoticeType.Achievements:
				{
					count += Main.AchievementManager.NumUnclaimedAchievements;
					break;
				}
				case NoticeType.Inbox:
				{
					count += MonoBehaviourSingleton<InboxManager>.Instance.UnreadMessageCount;
					break;
				}
				default:
				{
					if (is_notice_active(notice_type))
						++count;
					break;
				}
			}
		}

		return count;
	}

	/// <summary>
	/// Invalid is never active, and a type never set reads as inactive.
	/// </summary>
	public bool is_notice_active(NoticeType notice_type)
	{
		if (notice_type == NoticeType.Invalid)
			return false;

		bool active;
		return m_notices.TryGetValue(notice_type, out active) && active;
	}

	public bool is_notice_suppressed(NoticeType notice_type)
	{
		if (notice_type == NoticeType.Invalid)
			return false;

		bool suppressed;
		return m_notice_suppression.TryGetValue(notice_type, out suppressed) && suppressed;
	}

	private void add_listeners()
	{
		Main.AchievementManager.on_num_unclaimed_achievements_updated_event += on_num_unclaimed_achievements_updated_listener;
		AchievementGroup.on_achievement_tier_complete_event += on_achievement_tier_complete_listener;

		CardInventory.on_inventory_updated_event += on_inventory_updated_listener;
		CardManager.on_card_in_active_deck_has_new_upgrade_event += on_card_in_active_deck_has_new_upgrade_listener;
		CardManager.on_new_card_event += on_new_card_listener;
		CardManager.on_has_new_upgrade_in_active_deck_changed_event += on_has_new_upgrade_in_active_deck_changed_listener;
		CardManager.on_has_new_untouched_card_changed_event += on_has_new_untouched_card_changed_listener;

		InboxManager.on_inbox_messages_added_event += on_inbox_messages_added_listener;
		InboxManager.on_inbox_messages_available_event += on_inbox_messages_available_listener;

		Main.on_server_data_loaded_event += on_server_data_loaded_listener;

		ProductManager.on_products_updated_event += on_products_updated_listener;

		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
		ScreenBase.on_screen_show_event += on_screen_show_listener;

		TutorialBase.on_tutorial_show_event += on_tutorial_show_listener;
		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
	}

	/// <summary>
	/// Each of the four updates also skips itself if its source manager is not yet set up.
	/// </summary>
	private void update_notices()
	{
		if (!Main.IsServerDataLoaded)
			return;

		update_achievement_notice();
		update_card_collection_notice();
		update_inbox_notice();
		update_shop_notices();
	}

	private void update_achievement_notice()
	{
		if (Main.AchievementManager.IsSetup)
		{
			// A locked achievements screen keeps the notice off even when rewards are unclaimed.
			bool active = !ScreenAchievements.IsLocked && Main.AchievementManager.NumUnclaimedAchievements > 0;
			set_notice_active(NoticeType.Achievements, active);
		}
	}

	private void update_card_collection_notice()
	{
		if (Main.CardManager.IsSetup)
		{
			bool active = Main.CardManager.Inventory.Any(x => x.Value.CanPurchaseUpgrade);
			set_notice_active(NoticeType.CardUpgradeCollection, active);
		}
	}

	private void update_inbox_notice()
	{
		if (MonoBehaviourSingleton<InboxManager>.Instance.IsSetup)
		{
			bool active = MonoBehaviourSingleton<InboxManager>.Instance.UnreadMessageCount > 0;
			set_notice_active(NoticeType.Inbox, active);
		}
	}

	private void update_shop_notices()
	{
		if (!MonoBehaviourSingleton<ProductManager>.Instance.IsSetup)
			return;

		// Example: a stored time of 100 against a reset time of 150 turns the notice on; it stays
		// on until LastShopCardsNoticeTime reaches at least 150.
		bool cards_active = LastShopCardsNoticeTime < MonoBehaviourSingleton<ProductManager>.Instance.LastCardsResetTime;
		set_notice_active(NoticeType.ShopCards, cards_active);

		bool video_active = MonoBehaviourSingleton<ProductManager>.Instance.IsVideoOfferAvailable;
		set_notice_active(NoticeType.ShopVideo, video_active);

		bool offer_wall_active = MonoBehaviourSingleton<ProductManager>.Instance.IsOfferWallEventAvailable;
		set_notice_active(NoticeType.ShopOfferWall, offer_wall_active);

		bool pack_active = MonoBehaviourSingleton<ProductManager>.Instance.HasNewPack;
		set_notice_active(NoticeType.ShopPack, pack_active);
	}

	/// <summary>
	/// Unchanged values return early, so listeners only hear transitions. Setting false on a type
	/// with no entry does nothing, because it already reads as false.
	/// </summary>
	private void set_notice_active(NoticeType notice_type, bool active)
	{
		if (notice_type == NoticeType.Invalid || is_notice_active(notice_type) == active)
			return;

		m_notices[notice_type] = active;

		if (on_notice_active_event != null)
			on_notice_active_event(notice_type, active);
	}

	/// <summary>
	/// Works like set_notice_active but on the separate suppression table and its own event.
	/// </summary>
	public void set_notice_suppressed(NoticeType notice_type, bool suppressed)
	{
		if (notice_type == NoticeType.Invalid || is_notice_suppressed(notice_type) == suppressed)
			return;

		m_notice_suppression[notice_type] = suppressed;

		if (on_notice_suppressed_event != null)
			on_notice_suppressed_event(notice_type, suppressed);
	}

	/// <summary>
	/// The first shop check runs two seconds after start (the initial wait plus the loop's first
	/// wait). Each later check follows two seconds after the previous one, split as one second on
	/// each side of the update.
	/// </summary>
	private IEnumerator poll_notice_coroutine()
	{
		yield return WAIT_FOR_POLL;

		while (true)
		{
			yield return WAIT_FOR_POLL;
			update_shop_notices();
			yield return WAIT_FOR_POLL;
		}
	}

	private void on_inbox_messages_available_listener(int num_messages)
	{
		update_inbox_notice();
	}

	private void on_inbox_messages_added_listener(int num_messages)
	{
		update_inbox_notice();
	}

	private void on_inventory_updated_listener(CardInventory inventory)
	{
		// Only start the coroutine if it isn't already running, so multiple cards upgraded at the same time don't keep restarting it
		if (m_update_card_collection_notice_coroutine == null)
			m_update_card_collection_notice_coroutine = StartCoroutine(update_card_collection_notice_coroutine());
	}

	/// <summary>
	/// All three conditions must hold: a new upgrade in the active deck, the A/B flag for this UX,
	/// and the TutorialUnlockedMultiplayer tutorial completed.
	/// </summary>
	private void update_card_upgrade_available_notice()
	{
		bool is_tutorial_active = ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE.Value;
		bool has_completed_tutorial_after_purchase = MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>();
		bool active = CardManager.HasNewUpgradeInActiveDeck && is_tutorial_active && has_completed_tutorial_after_purchase;
		set_notice_active(NoticeType.CardUpgradeDeck, active);
	}

	private void update_card_new_notice()
	{
		bool is_tutorial_active = ABVariables.TUTORIAL_NEW_CARD_UX_ACTIVE.Value;
		bool has_completed_tutorial_after_purchase = MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>();
		bool active = CardManager.HasNewUntouchedCard && is_tutorial_active && has_completed_tutorial_after_purchase;
		set_notice_active(NoticeType.CardNew, active);
	}

	/// <summary>
	/// A new upgrade clears any suppression on the deck notice before the flag is recomputed.
	/// </summary>
	private void on_card_in_active_deck_has_new_upgrade_listener(CardInventory inventory)
	{
		set_notice_suppressed(NoticeType.CardUpgradeDeck, false);
		update_card_upgrade_available_notice();
	}

	private void on_new_card_listener(CardInventory inventory)
	{
		set_notice_suppressed(NoticeType.CardNew, false);
		update_card_new_notice();
	}

	private void on_has_new_upgrade_in_active_deck_changed_listener()
	{
		update_card_upgrade_available_notice();
	}

	private void on_has_new_untouched_card_changed_listener()
	{
		update_card_new_notice();
	}

	/// <summary>
	/// Dismissing a tutorial can complete the tutorial that both card notices require, so both are
	/// rechecked.
	/// </summary>
	private void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		update_card_upgrade_available_notice();
		update_card_new_notice();
	}

	/// <summary>
	/// The saved time is copied from local save before update_notices, so update_shop_notices reads
	/// the copied value. A failed load changes nothing and starts no polling.
	/// </summary>
	private void on_server_data_loaded_listener(bool success)
	{
		if (success)
		{
			Main.PlayerSettingsManager.copy_from_local_save<double>(SAVE_KEY_SHOP_CARDS_NOTICE_TIME);
			update_notices();

			StartCoroutine(poll_notice_coroutine());
		}
	}

	private void on_server_data_shutdown_event()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// Waiting one frame merges several inventory updates in the same frame into a single scan.
	/// Clearing the handle afterwards lets the next update queue a new pass.
	/// </summary>
	private IEnumerator update_card_collection_notice_coroutine()
	{
		yield return null;
		update_card_collection_notice();
		m_update_card_collection_notice_coroutine = null;
	}

	private void on_num_unclaimed_achievements_updated_listener()
	{
		update_achievement_notice();
	}

	private void on_achievement_tier_complete_listener(AchievementGroup achievement_group, int tier)
	{
		update_achievement_notice();
	}

	private void on_products_updated_listener()
	{
		update_shop_notices();
	}

	/// <summary>
	/// Showing or dismissing any screen or tutorial triggers a full recompute of all notices.
	/// </summary>
	private void on_screen_dismiss_listener(ScreenBase screen)
	{
		update_notices();
	}

	private void on_screen_show_listener(ScreenBase screen)
	{
		update_notices();
	}

	private void on_tutorial_show_listener(TutorialBase tutorial)
	{
		update_notices();
	}

	/// <summary>
	/// Only publishes the singleton; subscriptions still wait for setup.
	/// </summary>
	private void Awake()
	{
		Instance = this;
	}
}
