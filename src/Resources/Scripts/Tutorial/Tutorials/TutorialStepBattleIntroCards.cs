/*
 * Opens the chest and shows the cards. After m_card_to_hand_delay seconds, or on a dismiss tap, it
 * asks TutorialBattleIntro to move a card to the hand. The tap override does not call dismiss
 * itself.
 */
using UnityEngine;


public class TutorialStepBattleIntroCards : TutorialStepBase
{
	private TutorialBattleIntro m_tutorial_battle_intro;

	[SerializeField]
	private float m_card_to_hand_delay = 10.0f;

	protected override void on_show()
	{
		base.on_show();
		
		m_tutorial_battle_intro = m_tutorial as TutorialBattleIntro;
		m_tutorial_battle_intro.open_chest();
		m_tutorial_battle_intro.show_cards();
		GameHelper.wait_to_call(this, () => { m_tutorial_battle_intro.transition_card_to_hand(this); }, m_card_to_hand_delay);
	}

	protected override void on_dismiss_tap()
	{
		m_tutorial_battle_intro.transition_card_to_hand(this);
	}
}
