/*
 * Shows one emote, either a pooled image prefab or a text label, in a slot and lets clicks report
 * it. populate clears the previous content and then fills the slot. show runs a timed sequence: it
 * tweens out whatever is shown, populates, plays the emote's sound, tweens in, and after the given
 * duration tweens out and hides the slot. A click raises a static event carrying the current
 * emote, which may be null.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Gives ResourceManager.create a type to load emote image prefabs as.
/// </summary>
public class WidgetEmote : ResourceBase { }

public class WidgetEmoteSlot : MonoBehaviour
{
	public static event Action<EmoteBase> on_emote_click_event;

	public bool IsShowing { get; private set; }

	[SerializeField]
	private Transform m_anchor;
	[SerializeField]
	private UILabel m_label;
	[SerializeField]
	private UITweener m_tween_show;

	protected EmoteBase m_emote;
	private WidgetEmote m_widget;

	public void on_click()
	{
		if(on_emote_click_event != null)
			on_emote_click_event(m_emote);
	}

	/// <summary>
	/// reset runs first, so an earlier image widget goes back to the pool before the new emote is
	/// set. A null emote hides the slot with IsShowing left false.
	/// </summary>
	public void populate(EmoteBase emote)
	{
		reset();
		m_emote = emote;
		if(m_emote == null)
		{
			NGUITools.SetActive(this, false);
			return;
		}
		NGUITools.SetActive(this, true);
		IsShowing = true;
		// Any emote that is not an EmoteImage is treated as text.
		if(emote is EmoteImage)
			populate_image(emote as EmoteImage);
		else
			populate_text(emote as EmoteText);
	}

	/// <summary>
	/// Stopping earlier coroutines makes the latest call win, so an emote still showing cannot hide
	/// the new one when its timer ends.
	/// </summary>
	public void show(EmoteBase emote, float duration)
	{
		NGUITools.SetActive(this, true);
		StopAllCoroutines();
		StartCoroutine(show_coroutine(emote, duration));
	}

	private void populate_image(EmoteImage emote)
	{
		WidgetEmote widget = ResourceManager.create<WidgetEmote>(emote.ResourceID, m_anchor, true);
		if(widget != null)
		{
			widget.gameObject.SetActive(true);
			m_widget = widget;
		}
	}

	private void populate_text(EmoteText emote)
	{
		NGUITools.SetActive(m_label, true);
		m_label.text = emote.Text;
	}

	private void reset()
	{
		IsShowing = false;
		NGUITools.SetActive(m_label, false);
		m_emote = null;
		if(m_widget != null)
		{
			m_widget.return_to_pool();
			m_widget = null;
		}
	}

	/// <summary>
	/// The tween played with false at the start hides the current emote only if one is shown. A
	/// duration of zero or less leaves the new emote on screen until the next call.
	/// </summary>
	private IEnumerator show_coroutine(EmoteBase emote, float duration)
	{
		if (m_emote != null && m_tween_show != null)
		{
			float duration_tween = UIHelper.play_tween(m_tween_show, false, false);
			yield return new WaitForSeconds(duration_tween);
		}
		populate(emote);
		if(emote == null)
			yield break;
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(emote.PlaySoundData);
		if (m_tween_show != null)
		{
			float duration_tween = UIHelper.play_tween(m_tween_show, true, true);
			yield return new WaitForSeconds(duration_tween);
		}
		if(duration <= 0f)
			yield break;
		yield return new WaitForSeconds(duration);
		if(m_emote != null && m_tween_show != null)
		{
			float duration_tween = UIHelper.play_tween(m_tween_show, false, false);
			yield return new WaitForSeconds(duration_tween);
		}
		// Clearing the slot after the hide tween returns the image widget to the pool.
		reset();
		NGUITools.SetActive(this, false);
	}
}
