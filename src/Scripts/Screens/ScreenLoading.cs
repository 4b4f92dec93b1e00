using System.Collections;
using UnityEngine;

/// <summary>
/// The loading screen, shown while the game starts and logs in, and whenever the server data is reloaded.
/// It shows how far the server data managers have loaded, a rotating loading tip and the version; once all the
/// server data is loaded it dismisses itself, first sending a player who has not played the first tutorial battle
/// to the training intro (ScreenManager takes the others on from the loading screen's dismissal).
/// </summary>
public class ScreenLoading : ScreenBase
{
	#region Fields
	[SerializeField] private UILabel m_label_loading_text;
	[SerializeField] private UILabel m_label_progress;
	[SerializeField] private UILabel m_label_version_number;
	[SerializeField] private UIProgressBar m_progress_bar;
	[SerializeField] private float m_loading_text_delay = 4.0f;

	private bool m_is_finishing;
	#endregion

	#region Properties
	public override bool AllowScreenSlide
	{
		get { return false; }
	}
	#endregion

	#region Public
	public override bool navigate_backwards()
	{
		// Nothing to go back to while loading.
		return false;
	}

	public override void localize_strings()
	{
		base.localize_strings();

		if (m_label_loading_text != null)
		{
			m_label_loading_text.text = StringDefinitions.get_loading_screen_string_meta();
		}
		if (m_label_version_number != null)
		{
			m_label_version_number.text = StringDefinitions.build_version_number();
		}
	}
	#endregion

	#region Protected
	protected override void on_show_start()
	{
		m_is_finishing = false;
		base.on_show_start();

		refresh_progress();
		StartCoroutine(loading_coroutine());
	}
	#endregion

	#region Private
	private IEnumerator loading_coroutine()
	{
		float next_loading_text_time = Time.unscaledTime + m_loading_text_delay;
		while (IsShowing && !m_is_finishing)
		{
			refresh_progress();
			if (Main.IsServerDataLoaded)
			{
				finish_loading();
				yield break;
			}

			if (m_loading_text_delay > 0.0f && Time.unscaledTime >= next_loading_text_time)
			{
				next_loading_text_time = Time.unscaledTime + m_loading_text_delay;
				if (m_label_loading_text != null)
				{
					m_label_loading_text.text = StringDefinitions.get_loading_screen_string_meta();
				}
			}
			yield return null;
		}
	}

	private void refresh_progress()
	{
		int total = Main.ServerDataLoadTotal;
		int progress = Mathf.Clamp(Main.ServerDataLoadProgress, 0, total);

		if (m_progress_bar != null)
		{
			m_progress_bar.value = total > 0 ? (float)progress / total : 0.0f;
		}
		if (m_label_progress != null)
		{
			m_label_progress.text = StringDefinitions.build_percent_int(progress, total);
		}
	}

	private void finish_loading()
	{
		m_is_finishing = true;

		// A new player starts with the first tutorial battle rather than a main screen.
		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialBattleIntro, TutorialBattle01>())
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenTrainingIntro>().show(UIShowSource.Untracked);
		}
		dismiss();
	}
	#endregion
}
