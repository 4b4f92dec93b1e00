/*
 * Quit confirmation popup: clicking quit shows a transaction-in-progress display, blocks input and
 * calls the ad system's quit one frame later.
 */
using System.Collections;
using UnityEngine;

public class PopupQuitGame : PopupBase
{
	[SerializeField]
	private GameObject m_display_transaction_in_progress;

	// Interface.
	public void on_quit_game_click()
	{
		NGUITools.SetActive(m_display_transaction_in_progress, true);
		disable_input(this);
		StartCoroutine(quit_coroutine());
	}

	private IEnumerator quit_coroutine()
	{
		// Waiting one frame lets the activated display take effect before quit_game runs.
		yield return null;
		AdSystem.quit_game();
	}

	private void on_quit_cancelled()
	{
		NGUITools.SetActive(m_display_transaction_in_progress, false);
		enable_input(this);
		dismiss();
	}
}
