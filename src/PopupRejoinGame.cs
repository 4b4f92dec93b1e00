/*
 * Offers a rejoin prompt built on a confirmation popup, in two modes. The static path consumes the
 * Pending flag after a lost connection and, on confirm, reconnects or searches. The instance path
 * makes declining abort the battle and start a new search. m_search_new records which mode is
 * showing. Confirming swaps the rejoin display for the reconnect display, and on_show_start swaps
 * them back the next time the popup opens.
 */
using UnityEngine;

public class PopupRejoinGame : PopupConfirmation
{
	// Public Methods
	public static bool show_if_pending()
	{
		// Pending stays set while a tutorial is active, so a later call can still show the prompt.
		if (!Pending || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}

		Pending = false;
		PopupRejoinGame popup = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupRejoinGame>();
		// Cleared so that declining in this mode only quits the battle, without starting a search.
		popup.m_search_new = false;
		popup.show(null, Localization.Get("DESCRIPTION_LOST_CONNECTION"), Localization.Get("LABEL_REJOIN"), Localization.Get("LABEL_CANCEL"), reconnect, null);
		return true;
	}

	// Additional Methods
	public void show(System.Action on_confirm, System.Action on_decline)
	{
		m_search_new = true;
		show(null,
		     Localization.Get("DESCRIPTION_REJOIN"),
		     Localization.Get("LABEL_REJOIN"),
		     Localization.Get("LABEL_SEARCH_NEW"),
		     on_confirm,
		     on_decline);
	}

	public override bool navigate_backwards()
	{
		// Back navigation is refused once the reconnect display is up, so the popup cannot be
		// dismissed mid-reconnect.
		if (m_display_reconnect.activeSelf)
		{
			return(false);
		}
		validate_disable_input_requests();
		if (m_disable_input_requests.Count > 0)
		{
			return(false);
		}
		dismiss();
		return(true);
	}

	public override void on_confirm_click()
	{
		base.on_confirm_click();
		NGUITools.SetActive(m_display_rejoin_game, false);
		NGUITools.SetActive(m_display_reconnect, true);
	}

	public override void on_decline_click()
	{
		base.on_decline_click();
		// The battle is quit in both modes; only the instance mode, with m_search_new set, goes on
		// to a new search.
		Main.BattleManager.quit_battle(BattleQuitSource.BattleAborted);
		if (!m_search_new)
		{
			return;
		}
		Main.BattleManager.find_battle("SearchNewButton");
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		NGUITools.SetActive(m_display_rejoin_game, true);
		NGUITools.SetActive(m_display_reconnect, false);
	}

	private static void reconnect()
	{
		// Reconnects only when a match token is stored and the multiplayer tutorial is done;
		// otherwise a fresh search tagged "Reconnect" starts instead.
		if (!string.IsNullOrEmpty(Main.BattleManager.MatchToken)
		    && MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>())
		{
			Main.BattleManager.reconnect();
		}
		else
		{
			Main.BattleManager.find_battle("Reconnect");
		}
	}
	// Public Properties
	public static bool Pending { get; set; }

	private bool m_search_new = false;

	// Cached References
	[SerializeField] private GameObject m_display_reconnect = null;
	[SerializeField] private GameObject m_display_rejoin_game = null;
}
