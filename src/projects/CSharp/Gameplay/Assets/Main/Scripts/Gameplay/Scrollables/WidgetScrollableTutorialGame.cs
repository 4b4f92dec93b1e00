/*
 * Scroll-list entry for one battle tutorial. It shows the tutorial's localized name and a complete
 * mark, and clicks are forwarded to a static event.
 */
using UnityEngine;

public class WidgetScrollableTutorialGame : WidgetScrollable
{
	[SerializeField] private UILabel m_label_game_name;
	[SerializeField] private UISprite m_sprite_complete;

	public static System.Action<TutorialGameData> on_tutorial_game_clicked_event = null;

	private TutorialGameData m_data;

	public override ISortable Data
	{
		get { return m_data; }
	}

	public override void populate(object data)
	{
		// A null item hides the entry and keeps the previous data.
		if (data == null)
		{
			NGUITools.SetActive(this, false);
			return;
		}

		m_data = data as TutorialGameData;
		// The name key is picked by Index and formatted with Index + 1, so tutorial 0 is displayed
		// as number 1.
		m_label_game_name.text = Localization.Format(StringDefinitions.KEYS_TUTORIAL_BATTLE_NAMES[m_data.Index], m_data.Index + 1);
		// A skipped tutorial counts as completed but does not get the mark.
		bool is_complete = MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial(m_data.Index) &&
							!MonoBehaviourSingleton<TutorialManager>.Instance.has_skipped_tutorial(m_data.Index);
		NGUITools.SetActive(m_sprite_complete, is_complete);
	}

	public override void refresh()
	{
		// Do nothing.
	}

	public void on_play_game_click()
	{
		if (on_tutorial_game_clicked_event != null)
		{
			on_tutorial_game_clicked_event(m_data);
		}
	}
}
