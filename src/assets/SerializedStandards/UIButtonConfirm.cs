/*
 * A button that needs two clicks. The first click expands it, playing the expand tweens and then
 * swapping the expanded and unexpanded objects; a second click while expanded performs the normal
 * UIButton click. While expanded, it listens to every UICamera press and collapses on any press
 * outside its own hierarchy. Enabling the button collapses it instantly.
 */
using UnityEngine;

public class UIButtonConfirm : UIButton
{
	[SerializeField]
	private GameObject[] m_display_expanded;
	[SerializeField]
	private GameObject[] m_display_unexpanded;
	[SerializeField]
	private UITweener[] m_tweens_expand;

	private bool m_is_expanded;
	private Transform m_transform;

	public void expand(bool is_expanded, bool instant)
	{
		StopAllCoroutines();
		// Subscribing only when the state changes keeps the listener from being added twice.
		if (m_is_expanded != is_expanded)
		{
			if (is_expanded)
			{
				UICamera.onPress += on_ui_press_listener;
			}
			else
			{
				UICamera.onPress -= on_ui_press_listener;
			}
		}

		m_is_expanded = is_expanded;

		if (m_tweens_expand == null) {
			return;
		}

		if (instant)
		{
			UIHelper.stop_tweens_and_reset(m_tweens_expand, is_expanded);
			on_expanded();
		}
		else
		{
			// Collapsing swaps the objects at once, while expanding waits for the longest tween's
			// delay plus duration.
			UITweener master = UIHelper.play_tweens(m_tweens_expand, is_expanded, false);
			if (is_expanded && master != null)
			{
				float duration = master.delay + master.duration;
				GameHelper.wait_to_call(this, on_expanded, duration, false);
			}
			else
			{
				on_expanded();
			}
		}
	}

	protected override void OnClick()
	{
		if (m_is_expanded)
		{
			base.OnClick();
		}
		else
		{
			expand(true, false);
		}
	}

	private void on_expanded()
	{
		NGUITools.SetActive(m_display_expanded, m_is_expanded);
		NGUITools.SetActive(m_display_unexpanded, !m_is_expanded);
	}

	private void on_ui_press_listener(GameObject game_object, bool is_pressed)
	{
		if (!game_object.transform.IsChildOf(m_transform))
		{
			expand(false, false);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		expand(false, true);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		UICamera.onPress -= on_ui_press_listener;
	}

	private void Awake()
	{
		m_transform = transform;
	}
}
