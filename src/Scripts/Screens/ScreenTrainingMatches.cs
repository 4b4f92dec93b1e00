using UnityEngine;

/// <summary>
/// Screen training matches.
/// </summary>
public class ScreenTrainingMatches : ScreenScrollable
{
	//--------------------------------------------------------------------------
	//
	//
	//
	//
	// Variables for this Class
	//
	//
	//
	//
	//--------------------------------------------------------------------------
	/// <summary>
	/// [SerializeField] <see langword="private"/> UILabel m_label_tutorial_progress;.
	/// </summary>
	/// 
	[SerializeField]
	private UILabel m_label_tutorial_progress;
	/// <summary>
	/// [SerializeField] <see langword="private"/> WidgetArenaSetting m_widget_arena_setting;.
	/// </summary>
	/// 
	[SerializeField]
	private WidgetArenaSetting m_widget_arena_setting;
	/// <summary>
	/// [SerializeField] <see langword="private"/> WidgetTraining m_widget_practice;.
	/// </summary>
	/// 
	[SerializeField]
	private WidgetTraining m_widget_practice;
	/// <summary>
	/// [SerializeField] <see langword="private"/> WidgetTraining m_widget_tutorial;.
	/// </summary>
	/// 
	[SerializeField]
	private WidgetTraining m_widget_tutorial;
	//--------------------------------------------------------------------------
	//
	//
	//
	//
	// Functions for this Class
	//
	//
	//
	//
	//--------------------------------------------------------------------------
	/// <summary>
	/// <see langword="public"/> <see langword="void"/> on_practice_click().
	/// </summary>
	/// 
	public void on_practice_click()
	{
		// Its Not Visible.
		if (!m_widget_tutorial.IsVisible)
		{
			// A hidden tutorial widget means the practice sub-screen is already open, so a second
			// practice click acts as back.
			on_back_click();
		}
		else
		{
			// on_back_click reads this visibility pair to tell which sub-screen is open.
			m_widget_tutorial.IsVisible = false;
			m_widget_practice.show_sub_screen();
		}
	}
	/// <summary>
	/// <see langword="public"/> <see langword="void"/> on_tutorial_click().
	/// </summary>
	/// 
	public void on_tutorial_click()
	{
		// Its Not Visible.
		if (!m_widget_practice.IsVisible)
		{
			// Mirror of on_practice_click with the widgets swapped.
			on_back_click();
		}
		else
		{
			m_widget_practice.IsVisible = false;
			m_widget_tutorial.show_sub_screen();
		}
	}
	/// <summary>
	/// <see langword="public"/> <see langword="void"/> on_back_click().
	/// </summary>
	/// 
	public void on_back_click()
	{
		// Dismiss.
		if (m_widget_practice.IsVisible && m_widget_tutorial.IsVisible)
		{
			// Both widgets visible means no sub-screen is open, so back leaves the screen.
			dismiss();
		}
		// Pop back.
		else
		{
			// Practice.
			if (m_widget_practice.IsVisible)
			{
				// Dismiss.
				m_widget_practice.dismiss_sub_screen();
				// Tutorial.
				m_widget_tutorial.IsVisible = true;
			}
			// Tutorial.
			if (m_widget_tutorial.IsVisible)
			{
				// Dismiss.
				m_widget_tutorial.dismiss_sub_screen();
				// Practice.
				m_widget_practice.IsVisible = true;
			}
		}
	}
	/// <summary>
	/// <see langword="public"/> <see langword="void"/> on_practice_battle_click().
	/// </summary>
	/// 
	public void on_practice_battle_click()
	{
		// Setup Default.
		FindBattleSettings find_battle_settings = Main.BattleManager.
			get_default_find_battle_settings();
		// Settings
		find_battle_settings.IsTraining = true;
		// Arena.
		find_battle_settings.ArenaID = m_widget_arena_setting.Value.ID;
		// Battle.
		Main.BattleManager.find_battle("Training",
		find_battle_settings);
		// Dismiss.
		dismiss();
	}
	/// <summary>
	/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
	/// on_show_start().
	/// </summary>
	/// 
	protected override void on_show_start()
	{
		base.on_show_start();
		// Data.
		TutorialGameData[] tutorial_game_data = new TutorialGameData[MonoBehaviourSingleton<TutorialManager>.Instance.BattleTutorialCount];
		// One entry per battle tutorial; a count of 3 gives indices 0, 1 and 2, and the index
		// comes back in the click event to pick the battle id.
		for (int i = 0; i < tutorial_game_data.Length; i++)
		{
			tutorial_game_data[i] = new TutorialGameData(index: i);
		}
		m_scrollable_base.rebuild(tutorial_game_data);
		// Widget.
		m_widget_practice.reset();
		m_widget_tutorial.reset();
		// Label.
		int num_total_battle_tutorials = MonoBehaviourSingleton<TutorialManager>.Instance.BattleTutorialCount;
		int num_beaten_battle_tutorials = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_beaten_battle_tutorials();
		// Arguments are beaten, then total; for example 2 of 5.
		m_label_tutorial_progress.text = Localization.Format("PHRASE_TUTORIALS_COMPLETED", num_beaten_battle_tutorials, num_total_battle_tutorials);
	}
	/// <summary>
	/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
	/// fetch_data().
	/// </summary>
	/// 
	protected override void fetch_data()
	{
	}
	/// <summary>
	/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
	/// add_listeners().
	/// </summary>
	/// 
	protected override void add_listeners()
	{
		base.add_listeners();
		WidgetScrollableTutorialGame.on_tutorial_game_clicked_event += on_tutorial_game_clicked_listener;
	}
	/// <summary>
	/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
	/// remove_listeners().
	/// </summary>
	/// 
	protected override void remove_listeners()
	{
		base.remove_listeners();
		WidgetScrollableTutorialGame.on_tutorial_game_clicked_event -= on_tutorial_game_clicked_listener;
		// This handler is added per click, not in add_listeners, and is also removed here so it
		// cannot outlive the screen.
		BattleManager.on_tutorial_server_connect_failed_event -= on_tutorial_server_connect_failed_listener;
	}
	/// <summary>
	/// <see langword="private"/> <see langword="void"/>
	/// on_tutorial_game_clicked_listener(TutorialGameData data).
	/// </summary>
	/// 
	/// <param name="data">TutorialGameData.</param>
	private void on_tutorial_game_clicked_listener(TutorialGameData data)
	{
		if (!IsShowing)
		{
			return;
		}
		// Input stays off from here; in this class only on_failed_to_connect turns it back on.
		disable_input(this);
		// Setup.
		string tutorial_battle_id = MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id(index: data.Index);
		Main.BattleManager.connect_to_tutorial_battle(tutorial_battle_id);
		// Listen.
		BattleManager.on_tutorial_server_connect_failed_event +=
			on_tutorial_server_connect_failed_listener;
		// Both handlers are added per click and removed together in on_failed_to_connect.
		SocketIOAdapterBase.on_socket_error_event += on_socket_error_listener;
	}
	/// <summary>
	/// <see langword="private"/> <see langword="void"/>
	/// on_socket_error_listener(SocketErrorType error_type, string error_message).
	/// </summary>
	/// 
	/// <param name="error_type">SocketErrorType.</param>
	/// <param name="error_message"><see langword="string"/>.</param>
	private void on_socket_error_listener(SocketErrorType error_type, string error_message)
	{
		if (IsShowing)
		{
			on_failed_to_connect();
		}
	}
	/// <summary>
	/// <see langword="private"/> <see langword="void"/>
	/// on_tutorial_server_connect_failed_listener().
	/// </summary>
	/// 
	private void on_tutorial_server_connect_failed_listener()
	{
		if (IsShowing)
		{
			on_failed_to_connect();
		}
	}
	/// <summary>
	/// <see langword="private"/> <see langword="void"/> on_failed_to_connect().
	/// </summary>
	/// 
	private void on_failed_to_connect()
	{
		// Stop Listen.
		BattleManager.on_tutorial_server_connect_failed_event -=
			on_tutorial_server_connect_failed_listener;
		// Unsubscribing first means a second error from the same attempt cannot cancel matchmaking
		// again.
		SocketIOAdapterBase.on_socket_error_event -= on_socket_error_listener;
		// Cancel.
		Main.BattleManager.cancel_match_making(result: MatchMakingResult.Cancelled);
		// Same requester as the disable_input in on_tutorial_game_clicked_listener.
		enable_input(this);
	}
	/// <summary>
	/// <see langword="protected"/> <see langword="override"/> <see langword="void"/> Awake().
	/// </summary>
	/// 
	protected override void Awake()
	{
		base.Awake();
		// Passthru.
		m_widget_practice.SourceObject = this;
		m_widget_tutorial.SourceObject = this;
	}
}
