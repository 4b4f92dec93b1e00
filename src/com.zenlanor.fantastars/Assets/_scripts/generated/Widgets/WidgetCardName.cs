using System.Collections;
using UnityEngine;

/// <summary>
/// The name banner of the card selected in a battle: shows the card's name and level, and goes away (tweened out, or at
/// once) when the card is played or deselected.
/// </summary>
public class WidgetCardName : MonoBehaviour
{
	#region Fields
	[SerializeField] private UILabel m_label_name;
	[SerializeField] private UILabel m_label_level;
	[SerializeField] private UITweener m_tween_show;

	private Coroutine m_coroutine_dismiss;
	#endregion

	#region Methods
	public void show(WidgetCardExternalBase card)
	{
		cancel_dismiss();
		NGUITools.SetActive(gameObject, true);

		CardReferenceBase card_reference = card != null ? card.CardReference : null;
		if (m_label_name != null)
		{
			m_label_name.text = card_reference != null ? card_reference.DisplayName : string.Empty;
		}
		if (m_label_level != null)
		{
			m_label_level.text = StringDefinitions.build_card_level(card_reference, Localization.Get("LABEL_MAX_LEVEL"));
		}

		UIHelper.play_tween(m_tween_show, true, true);
	}

	/// <summary>Tweens the banner out and hands it back; at once if instant.</summary>
	public void dismiss(bool instant = false)
	{
		cancel_dismiss();
		if (instant || !gameObject.activeInHierarchy)
		{
			release();
			return;
		}

		float duration = UIHelper.play_tween(m_tween_show, false, false);
		m_coroutine_dismiss = StartCoroutine(dismiss_coroutine(duration));
	}

	private void cancel_dismiss()
	{
		if (m_coroutine_dismiss != null)
		{
			StopCoroutine(m_coroutine_dismiss);
			m_coroutine_dismiss = null;
		}
	}

	private IEnumerator dismiss_coroutine(float duration)
	{
		yield return new WaitForSeconds(duration);
		m_coroutine_dismiss = null;
		release();
	}

	private void release()
	{
		ResourceManager.return_to_pool(gameObject);
	}
	#endregion
}
