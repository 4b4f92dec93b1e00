/*
 * A confirmation popup whose confirm runs the base confirm behaviour and then skips the battle
 * tutorials.
 */
using UnityEngine;

public class PopupSkipTutorial : PopupConfirmation
{
	public override void on_confirm_click()
	{
		base.on_confirm_click();
		MonoBehaviourSingleton<TutorialManager>.Instance.skip_battle_tutorials();
	}
}
