using System.Collections;

/// <summary>
/// Screen training intro.
/// </summary>
public class ScreenTrainingIntro : ScreenWorldBase 
{
	/// <summary>
	/// <see langword="public"/> <see langword="override"/> <see langword="bool"/>
	/// navigate_backwards().
	/// </summary>
	/// 
	/// <returns>The navigate backwards.</returns>
	public override bool navigate_backwards()
	{
		// Back navigation is always refused; the screen leaves only through its own dismiss calls.
		return false;
	}
	/// <summary>
	/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
	/// add_listeners().
	/// </summary>
	/// 
	protected override void add_listeners()
	{
		base.add_listeners();

		// Tutorial.
		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_skip_event += on_tutorial_skip_listener;
	}
	/// <summary>
	/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
	/// remove_listeners().
	/// </summary>
	/// 
	protected override void remove_listeners()
	{
		base.remove_listeners();

		// Tutorial.
		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_skip_event -= on_tutorial_skip_listener;
	}
	/// <summary>
	/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
	/// on_show_start().
	/// </summary>
	/// 
	protected override void on_show_start()
	{
		base.on_show_start();
		
		// Battle Check.
		Battle battle = Main.BattleManager.Battle;
		// No battle yet: connect to the TutorialBattle01 battle, which also shows the intro
		// tutorial. With a battle, only the intro tutorial is shown.
		if (battle == null)
		{
			connect_to_server();

		}
		// Battle.
		else
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialBattleIntro>();
		}
	}
	/// <summary>
	/// <see langword="private"/> <see langword="void"/> on_tutorial_dismiss_or_skip().
	/// </summary>
	/// 
	private void on_tutorial_dismiss_or_skip()
	{
		// Not Connectd.
		if (!NetworkStateManager.isConnected)
		{
			// Without a connection the screen simply closes.
			dismiss();
			return;
		}
		// Pass.
		if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialBattle01>())
		{
			// Battle In-Progress.
			if (Main.BattleManager.Battle != null)
			{
				// Once TutorialBattle01 is completed the intro is no longer needed: any battle is
				// dropped and the player goes home.
				Main.BattleManager.quit_battle(BattleQuitSource.BattleAborted);
			}
			// Go Home.
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show(source: UIShowSource.Untracked);
			dismiss();
		}
		// In Battle.
		else if (Main.BattleManager.IsInBattle)
		{
			// Connected and in a battle: hand over to the battle screen.
			StartCoroutine(routine: show_screen_battle_coroutine(battle: Main.BattleManager.Battle));
		}
		// Reset All.
		else
		{
			// Stop.
			Main.BattleManager.cancel_match_making(result: MatchMakingResult.Cancelled);
			// Reset Tutorial.
			MonoBehaviourSingleton<TutorialManager>.Instance.reset_tutorial<TutorialBattleIntro>();
			// Battle Check.
			if (Main.BattleManager.Battle != null)
			{
				// Tutorial not done and not in battle: after cancelling matchmaking and resetting
				// the intro, retry the connection in 0.5 s, which shows the intro again.
				Main.BattleManager.quit_battle(BattleQuitSource.BattleAborted);
			}
			// Try Again.
			GameHelper.wait_to_call(mono_behaviour: this, callback: connect_to_server, delay: 0.5f);
		}
	}
	/// <summary>
	/// <see langword="private"/> IEnumerator show_screen_battle_coroutine(Battle battle).
	/// </summary>
	/// 
	/// <returns>The screen battle coroutine.</returns>
	/// <param name="battle">Battle.</param>
	private IEnumerator show_screen_battle_coroutine(Battle battle)
	{
		AsyncResult<ScreenBattle> async_screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get_async<ScreenBattle>(null);
		yield return null;
		yield return async_screen_battle;
		// Sanity.
		if (NetworkStateManager.isConnected)
		{
			// Connection is re-checked after the async load; the screen dismisses either way.
			async_screen_battle.Asset.show(battle: Main.BattleManager.Battle);
		}
		dismiss();
	}
	/// <summary>
	/// <see langword="private"/> <see langword="void"/> connect_to_server().
	/// </summary>
	/// 
	private void connect_to_server()
	{
		string tutorial_battle_id = MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle01>();
		Main.BattleManager.connect_to_tutorial_battle(tutorial_battle_id);
		MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialBattleIntro>();
	}
	/// <summary>
	/// <see langword="private"/> <see langword="void"/>
	/// on_tutorial_dismiss_listener(TutorialBase tutorial).
	/// </summary>
	/// 
	/// <param name="tutorial">TutorialBase.</param>
	private void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		// Only the intro tutorial, dismissed or skipped, drives this flow.
		if (!IsShowing || !(tutorial is TutorialBattleIntro))
		{
			return;
		}
		on_tutorial_dismiss_or_skip();
	}
	/// <summary>
	/// <see langword="private"/> <see langword="void"/>
	/// on_tutorial_skip_listener(System.Type tutorial_type).
	/// </summary>
	/// 
	/// <param name="tutorial_type">System.Type.</param>
	private void on_tutorial_skip_listener(System.Type tutorial_type)
	{
		if (!IsShowing || tutorial_type != typeof(TutorialBattleIntro))
		{
			return;
		}
		on_tutorial_dismiss_or_skip();
	}
}
