/*
 * Animates the battle tutorial progress bar from the count last seen to the current completed
 * count. refresh draws the bar and the next-game label at the old value. Only when the count has
 * changed does it start update_progress_coroutine, which glows the bar, sets the new value,
 * pulses, fades the glow, plays the label tween and then relabels the next game.
 * m_coroutine_update_progress blocks overlapping runs and is cleared when the coroutine ends or on
 * disable. m_progress_last_seen starts from the count at startup, so progress earned since then
 * animates on the first refresh.
 */
using UnityEngine;
using System.Collections;

public class WidgetTutorialProgress : MonoBehaviour
{
	[SerializeField] private UILabel m_label_next_game;
	[SerializeField] private WidgetProgressBar m_progress_bar;
	[SerializeField] private UITweener m_tween_progress_bar_glow_on;
	[SerializeField] private UITweener m_tween_progress_bar_glow_off;
	[SerializeField] private UITweener[] m_tweens_progress_bar_pulse;

	[SerializeField] private float m_progress_delay = 1f;

	private Coroutine m_coroutine_update_progress;
	private ParticleSystem m_fx_next_game_pulse;
	private string m_progress_format;
	private UITweener m_tween_next_game;
	private WaitForSeconds m_wait_progress_delay;

	private int m_progress_last_seen;

	public void refresh()
	{
		// Don't allow reentrant update.
		if (m_coroutine_update_progress != null)
		{
			return;
		}

		int battle_tutorial_count = MonoBehaviourSingleton<TutorialManager>.Instance.BattleTutorialCount;
		int current_progress = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_completed_battle_tutorials();
		// The total is fixed into the format and the value fills {0}, so with 5 tutorials a value
		// of 2 reads 2/5.
		m_progress_format = "{0}/" + battle_tutorial_count;

		// Update the progress bar.
		NGUITools.SetActive(m_tween_progress_bar_glow_on, false);
		NGUITools.SetActive(m_tween_next_game, false);

		// Negative last-seen values are clamped to 0. Storing the current count before animating
		// keeps a later refresh from replaying the same step.
		int previous_progress = Mathf.Max(m_progress_last_seen, 0);
		m_progress_last_seen = current_progress;

		bool progress_changed = previous_progress != current_progress;

		// The bar and label start at the old value; the coroutine moves them to the new one.
		m_progress_bar.populate(previous_progress, battle_tutorial_count, m_progress_format);
		refresh_next_game(previous_progress);

		// Tween the progress if it's changed.
		if (progress_changed)
		{
			m_coroutine_update_progress = StartCoroutine(update_progress_coroutine(current_progress));
		}
	}

	/// <summary>
	/// Example with 5 tutorials: progress 2 uses name key 2 formatted with 3, progress 4 is the
	/// last and uses the final-battle key, and progress 5 or more hides the label.
	/// </summary>
	private void refresh_next_game(int progress)
	{
		int battle_tutorial_count = MonoBehaviourSingleton<TutorialManager>.Instance.BattleTutorialCount;

		// Refresh the next game label.
		NGUITools.SetActive(m_label_next_game, progress < battle_tutorial_count);

		if (progress >= battle_tutorial_count)
		{
			return;
		}

		string next_game = progress < battle_tutorial_count - 1 ?
							StringDefinitions.KEYS_TUTORIAL_BATTLE_NAMES[progress] :
							"DISPLAY_NAME_TUTORIAL_BATTLE_FINAL";
		m_label_next_game.text = string.IsNullOrEmpty(next_game) ?
									string.Empty : Localization.Format(next_game, progress + 1);
	}

	private IEnumerator update_progress_coroutine(int progress)
	{
		// Uses the WaitForSeconds cached in Awake from m_progress_delay.
		yield return m_wait_progress_delay;

		NGUITools.SetActive(m_tween_progress_bar_glow_on, true);

		// Play the progress bar glow tween.
		float delay = UIHelper.play_tween(m_tween_progress_bar_glow_on, true);
		yield return new WaitForSeconds(delay);

		// Set the progress bar value.
		m_progress_bar.set_value(progress, m_progress_format);

		// Play pulse tweens.
		UITweener final_tween = UIHelper.play_tweens(m_tweens_progress_bar_pulse, true);

		// Wait for animation to finish.
		if (final_tween != null)
		{
			// Waits for the tween returned by play_tweens; with none returned there is no wait.
			yield return new WaitForSeconds(final_tween.delay + final_tween.duration);
		}

		// Play the progress bar glow tween off.
		delay = UIHelper.play_tween(m_tween_progress_bar_glow_off, true);
		yield return new WaitForSeconds(delay);

		// Turn off the progress bar glow tween.
		NGUITools.SetActive(m_tween_progress_bar_glow_on, false);

		// Turn on, play, and turn off the update next game tween.
		NGUITools.SetActive(m_tween_next_game, true);
		delay = UIHelper.play_tween(m_tween_next_game, true);
		yield return new WaitForSeconds(delay);

		// The label switches to the new next game only after the label tween has played.
		refresh_next_game(progress);

		// Play the next game particle
		if (m_fx_next_game_pulse != null)
		{
			m_fx_next_game_pulse.Play();
		}

		delay = UIHelper.play_tween(m_tween_next_game, false, false);
		yield return new WaitForSeconds(delay);
		NGUITools.SetActive(m_tween_next_game, false);

		// Allow coroutine to be run again.
		m_coroutine_update_progress = null;
	}

	private void OnDisable()
	{
		// Clearing the guard lets refresh start a new animation once the widget is enabled again.
		m_coroutine_update_progress = null;
	}

	private void Awake()
	{
		m_wait_progress_delay = new WaitForSeconds(m_progress_delay);
		// The tween and particle system are looked up under the next-game label; either may be
		// null.
		m_tween_next_game = m_label_next_game.GetComponentInChildren<UITweener>();
		m_fx_next_game_pulse = m_label_next_game.GetComponentInChildren<ParticleSystem>();
		m_progress_last_seen = MonoBehaviourSingleton<TutorialManager>.Instance.NumCompletedBattleTutorialsAtStartup;
	}
}
