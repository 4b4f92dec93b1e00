/*
 * Shows one battle history entry: both players' names, clans, tower HP, trophies and decks, the
 * result label and header sprite, the trophy change, and a live "ago" timer. All display work
 * happens in populate; refresh is empty, so a row updates only when populate runs again. Clicking
 * either side requests that player's profile from the battle data and shows it in a popup.
 */
using UnityEngine;
using System;
using System.Collections;

public class WidgetScrollableBattle : WidgetScrollable
{
	[SerializeField] UILabel m_label_result;
	[SerializeField] UILabel m_label_timer;
	[SerializeField] UILabel m_label_tower_hp;
	[SerializeField] UILabel m_label_trophy_difference;
	[SerializeField] UISprite m_sprite_header_victory;
	[SerializeField] UISprite m_sprite_header_defeat;
	[SerializeField] UISprite m_sprite_header_draw;
	[SerializeField] PlayerInfo m_player_1;
	[SerializeField] PlayerInfo m_player_2;
	
	private BattleInfo m_data = null;

	public override ISortable Data
	{
		get { return m_data; }
	}
	
	/// <summary>
	/// Serializable so each side's labels can be assigned in the inspector; every field is optional
	/// and skipped when unassigned.
	/// </summary>
	[Serializable]
	private class PlayerInfo
	{
		[SerializeField] UILabel m_label_clan_name;
		[SerializeField] UILabel m_label_player_name;
		[SerializeField] UILabel m_label_tower_hp;
		[SerializeField] UILabel m_label_trophies;
		[SerializeField] UISprite m_sprite_clan_icon;
		[SerializeField] WidgetDeck m_widget_deck;
		
		public void populate(BattleInfo.PlayerInfo player_info)
		{
			if (m_label_clan_name != null)
			{
				// An empty or null clan name shows the localized no-clan phrase.
				m_label_clan_name.text = string.IsNullOrEmpty(player_info.ClanName) ? Localization.Get("PHRASE_NO_CLAN") : player_info.ClanName;
			}
			if (m_label_player_name != null)
			{
				m_label_player_name.text = player_info.Name;
			}
			if (m_label_tower_hp != null)
			{
				m_label_tower_hp.text = player_info.TowerHP.ToString();
			}
			if (m_label_trophies != null)
			{
				m_label_trophies.text = player_info.Trophies.ToString();
			}
			if (m_sprite_clan_icon != null)
			{
				m_sprite_clan_icon.spriteName = player_info.ClanEmblem.ID;
			}
			if (m_widget_deck != null)
			{
				m_widget_deck.populate(player_info.Deck);
			}
		}
	}

	public override void populate(object data)
	{
		m_data = data as BattleInfo;
		if (m_data == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}
		
		m_player_1.populate(m_data.Player1);
		m_player_2.populate(m_data.Player2);
		
		if (m_label_result != null)
		{
			// Invalid clears the label; any result not listed leaves the text unchanged.
			switch (m_data.Result)
			{
			case BattleResult.Win:
				m_label_result.text = Localization.Get("LABEL_VICTORY");
				break;
			case BattleResult.Lose:
				m_label_result.text = Localization.Get("LABEL_DEFEAT");
				break;
			case BattleResult.Tie:
				m_label_result.text = Localization.Get("LABEL_DRAW");
				break;
			case BattleResult.Invalid:
				m_label_result.text = null;
				break;
			}
		}

		// At most one header sprite is active, and Invalid hides all three.
		NGUITools.SetActive(m_sprite_header_victory, m_data.Result == BattleResult.Win);
		NGUITools.SetActive(m_sprite_header_defeat, m_data.Result == BattleResult.Lose);
		NGUITools.SetActive(m_sprite_header_draw, m_data.Result == BattleResult.Tie);

		if (m_label_tower_hp != null)
		{
			// Combined tower HP line, e.g. "3 - 1".
			m_label_tower_hp.text = string.Format("{0} - {1}", m_data.Player1.TowerHP, m_data.Player2.TowerHP);
		}
		
		if (m_label_timer != null)
		{
			// The coroutine loops without end, rewriting the timer text after each WAIT_FOR_TIMER
			// wait.
			StartCoroutine(timer_coroutine());
		}
		
		if (m_label_trophy_difference != null)
		{
			// Section format: 5 shows "+5", -3 shows "-3", and zero shows "0".
			m_label_trophy_difference.text = m_data.TrophyDelta.ToString("+#;-#;0");
		}
	}
	
	public override void refresh()
	{
	}	
	
	public void on_player_1_click()
	{
		// The profile is requested with the battle data and delivered to on_get_player_profile;
		// on_player_2_click differs only in the flag.
		Main.PlayerProfileManager.get_profile(on_get_player_profile, m_data, true);
	}
	
	public void on_player_2_click()
	{
		Main.PlayerProfileManager.get_profile(on_get_player_profile, m_data, false);
	}
	
	public void on_get_player_profile(PlayerProfile profile)
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show(profile);
	}
	
	private IEnumerator timer_coroutine()
	{
		while (true)
		{
			m_label_timer.text = Localization.Format("PHRASE_AGO", StringDefinitions.build_timer(m_data.SecondsSinceBattleEnded));
			yield return UIManager.WAIT_FOR_TIMER;
		}
	}

}
