/*
 * Fills two name/rules label pairs with the Classic and Quick Play descriptions. The battle
 * manager's primary game mode goes in the first pair and the other mode in the second.
 */
using UnityEngine;

public class PopupGameModeRules : PopupBase
{
	#region Sub-Classes & Enums

	#endregion



	#region Consts & Readonlys

	#endregion



	#region Events & Delegates

	#endregion



	#region Properties

	#endregion



	#region Fields

	[SerializeField]
	private UILabel			m_label_game_mode_primary_name = null;
	[SerializeField]
	private UILabel			m_label_game_mode_primary_rules = null;

	[SerializeField]
	private UILabel			m_label_game_mode_secondary_name = null;
	[SerializeField]
	private UILabel			m_label_game_mode_secondary_rules = null;

	#endregion



	#region Methods

	public override void localize_strings()
	{
		base.localize_strings();

		// Both modes' texts are fetched up front because every branch below uses all four.
		string battleClassic = Localization.Get("LABEL_CLASSIC_BATTLE_COLON");
		string battleClassicRules = Localization.Get("DESCRIPTION_GAME_MODE_RULES_CLASSIC");

		string battleQP = Localization.Get("LABEL_QUICK_PLAY_BATTLE_COLON");
		string battleQPRules = Localization.Get("DESCRIPTION_GAME_MODE_RULES_QUICK_PLAY");
		
		// QuickPlay swaps the order, while Classic and any other mode show Classic first. For
		// example, a primary mode of QuickPlay puts the Quick Play name and rules in the primary
		// labels and Classic in the secondary ones.
		switch (Main.BattleManager.GameModePrimary)
		{
			case GameMode.Classic:
			{
				m_label_game_mode_primary_name.text = battleClassic;
				m_label_game_mode_primary_rules.text = battleClassicRules;
				m_label_game_mode_secondary_name.text = battleQP;
                m_label_game_mode_secondary_rules.text = battleQPRules;
				break;
			}
			case GameMode.QuickPlay:
			{
				m_label_game_mode_primary_name.text = battleQP;
				m_label_game_mode_primary_rules.text = battleQPRules;
				m_label_game_mode_secondary_name.text = battleClassic;
				m_label_game_mode_secondary_rules.text = battleClassicRules;
				break;
			}
			default:
			{
				m_label_game_mode_primary_name.text = battleClassic;
				m_label_game_mode_primary_rules.text = battleClassicRules;
				m_label_game_mode_secondary_name.text = battleQP;
				m_label_game_mode_secondary_rules.text = battleQPRules;
				break;
			}
		}
	}

	#endregion
}
