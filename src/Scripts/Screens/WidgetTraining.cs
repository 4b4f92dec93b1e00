using UnityEngine;

/// <summary>
/// One of the training screen's two panels (practice battles, tutorial battles). Both show side by side; opening one
/// as a sub screen unfolds its content while the screen hides the other panel, and closing it folds the content back.
/// The screen that holds the panel (SourceObject) takes no input while the panel unfolds or folds.
/// </summary>
public class WidgetTraining : MonoBehaviour
{
	#region Serialized Fields
	[SerializeField] private GameObject m_display_sub_screen;
	[SerializeField] private UITweener[] m_tweens_sub_screen;
	#endregion

	#region Fields
	private bool m_is_sub_screen_shown;
	#endregion

	#region Properties
	/// <summary>Whether the panel shows on the training screen.</summary>
	public bool IsVisible
	{
		get { return gameObject.activeSelf; }
		set { NGUITools.SetActive(gameObject, value); }
	}

	/// <summary>The screen that holds the panel.</summary>
	public UIBase SourceObject { get; set; }
	#endregion

	#region Public Methods
	/// <summary>Opens the panel as a sub screen: its content unfolds.</summary>
	public void show_sub_screen()
	{
		IsVisible = true;
		m_is_sub_screen_shown = true;
		NGUITools.SetActive(m_display_sub_screen, true);

		lock_input(UIHelper.play_tweens(m_tweens_sub_screen, true));
	}

	/// <summary>Closes the sub screen: the content folds back, and hides once folded.</summary>
	public void dismiss_sub_screen()
	{
		m_is_sub_screen_shown = false;

		UITweener tween = UIHelper.play_tweens(m_tweens_sub_screen, false);
		lock_input(tween);

		float duration = tween != null ? tween.delay + tween.duration : 0f;
		GameHelper.wait_to_call(this, () =>
		{
			if (!m_is_sub_screen_shown)
			{
				NGUITools.SetActive(m_display_sub_screen, false);
			}
		}, duration);
	}

	/// <summary>Shows the panel folded, as the training screen opens.</summary>
	public void reset()
	{
		IsVisible = true;
		m_is_sub_screen_shown = false;
		NGUITools.reset_tweens(m_tweens_sub_screen);
		NGUITools.SetActive(m_display_sub_screen, false);
	}
	#endregion

	#region Private Methods
	private void lock_input(UITweener tween)
	{
		if (SourceObject == null || tween == null)
		{
			return;
		}

		SourceObject.disable_input(this);
		SourceObject.enable_input(this, tween.delay + tween.duration);
	}
	#endregion
}
