/*
 * After a clan friendly battle, asks the player whether to post the results. It shows both
 * players' names, their remaining tower health as text and as bar fills, and the winner. The
 * battle waits in the static PendingData until show_if_pending opens the popup. Posting, ignoring
 * or navigating back clears it and tells FriendlyBattleManager whether to post.
 */
using UnityEngine;

public class PopupClanPostBattleResults : PopupConfirmation
{
	public static BattleRewards PendingData { get; set; }
	
	[SerializeField] private GameObject m_display_p1_winner;
	[SerializeField] private GameObject m_display_p2_winner;
	[SerializeField] private UILabel m_label_p1_name;
	[SerializeField] private UILabel m_label_p1_tower_health;
	[SerializeField] private UILabel m_label_p2_name;
	[SerializeField] private UILabel m_label_p2_tower_health;
	[SerializeField] private UISprite m_sprite_p1_tower_health;
	[SerializeField] private UISprite m_sprite_p2_tower_health;
	
	public static bool show_if_pending()
	{
		// Returns false without showing anything when no battle is waiting.
		if (PendingData == null)
		{
			return false;
		}

		// There is no title. Confirm runs post_battle and decline runs ignore_battle.
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanPostBattleResults>().show(null, Localization.Get("DESCRIPTION_POST_BATTLE_RESULTS", false), post_battle, ignore_battle, UIShowSource.Untracked);
		return true;
	}

	public override bool navigate_backwards()
	{
		// Going back counts as declining to post.
		ignore_battle();
		dismiss();
		return true;
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		m_label_p1_name.text                   = Main.PlayerProfileManager.LocalProfile.PlayerName;
		m_label_p1_tower_health.text           = PendingData.TowerHealthLocalEnd.ToString();
		m_label_p2_name.text                   = PendingData.OpponentName;
		m_label_p2_tower_health.text           = PendingData.TowerHealthEnemyEnd.ToString();
		
		var p1_tower_health_percentage         = 0.0f;
		// A zero starting health leaves the bar empty instead of dividing by zero. Example: 1500
		// left of 3000 gives a 0.5 fill, and Clamp01 keeps an end value above the start at 1.
		if (PendingData.TowerHealthLocalStart != 0)
		{
			p1_tower_health_percentage         = Mathf.Clamp01(PendingData.TowerHealthLocalEnd / (float)PendingData.TowerHealthLocalStart);
		}

		var p2_tower_health_percentage         = 0.0f;
		if (PendingData.TowerHealthEnemyStart != 0)
		{
			p2_tower_health_percentage         = Mathf.Clamp01(PendingData.TowerHealthEnemyEnd / (float)PendingData.TowerHealthEnemyStart);
		}

		m_sprite_p1_tower_health.fillAmount    = p1_tower_health_percentage;
		m_sprite_p2_tower_health.fillAmount    = p2_tower_health_percentage;

		// Any result other than Win or Lose leaves both winner markers hidden.
		NGUITools.SetActive(m_display_p1_winner, PendingData.Result == BattleResult.Win);
		NGUITools.SetActive(m_display_p2_winner, PendingData.Result == BattleResult.Lose);
	}

	private static void ignore_battle()
	{
		PendingData = null;
		MonoBehaviourSingleton<FriendlyBattleManager>.Instance.post_battle_results(false);
	}

	private static void post_battle()
	{
		PendingData = null;
		MonoBehaviourSingleton<FriendlyBattleManager>.Instance.post_battle_results(true);
	}
}
