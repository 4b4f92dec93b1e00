using UnityEngine;

using System;
using System.Collections.Generic;

public class PopupManager : MonoBehaviourSingleton<PopupManager>
{
	private const string SAVE_KEY_POPUP_SALE_CURRENCY_PREMIUM_VIEWED = "PopupManager::PopupSaleCurrencyPremiumViewed";
	private const float VIDEO_CONSUME_MIN_SESSION_TIME_SECONDS = 30.0f;

	[SerializeField] private Transform m_popups_root = null;

	private static Action s_pending_callback;

	// Member object pool
	private Dictionary<Type, PopupBase> m_popups = new Dictionary<Type, PopupBase>();

	// Keep track of the order in which popups are pushed onto the stack so proper popups can
	// be shown when one is dismissed. Also useful as it should only ever be ONE popup active
	private List<PopupBase> m_popup_stack = new List<PopupBase>();

	// ---
	#region Lifetime

	private void Awake()
	{
		MonoBehaviourSingleton<PopupManager>.Instance = this;
	}

	#endregion

	// ---
	#region Properties

	public Transform TransformDismiss
	{
		get
		{
			if (m_popup_stack.Count == 0)
			{
				// No active popups.
				return null;
			}

			var topPopup = m_popup_stack[m_popup_stack.Count - 1];
			return topPopup.TransformDismiss;
		}
	}

	#endregion

	// ---
	#region General

	public void setup()
	{
		add_listeners();

		// Registered before any popup can show, so every show passes through the stack
		// bookkeeping.
		PopupBase.register_on_show(on_popup_show_start);

		PopupProcessing.setup();
	}

	/// <summary>
	/// Gets the popup of a particular class type
	/// </summary>
	public T get<T>() where T : PopupBase
	{
		System.Type popup_type = typeof(T);
		PopupBase popup = null;

		// Popups are created lazily, one instance per type, and reused on every later call.
		if(!m_popups.TryGetValue(popup_type, out popup))
		{
			popup = instantiate_popup<T>();
		}

		// Null when the prefab could not be instantiated. Nothing is cached in that case, so the
		// next call tries again.
		return popup as T;
	}

	/// <summary>
	/// Gets a popup of a particular class type, if loaded and active.
	/// </summary>
	/// <typeparam name="T">Type of popup</typeparam>
	public T get_active<T>() where T : PopupBase
	{
		for (int i = 0, count = m_popup_stack.Count; i < count; i++)
		{
			// The type match is exact. get_active<PopupGenericMessage>() does not return a
			// PopupNoInternet even though that class derives from it. The search runs from the
			// bottom of the stack, so the first match wins.
			if (m_popup_stack[i].IsShowing && m_popup_stack[i].GetType() == typeof(T))
			{
				return m_popup_stack[i] as T;
			}
		}

		return null;
	}

	/// <summary>
	/// Gets the tooltip anchor, if on exists. Otherwise returns null.
	/// </summary>
	/// <returns>The tooltip anchor</returns>
	/// <param name="placement">Placement.</param>
	public TooltipAnchor get_tooltip_anchor(TooltipPlacement placement)
	{
		return (m_popup_stack.Count > 0) ? m_popup_stack[m_popup_stack.Count - 1].get_tooltip_anchor(placement) : null;
	}

	/// <summary>
	/// Determines if a particular popup is currently active
	/// </summary>
	public bool is_active<T>() where T:PopupBase
	{
		return get_active<T>() != null;
	}

	/// <summary>
	/// Dismisses a particular popup if it is currently active
	/// </summary>
	public void dismiss_if_active<T>() where T:PopupBase
	{
		if(is_active<T>())
		{
			get<T>().dismiss();
		}
	}

	/// <summary>
	/// The popup passed as exclude is skipped. Tombstoned popups count as active only when
	/// include_tombstone is true.
	/// </summary>
	public bool is_any_active(bool include_tombstone = false, PopupBase exclude = null)
	{
		for (int i = 0, count = m_popup_stack.Count; i < count; i++)
		{
			if (m_popup_stack[i] == exclude)
			{
				continue;
			}

			if (m_popup_stack[i].IsShowing)
			{
				return true;
			}
			else if (include_tombstone && m_popup_stack[i].IsTombstoned)
			{
				return true;
			}
		}

		return false;
	}

	public PopupBase debug_get_top_popup()
	{
		// Always null outside debug builds.
		if (!Debug.isDebugBuild || m_popup_stack.Count == 0)
		{
			return null;
		}

		return m_popup_stack[m_popup_stack.Count - 1];
	}

	/// <summary>
	/// Returns false and does nothing when the stack is empty. The requester is passed through to
	/// the top popup only.
	/// </summary>
	public bool toggle_input_top_popup(MonoBehaviour requester, bool enable)
	{
		if (m_popup_stack.Count > 0)
		{
			PopupBase topPopup = m_popup_stack[m_popup_stack.Count - 1];

			if (enable)
			{
				topPopup.enable_input(requester);
			}
			else
			{
				topPopup.disable_input(requester);
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Determine if HOME SCREEN should be focusing on CURRENCY_SOFT by checking persistent popups.
	/// </summary>
	public bool is_currency_soft_requested()
	{
		// Only the top popup's flag is consulted; flags on covered popups are ignored.
		var popup = m_popup_stack.last();
		if (popup == null || !popup.PullCurrencySoft)
		{
			return false;
		}

		return popup.PullCurrencySoft;
	}

	/// <summary>
	/// Determine if HOME SCREEN should be focusing on CURRENCY_PREMIUM by checking persistent popups.
	/// </summary>
	public bool is_currency_premium_requested()
	{
		var popup = m_popup_stack.last();
		if (popup == null || !popup.PullCurrencyPremium)
		{
			return false;
		}

		return popup.PullCurrencyPremium;
	}

	/// <summary>
	/// Determine if HOME SCREEN should be focusing on XP by checking persistent popups.
	/// </summary>
	public bool is_xp_requested()
	{
		var popup = m_popup_stack.last();
		if (popup == null || !popup.PullXP)
		{
			return false;
		}

		return popup.PullXP;
	}

	#endregion // General

	// ---
	#region Commands

	/// <summary>
	/// Show pending popups in the priority order.
	/// </summary>
	public void show_pending_popups()
	{
		// Returning here leaves every pending flag set. Later events such as a screen show, a
		// toast dismissal or a battle tutorial dismissal call this again.
		if (!Main.IsGameInitialized)
		{
			return;
		}

		// Do not automatically pop up anything during battle.
		if (Main.BattleManager.IsInBattle)
		{
			return;
		}
		//-------------------------------------------
		if (PopupNoInternet                  .show_if_pending()) { return; }
		// Each check returns as soon as one popup shows, so this list is the priority order and at
		// most one pending popup opens per call. The last entry's result is ignored because
		// nothing follows it.
		if (PopupProcessing                  .show_if_pending()) { return; }
		if (PopupPurchaseFailed              .show_if_pending()) { return; }
		if (PopupPurchaseSuccessful          .show_if_pending()) { return; }
		if (PopupRejoinGame                  .show_if_pending()) { return; }
		if (PopupVideoConfirmationTimedOutChestUpgrade.show_if_pending())   { return; }
		if (PopupClanPostBattleResults.show_if_pending()) { return; }
		if (PopupOfferWallEventStarted       .show_if_pending()) { return; }
		if (PopupWelcomeBackVideoOffer       .show_if_pending()) { return; }
		if (PopupClanCardReceived            .show_if_pending()) { return; }
		if (PopupSocialGameDataProtect       .show_if_pending()) { return; }
		if (PopupRateUs                      .show_if_pending()) { return; }
		if (PopupNotEnoughCurrency           .show_if_pending()) { return; }
		PopupTextUpClanCreated               .show_if_pending();
	}

	/// <summary>
	/// Service types other than the three listed show nothing. A null message is replaced with the
	/// generic connection-failed text.
	/// </summary>
	public void show_social_error_popup(AccountServiceType service_type, string message = null)
	{
		string error;
		switch (service_type)
		{
			case AccountServiceType.FACEBOOK:
				error = Localization.Get("TITLE_FACEBOOK_ERROR");
				break;
			case AccountServiceType.GAME_CENTER:
				error = Localization.Get("TITLE_GAMECENTER_ERROR");
				break;
			case AccountServiceType.GOOGLE_PLAY:
				error = Localization.Get("TITLE_GOOGLE_PLAY_ERROR");
				break;
			default:
				return;
		}

		if (message == null)
		{
			message = Localization.Get("DESCRIPTION_CONNECTION_FAILED");
		}

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(error, message);
	}
	/// <summary>
	/// If the top popup allows back navigation, do it
	/// Example: Back from battle preview (for offline battle selection)
	/// </summary>
	public void navigate_backwards()
	{
		if (m_popup_stack.Count > 0)
		{
			m_popup_stack[m_popup_stack.Count - 1].navigate_backwards();
		}
	}

	/// <summary>
	/// Dismisses all popups in the stack
	/// </summary>
	public void dismiss_all(Action on_complete = null)
	{
		while(m_popup_stack.Count > 0)
		{
			// Popped before dismiss() so that on_popup_dismiss_listener no longer finds it. The
			// listener then returns early instead of re-showing the popup beneath or running the
			// pending queue.
			PopupBase popup = m_popup_stack.pop();
			popup.dismiss();
		}

		// Runs once after the whole stack is cleared, not once per popup.
		Main.collect_garbage();

		if (on_complete != null)
		{
			on_complete();
		}
	}

	#endregion

	// ---
	#region Internal logic

	private T instantiate_popup<T>() where T:PopupBase
	{
		PopupBase new_popup = UIPrefabReferences.instantiate<T>(true);

		if(new_popup == null)
		{
			return null;
		}

		GameHelper.add_child_to_parent(new_popup.transform, m_popups_root, true);

		// The instance is cached by T before being hidden, so it starts inactive until show() is
		// called.
		m_popups[typeof(T)] = new_popup;
		NGUITools.SetActive(new_popup, false);
		
		return new_popup as T;
	}

	#endregion //Internal logic

	// ---
	#region Listeners

	private void add_listeners()
	{
		BattleManager       .on_battle_rewards_available_event   += on_battle_rewards_available_listener;
		CardManager         .on_card_inventory_update_event      += on_card_inventory_update_listener;
		ChestBase           .on_chest_open_event                 += on_chest_open_listener;
		ChestRanked         .on_chest_ranked_status_change_event += on_chest_ranked_status_change_listener;
		ClanManager         .on_clan_created_event               += on_clan_created_listener;
		DonationManager     .on_clan_claim_donations_event       += on_clan_claim_donations_listener;

		ExternalOfferManager.on_external_offers_add_ended_event           += on_external_offers_add_ended_listener;
		ExternalOfferManager.on_external_offers_consumed_event            += on_external_offers_consumed_listener;
		ExternalOfferManager.on_external_offers_ready_to_consume_event    += on_external_offers_ready_to_consume_listener;
		ExternalOfferManager.on_external_offers_show_offer_wall_ended_event += on_external_offers_show_offer_wall_ended_listener;
		ExternalOfferManager.on_external_offers_show_video_ended_event    += on_external_offers_show_video_ended_listener;
		ExternalOfferManager.on_external_offers_s2s_started_event         += on_external_offers_s2s_started_listener;
		ExternalOfferManager.on_external_offers_s2s_ended_event += on_external_offers_s2s_ended_listener;
		ExternalOfferManager.on_external_offers_updated_event             += on_external_offers_updated_listener;

		IAPHelper.on_purchase_initiated_event                += on_purchase_initiated_listener;
		IAPHelper.on_purchase_successful_event               += on_purchase_successful_listener;
		IAPReceiptManager.on_receipt_validated_event         += on_receipt_validated_listener;	
		IAPReceiptManager.on_receipt_invalidated_event       += on_receipt_invalidated_listener;	
		Main.on_server_data_loaded_event                     += on_server_data_loaded_listener;
		Main.on_server_data_shutdown_event                   += on_server_data_shutdown_listener;
		NetworkStateManager.OnConnectedEvent                 += on_network_connected_listener;
		PopupBase.on_popup_dismiss_event                     += on_popup_dismiss_listener;
		ProductBase.on_purchased_event                       += on_purchased_listener;
		ProductChest        .on_product_chest_open_event     += on_product_chest_open_listener;
		ProductManager.on_receipt_consume_succeeded_event    += on_receipt_consume_succeeded_listener;	
		ProductManager.on_receipt_consume_failed_event       += on_receipt_consume_failed_listener;

		SaveSystem.on_load_game_state_started_event          += on_load_game_state_started_listener;
		SaveSystem.on_load_game_state_finished_event         += on_load_game_state_finished_listener;	
		ScreenArenas.on_new_arena_shown_event                += on_new_arena_shown_listener;
		ScreenBase.on_screen_show_event                      += on_screen_show_listener;
		SessionManager.OnApplicationResumeEvent              += on_application_resume_listener;
		ToastBase.on_dismiss_tweens_finished_event           += on_toast_dismiss_tweens_finished_listener;
		TutorialBase.on_tutorial_dismiss_event               += on_tutorial_dismiss_listener;
		UIManager            .on_localize_strings_event      += on_localize_strings_listener;
	}

	/// <summary>
	/// Keeps the stack in show order with the showing popup on top. The popup it covers is
	/// tombstoned rather than dismissed, so it stays on the stack and is re-shown when the one
	/// above it is dismissed.
	/// </summary>
	private void on_popup_show_start(PopupBase popup)
	{
		// If the stack contains a different popup, tombstone it
		if (m_popup_stack.Count > 0 && m_popup_stack.last() != popup)
		{
			m_popup_stack.last().tombstone(this);
		}

		// Re-showing a popup already on the stack moves it to the top instead of adding a
		// duplicate.
		if (m_popup_stack.Contains(popup))
		{
			// Remove the popup so it can be re-added to be the correct order
			m_popup_stack.Remove(popup);
		}

		m_popup_stack.Add(popup);
	}

	private void on_popup_dismiss_listener(PopupBase popup)
	{
		// Popups not on the stack are ignored, including those already removed by dismiss_all.
		if (m_popup_stack.Contains(popup))
		{
			m_popup_stack.Remove(popup);		
		}
		else
		{
			return;
		}

		// Re-showing the new top calls on_popup_show_start again. That popup is already last, so
		// nothing is tombstoned and the order is unchanged. An empty stack falls through to the
		// pending queue instead.
		if (m_popup_stack.Count > 0)
		{
			// Show the previously active popup on the stack
			m_popup_stack.last().show();
		}
		else
		{
			// No previous active popup, so nothing on the stack
			show_pending_popups();
		}
		
		Main.collect_garbage();
	}

	private void on_load_game_state_finished_listener(bool success)
	{
		if (success)
		{
			return;
		}

		get<PopupGenericMessage>().show(
				Localization.Get("TITLE_ERROR"),
				Localization.Get("PHRASE_COULD_NOT_CONNECT"),
				Localization.Get("LABEL_RETRY"),
				delegate
				{
					// The retry is deferred through wait_to_call rather than reloading inside the
					// button callback.
					GameHelper.wait_to_call(this, SaveSystem.load_game_state);
				});
	}

	private void on_load_game_state_started_listener()
	{
		// Reloading game state clears every popup so none outlives the state it was shown for.
		dismiss_all();
	}

	private void on_toast_dismiss_tweens_finished_listener(ToastBase toast)
	{
		show_pending_popups();
	}

	private void on_new_arena_shown_listener(int old_arena, int new_arena)
	{
		// Only a promotion counts. 2 to 3 sets Rate Us pending, 3 to 2 does not, and any change
		// out of arena 0 is skipped.
		if (old_arena == 0)
		{
			// Do not show rate us popup the first time.
			return;
		}

		if (old_arena < new_arena)
		{
			PopupRateUs.try_set_is_pending(PopupRateUsSource.BattleNewArena);
		}
	}

	private void on_battle_rewards_available_listener(BattleRewards rewards)
	{
		// Pending once the current streak reaches the A/B threshold. With a threshold of 3, a
		// third consecutive win qualifies.
		if (rewards == null ||
			rewards.Result != BattleResult.Win ||
			Statistics.NumBattleWinStreak < ABVariables.RATE_US_WIN_STREAK_TRIGGER.Value)
		{
			return;
		}

		// Win streak
		PopupRateUs.try_set_is_pending(PopupRateUsSource.BattleWinStreak);
	}

	private void on_screen_show_listener(ScreenBase screen)
	{
		if (screen is ScreenHome)
		{
			PopupSocialGameDataProtect.try_set_is_pending();
		}

		// Pending popups go first. Video consumption follows because it can open a modal popup of
		// its own.
		show_pending_popups();

		// Consume any pending videos (we can never be in battle at this event)
		// Do this last since it can be a modal popup
		try_consume_video();
	}

	private void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		if (tutorial is TutorialBattleBase)
		{
			show_pending_popups();
		}
	}

	private void on_card_inventory_update_listener(CardInventoryUpdateData card_inventory_update_data)
	{
		// Only show rate us popup when the card was opened via chest (and not, for example, bought via arena exchange).
		if (card_inventory_update_data.Chest == null)
		{
			return;
		}

		if (card_inventory_update_data.Inventory.Card.Rarity == CardRarity.Epic)
		{
			PopupRateUs.try_set_is_pending(PopupRateUsSource.CardEpicEarned);
		}
		else if (card_inventory_update_data.Inventory.Card.Rarity == CardRarity.Legendary)
		{
			PopupRateUs.try_set_is_pending(PopupRateUsSource.CardLegendaryEarned);
		}
	}

	private void on_clan_claim_donations_listener(List<CardReceived> claimed_cards)
	{
		if (!ToastClanCardReceived.CanShow)
		{
			// The popup is used only when the toast cannot show. Pending reflects the current
			// received-card count, so zero cards clears it.
			PopupClanCardReceived.Pending = (MonoBehaviourSingleton<DonationManager>.Instance.CardsReceived.Count > 0);
		}
	}

	private void on_chest_open_listener(ChestBase chest, ChestRewardData data)
	{
		// Only show rate us popup when opening these specific chests via chest, not via currency.
		switch (chest.ChestType)
		{
			case ChestType.Mythic:
			case ChestType.MythicPlus:
				PopupRateUs.try_set_is_pending(PopupRateUsSource.ChestMythicOpened);
				break;

			case ChestType.Diamond:
			case ChestType.DiamondPlus:
				PopupRateUs.try_set_is_pending(PopupRateUsSource.ChestDiamondOpened);
				break;
		}
	}

	private void on_chest_ranked_status_change_listener(ChestRanked chest)
	{
		var offer_man = MonoBehaviourSingleton<ExternalOfferManager>.Instance;
		bool is_enabled = !chest.IsLocked;
		// The upgrade popup needs all four conditions: chest unlocked, upgradable, video uses
		// remaining and a video ready now.
		bool is_uses_left = (offer_man.NumVideosAvailableChestUpgrade > 0);
		bool is_available_now = offer_man.is_video_ready(ExternalOfferItemType.VideoChestUpgrade);

		if (is_enabled && chest.CanUpgrade && is_uses_left && is_available_now)
		{
			var popup_inst = get<PopupChestRanked>();
			popup_inst.show(chest);
		}
	}

	private void on_clan_created_listener(bool success, Clan clan)
	{
		PopupTextUpClanCreated.PendingClan = clan;
		show_pending_popups();
	}

	private void on_application_resume_listener(bool is_new_session_on_return)
	{
		if (is_new_session_on_return)
		{
			show_pending_popups();
		}
	}

	private void on_login_listener()
	{
		if (!IAPHelper.IsSaleActive)
		{
			SaveSystem.set_bool(SAVE_KEY_POPUP_SALE_CURRENCY_PREMIUM_VIEWED, false);
		}

		show_pending_popups();
	}

	private void on_external_offers_add_ended_listener(bool success)
	{
		if (!success)
		{
			get<PopupVideoFailed>().show();
		}
	}

	private void on_external_offers_consumed_listener(List<ExternalOfferBase> offers)
	{
		// Only the first offer in the list is examined. An empty list or a non-consumed status
		// shows nothing.
		if (offers.Count <= 0) { return; }

		ExternalOfferBase popup_offer = offers[0];
		if (popup_offer.Status != ExternalOfferStatus.Consumed) { return; }

		if (popup_offer.IsShopVideoOffer || popup_offer.IsWelcomeBackVideoOffer)
		{
			get<PopupOfferClaimReward>().show(popup_offer);
		}

		if (MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing) // We always show the reward in battle or the reward preview (not actually showing a main screen)
		{
			var chest_mod_offer = popup_offer as ExternalOfferChestModification;
			if (chest_mod_offer != null)
			{
				var offer_chest = chest_mod_offer.Chest;
				if (offer_chest != null)
				{
					var active_chests = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests;
					int chest_count = (active_chests != null) ? active_chests.Length : 0;
					bool is_chest_found = false;
					ChestRanked chest = null;

					// chest is only used when is_chest_found is true, so its value after a miss
					// does not matter.
					for (int i = 0; i < chest_count; i++)
					{
						chest = active_chests[i];
						if (chest != null && chest.ChestID == offer_chest.ChestID)
						{
							is_chest_found = true;
							break;
						}
					}

					if (is_chest_found)
					{
						switch (popup_offer.ItemType)
						{
							case ExternalOfferItemType.VideoChestUpgrade:
								var ranked_popup_inst = get<PopupChestRanked>();
								ranked_popup_inst.show(chest);
								break;
							case ExternalOfferItemType.VideoChestTimerReduction:
								WidgetChestSlotRanked.on_click(this, chest);
								break;
						}
					}
				}
			}
		}
	}

	private void on_external_offers_ready_to_consume_listener()
	{
		try_consume_video();
	}

	private void on_external_offers_show_offer_wall_ended_listener(bool success)
	{
		if (!success)
		{
			get<PopupOfferWallLoadFailed>().show();
		}
	}

	private void on_external_offers_show_video_ended_listener(bool success)
	{
		if (!success)
		{
			get<PopupVideoFailed>().show();
		}
	}

	private void on_external_offers_s2s_ended_listener(ExternalOfferBase offer, bool success)
	{
		// VIDEO_AWARD_CONFIRMATION_REQUIRED
		if (!success && offer != null && ABVariables.VIDEO_AWARD_CONFIRMATION_REQUIRED.Value)
		{
			if (offer.ItemType == ExternalOfferItemType.VideoChestUpgrade)
			{
				// Off the home screen the popup is deferred through its Pending flag.
				// show_pending_popups picks it up later.
				if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>())
				{
					// NOTE: We guarantee we're home via the pending pop up flow.
					get<PopupVideoConfirmationTimedOutChestUpgrade>().show();
				}
				else
				{
					PopupVideoConfirmationTimedOutChestUpgrade.Pending = true;
				}
			}
			else if (offer.IsShopVideoOffer)
			{
				get<PopupVideoConfirmationTimedOut>().show();
			}
		}
	}

	private void on_external_offers_s2s_started_listener(ExternalOfferItemType item_type)
	{
		if (item_type == ExternalOfferItemType.OfferWallCurrencyPremium)
		{
			get<PopupOfferWall>().show_post_offer_wall();
		}
	}

	private void on_external_offers_updated_listener()
	{
		try_consume_video();
	}

	private void on_network_connected_listener(bool is_connected)
	{
		if (!is_connected)
		{
			// The stack is cleared first so the no-internet popup ends up as the only popup.
			dismiss_all();
			get<PopupNoInternet>().show();
		}
	}

	private void on_localize_strings_listener()
	{
		for (int i = 0, count = m_popup_stack.Count; i < count; i++)
		{
			m_popup_stack[i].localize_strings();
		}
	}

	private void on_purchase_initiated_listener(string sku)
	{
		show_pending_popups();
	}

	private void on_purchase_successful_listener(IAPOffer offer)
	{
		show_pending_popups();
	}

	private void on_receipt_validated_listener(IAPReceipt receipt, IAPOffer offer)
	{
		show_pending_popups();
	}

	private void on_receipt_invalidated_listener(IAPReceipt receipt)
	{
		PopupPurchaseFailed.add_pending_bad_receipt(receipt);
		show_pending_popups();
	}

	private void on_purchased_listener(ProductBase product, ProductSource source)
	{
		if (product is ProductIAP)
		{
			PopupRateUs.try_set_is_pending(PopupRateUsSource.IAP);
		}
	}

	private void on_product_chest_open_listener(ProductChest product, ChestRewardData chest_data)
	{
		// Only show rate us popup when opening these specific chests via currency, not via key.
		switch (product.Chest.ChestType)
		{
			case ChestType.Mythic:
			case ChestType.MythicPlus:
				PopupRateUs.try_set_is_pending(PopupRateUsSource.ChestMythicOpened);
				break;

			case ChestType.Diamond:
			case ChestType.DiamondPlus:
				PopupRateUs.try_set_is_pending(PopupRateUsSource.ChestDiamondOpened);
				break;
		}
	}

	private void on_receipt_consume_succeeded_listener(IAPReceipt receipt)
	{
		// The receipt is queued even when the success popup is already showing. The queue is only
		// kicked when no success popup is active.
		PopupPurchaseSuccessful.Pending.Add(receipt.receipt_id);
		if(!is_active<PopupPurchaseSuccessful>())
		{
			show_pending_popups();
		}
	}

	private void on_server_data_loaded_listener(bool success)
	{
		if(success)
		{
			PopupChestSlotsFull.patch_save_data();

			PopupRateUs.patch_save_data();
		}
	}

	/// <summary>
	/// Pending flags are cleared before dismiss_all, so nothing queued before shutdown can reappear
	/// afterwards.
	/// </summary>
	private void on_server_data_shutdown_listener()
	{
		// Dismiss all active and pending popups

		PopupNoInternet                  .Pending = false;
		PopupPurchaseFailed              .clear_pending_receipts();
		PopupPurchaseSuccessful          .Pending.Clear();
		PopupRejoinGame                  .Pending = false;
		PopupClanPostBattleResults       .PendingData = null;
		PopupClanCardReceived            .Pending = false;
		PopupSocialGameDataProtect       .IsPending = false;
		PopupRateUs                      .IsPending = false;
		PopupNotEnoughCurrency           .Pending = false;
		PopupTextUpClanCreated           .PendingClan = null;
		dismiss_all(null);
	}

	private void on_receipt_consume_failed_listener(IAPReceipt receipt)
	{
		PopupPurchaseFailed.add_pending_bad_receipt(receipt);
		show_pending_popups();
	}
	#endregion //Listeners
	private void try_consume_video()
	{
		// realtimeSinceStartup counts from application start and ignores timeScale. Nothing is
		// consumed in the first 30 seconds, and later triggers retry.
		if (Time.realtimeSinceStartup < VIDEO_CONSUME_MIN_SESSION_TIME_SECONDS)
		{
			return;
		}

		// We NEVER consume videos unless we are in the pure main screens. 
		// We should NOT consume when we're about to join a friendly battle
		// We should NOT consume during the social battle or player battle scenes with a chest in the rewards section
		// We should NOT consume anything during a tutorial as well.
		// NOTE: We can still show the PostBattleBonusData.cs reward components in any battle, even if we don't consume it.
		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return;
		}

		if (MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsWaitingForBattle)
		{
			return;
		}

		// For now we can consume more than 1 video at once, since all the offer types are from different sources
		foreach (var offer in MonoBehaviourSingleton<ExternalOfferManager>.Instance.Offers)
		{
			// Only idle video offers are handled. Offers of other types or ones already busy are
			// skipped.
			if (offer.OfferType != ExternalOfferType.Video || offer.IsBusy)
			{
				continue;
			}

			// consume(false) is used when an offer is ready for manual consumption, consume(true)
			// when it allows auto-consumption.
			if (offer.CanConsume)
			{
				offer.consume(false);
			}

			if (offer.CanAutoConsume)
			{
				offer.consume(true);
			}
		}
	}
}
