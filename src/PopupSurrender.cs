using UnityEngine;

/// <summary>
/// Asks the player whether to surrender the battle (the battle screen's surrender button and back navigation). Confirming
/// resigns the battle, which the server ends as a loss; declining goes back to the battle.
/// </summary>
public class PopupSurrender : PopupBase
{
	#region Serialized Fields
	[SerializeField] private UILabel m_label_title;
	[SerializeField] private UILabel m_label_message;
	#endregion

	#region Public Methods
	public override void localize_strings()
	{
		base.localize_strings();

		if (m_label_title != null)
		{
			m_label_title.text = Localization.Get("LABEL_SURRENDER");
		}
		if (m_label_message != null)
		{
			m_label_message.text = Localization.Get("DESCRIPTION_SURRENDER");
		}
	}

	public void on_confirm_click()
	{
		dismiss();

		if (Main.BattleManager != null && Main.BattleManager.Battle != null && Main.BattleManager.Battle.AllowResign)
		{
			Main.BattleManager.resign_battle();
		}
	}

	public void on_decline_click()
	{
		dismiss();
	}
	#endregion

	#region Listeners
	protected override void add_listeners()
	{
		base.add_listeners();

		Battle.on_battle_over_event += on_battle_over_listener;
		Battle.on_battle_quit_event += on_battle_quit_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		Battle.on_battle_over_event -= on_battle_over_listener;
		Battle.on_battle_quit_event -= on_battle_quit_listener;
	}

	private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
	{
		if (IsShowing)
		{
			dismiss();
		}
	}

	private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
	{
		if (IsShowing)
		{
			dismiss();
		}
	}
	#endregion
}
