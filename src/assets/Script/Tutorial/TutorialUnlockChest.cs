/*
 * Drives an optional tutorial that points at a ranked chest on the home screen and, once that
 * chest's popup is open, at its unlock button. The static listeners added by register() all funnel
 * into unsubscribe_and_show, which checks a chain of gates and, when every gate passes,
 * unregisters and asks TutorialManager to show this tutorial. While it is showing, the instance
 * listeners on chest status, popup and screen events call refresh. refresh binds three
 * PositionUpdater pointers to the target slot or popup and decides which one is active. Showing
 * ScreenChestOpen completes the tutorial.
 */
using UnityEngine;
using System.Linq;

/*===============================================================================================
| Name: TutorialUnlockChest
| Summary: Optional tutorial.
|		Point to the chest in the top left and explain that pressing it will display the chest
|       enabling you to open it.
| Chance to skip: Acceptable. 
=================================================================================================*/
public class TutorialUnlockChest : TutorialInteractionHighlight
{
	/// <summary>
	/// Pointer that refresh shows on the target chest's slot when that chest is neither locked nor
	/// unlocking; it shares its target slot with m_parent_tap_chest_slot.
	/// </summary>
	[SerializeField] private PositionUpdater m_parent_tap_chest_open;
	[SerializeField] private PositionUpdater m_parent_tap_chest_slot;
	/// <summary>
	/// Pointer bound to the open PopupChestRanked's DisplayUnlockAvailable, shown only while that
	/// popup is active.
	/// </summary>
	[SerializeField] private PositionUpdater m_parent_tap_chest_unlock;

	/*===========================================================================================
	| Static Methods
	===========================================================================================*/
	public static void register()
	{
		// Players who have already completed this tutorial get no listeners, so it can never be
		// offered again.
		if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockChest>())
		{
			return;
		}

		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
		// The screen show and dismiss hooks are static here and separate from the instance ones
		// added in add_listeners, which only run while the tutorial is showing.
		ScreenBase.on_screen_show_event += static_on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event += static_on_screen_dismiss_listener;
	}

	public static void unregister()
	{
		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;
		ScreenBase.on_screen_show_event -= static_on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event -= static_on_screen_dismiss_listener;
	}

	private static void static_on_screen_show_listener(ScreenBase screen)
	{
		// Only ScreenHome appearing triggers a check; other screens are ignored until a heartbeat
		// or tutorial dismissal.
		ScreenHome home = screen as ScreenHome;
		if (home != null)
		{
			unsubscribe_and_show();
		}
	}

	private static void static_on_screen_dismiss_listener(ScreenBase screen)
	{
		ScreenChestOpen chest_open = screen as ScreenChestOpen;
		if (chest_open != null)
		{
			UIManager.HUDBottom.unlock_all_buttons();
			// Removes itself after the first ScreenChestOpen dismissal, so the bottom HUD buttons
			// are unlocked once.
			ScreenBase.on_screen_dismiss_event -= static_on_screen_dismiss_listener;
		}
	}

	private static void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		// The tutorial will record itself with the skip/complete/fail methods.
		unsubscribe_and_show();
	}

	private static void on_tutorial_heartbeat_listener()
	{
		unsubscribe_and_show();
	}

	/// <summary>
	/// The gates run in order and any failure just returns with the listeners still attached, so
	/// the next heartbeat, dismissal or home-screen show retries. It passes only outside battle,
	/// with a main screen showing, the UI not busy, TutorialBattle01 done, at least one ranked
	/// chest, and ScreenHome active.
	/// </summary>
	private static void unsubscribe_and_show()
	{
		// Do not show during a battle.
		if (Main.BattleManager.IsInBattle)
		{
			return;
		}

		// Do not show until the ScreenHome is open and no screen is transitioning.
		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return;
		}

		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_ui_busy())
		{
			return;
		}

		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialBattle01>())
		{
			return;
		}

		if (MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChests == 0)
		{
			return;
		}

		if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>())
		{
			return;
		}

		// Unregistering before showing stops further events from requesting the tutorial a second
		// time.
		unregister();
		MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialUnlockChest>();
	}

	/*===========================================================================================
	| Required Methods
	===========================================================================================*/
	private ChestRanked get_target_chest()
	{
		// Preference order: the first non-null chest that is not locked, then the first unlocking
		// one, then element 0. For example, with chests [locked, unlocking, unlocked] the third is
		// chosen; with [locked, unlocking] the second is chosen.
		ChestRanked chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests.FirstOrDefault((ChestRanked x) => { return x != null && !x.IsLocked; });
		if (chest == null)
		{
			chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests.FirstOrDefault((ChestRanked x) => { return x != null && x.IsUnlocking; });
		}

		if (chest == null)
		{
			chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests[0];
		}

		return chest;
	}

	protected override Transform fetch_widget_transform()
	{
		ChestRanked chest = get_target_chest();
		PopupChestRanked chest_ranked = MonoBehaviourSingleton<PopupManager>.Instance.get_active<PopupChestRanked>();
		// With the chest popup open on a locked chest, the highlight moves to the popup's anchor
		// instead of the home slot.
		if (chest.IsLocked && chest_ranked != null)
		{
			// Chest is locked and it was pressed, highlight the unlock button.
			return chest_ranked.Anchor;
		}
		else
		{
			ScreenHome home = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>();
			// This yields null only when the chest is both unlocking and locked; otherwise it uses
			// the home slot holding this chest.
			return !chest.IsUnlocking || !chest.IsLocked
				? home.RankedChestSlots.FirstOrDefault(x => { return x.Chest == chest; }).transform
				: null;
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		UIManager.HUDBottom.show(UIShowSource.Untracked);
		// Restricts the bottom HUD to the home screen while the tutorial runs; refresh then
		// applies the current chest state at once instead of waiting for the first event.
		UIManager.HUDBottom.tutorial_lock<ScreenHome>();

		MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.Home);
		refresh();
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.None);
		restore_widget_parent();
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		// Every subscription here has a matching removal in remove_listeners; keep the two lists
		// in step.
		ChestRanked.on_chest_ranked_status_change_event += on_chest_ranked_status_change_listener;
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		PopupBase.on_popup_show_event += on_popup_show_listener;
		ScreenBase.on_screen_show_event += on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		ChestRanked.on_chest_ranked_status_change_event -= on_chest_ranked_status_change_listener;
		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		PopupBase.on_popup_show_event -= on_popup_show_listener;
		ScreenBase.on_screen_show_event -= on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
	}

	private void on_chest_ranked_status_change_listener(ChestRanked chest)
	{
		refresh();
	}

	private void on_popup_dismiss_listener(PopupBase popup)
	{
		if (!this.IsShowing)
		{
			return;
		}

		refresh();

		// Closing the chest popup moves the target back to the slot, so the widget is restored and
		// pulled again to follow the new target.
		if (popup is PopupChestRanked)
		{
			restore_widget_parent();
			pull_interaction_widget();
		}
	}

	private void on_popup_show_listener(PopupBase popup)
	{
		if (!this.IsShowing)
		{
			return;
		}
		
		refresh();
		PopupChestRanked ranked = popup as PopupChestRanked;
		if (ranked != null)
		{
			// Marks the popup as under tutorial control, then re-pulls the highlight so it lands
			// on the popup's anchor.
			ranked.TutorialLocked = true;

			restore_widget_parent();
			pull_interaction_widget();
		}
	}

	private void on_screen_show_listener(ScreenBase screen)
	{			
		if (!this.IsShowing)
		{
			return;
		}

		refresh();

		if (screen is ScreenChestOpen)
		{
			// Reaching the chest-open screen means the player followed the steps, so the tutorial
			// finishes here.
			complete();
		}
	}

	private void on_screen_dismiss_listener(ScreenBase screen)
	{
		// There is no IsShowing check here because refresh returns early on its own when the
		// tutorial is not showing.
		refresh();
	}

	private void refresh()
	{
		if (!this.IsShowing)
		{
			return;
		}

		// The pointers only have something to show when ranked chests exist and ScreenHome is
		// active; the popup being active counts as the unlock step.
		bool show_content = MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChests > 0 && MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>();
		bool unlocking = MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupChestRanked>();
		ChestRanked chest = get_target_chest();

		// Targets are bound lazily and only while null. Once a slot or popup is bound, it is not
		// re-pointed if get_target_chest later picks another chest.
		if (m_parent_tap_chest_open.Target == null || m_parent_tap_chest_slot.Target == null)
		{
			ScreenHome home = MonoBehaviourSingleton<ScreenManager>.Instance.get_active<ScreenHome>();
			if (home != null)
			{
				WidgetChestSlotRanked slot = home.RankedChestSlots.FirstOrDefault(x => { return x.Chest == chest; });
				if (slot != null)
				{
					m_parent_tap_chest_open.Target = slot.transform;
					m_parent_tap_chest_slot.Target = slot.transform;
				}
			}
		}

		if (m_parent_tap_chest_unlock.Target == null)
		{
			PopupChestRanked ranked = MonoBehaviourSingleton<PopupManager>.Instance.get_active<PopupChestRanked>();
			if (ranked != null)
			{
				m_parent_tap_chest_unlock.Target = ranked.DisplayUnlockAvailable.transform;
			}
		}

		// At most one pointer is active: open for an unlocked chest, slot for a locked chest with
		// the popup closed, unlock for a locked chest with the popup open. All three are hidden
		// while the chest is unlocking.
		NGUITools.SetActive(m_parent_tap_chest_open, show_content && !chest.IsUnlocking && !chest.IsLocked);
		NGUITools.SetActive(m_parent_tap_chest_slot, show_content && !chest.IsUnlocking && chest.IsLocked && !unlocking);
		NGUITools.SetActive(m_parent_tap_chest_unlock, show_content && !chest.IsUnlocking && chest.IsLocked && unlocking);

		// While a chest is unlocking, the card collection and upgrade screens are preloaded.
		if (chest.IsUnlocking)
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.preload<ScreenCardCollection>();
			MonoBehaviourSingleton<ScreenManager>.Instance.preload<ScreenCardUpgrading>();
		}
	}
}
