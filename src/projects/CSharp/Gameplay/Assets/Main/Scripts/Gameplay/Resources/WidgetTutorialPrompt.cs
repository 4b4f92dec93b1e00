/*
 * Shows a tutorial prompt at a position, with optional text and one of two tweens. Awake caches
 * the Transform, so show relies on Awake having run. The labels are active only for non-empty
 * text. The bounce and scale tweens are exclusive: the one not chosen is stopped and reset before
 * the other plays.
 */
using UnityEngine;

public class WidgetTutorialPrompt : ResourceBase
{
	[SerializeField] private UILabel[] m_labels;
	[SerializeField] private UITweener m_tween_bounce;
	[SerializeField] private UITweener m_tween_scale;

	private Transform m_transform;

	public void show(Vector2 position, string text = null, bool bounce = false)
	{
		NGUITools.SetActive(this, true);

		// Set tutorial prompt position.
		m_transform.position = position;

		bool text_valid = !string.IsNullOrEmpty(text);
		NGUITools.SetActive(m_labels, text_valid);

		// Set label text.
		if (text_valid)
		{
			UIHelper.set_text(m_labels, text);
		}

		// Tweeen bounce or scale.
		if (bounce)
		{
			UIHelper.stop_tween_and_reset(m_tween_scale);
			UIHelper.play_tween(m_tween_bounce, true);
		}
		else
		{
			UIHelper.stop_tween_and_reset(m_tween_bounce);
			UIHelper.play_tween(m_tween_scale, true);
		}
	}

	private void Awake()
	{
		m_transform = transform;
	}
}
