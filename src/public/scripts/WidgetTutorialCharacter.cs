using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The tutorial character (TutorialManager.show_character): the character's picture in one of its moods, and a speech
/// bubble on the left or on top of it, or with an OK button. It stands at an anchor of the screen, sliding in from its
/// offset when asked. Clicking OK, or clicking the character when it may be dismissed, is told to the tutorials.
/// </summary>
public class WidgetTutorialCharacter : ResourceBase
{
	#region Sub-Classes
	/// <summary>A speech bubble of the character, for one text position.</summary>
	[Serializable]
	private class TextDisplay
	{
		[SerializeField] public TutorialCharacterTextPosition m_text_position = TutorialCharacterTextPosition.Left;
		[SerializeField] public GameObject m_display;
		[SerializeField] public UILabel m_label_text;
	}
	#endregion

	#region Events
	/// <summary>The character was clicked while it may be dismissed.</summary>
	public static event Action on_tutorial_character_dismiss_clicked_event;
	/// <summary>The character's OK button was clicked.</summary>
	public static event Action on_tutorial_character_ok_clicked_event;
	#endregion

	#region Serialized Fields
	[SerializeField] private UITexture m_texture_character;
	[SerializeField] private TextDisplay[] m_text_displays;
	[SerializeField] private UIButton m_button_ok;
	[SerializeField] private float m_slide_duration = 0.3f;
	#endregion

	#region Fields
	private bool m_dismiss_on_click;
	private Coroutine m_coroutine_slide;
	#endregion

	#region Properties
	public Transform TransformOkButton
	{
		get { return m_button_ok != null ? m_button_ok.transform : null; }
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Shows the character in a mood, saying a text in the bubble of a text position, at an anchor; with slide_in it
	/// slides there from the offset. With dismiss_on_click, clicking it dismisses it.
	/// </summary>
	public void populate(TutorialCharacterVariant character_variant, TutorialCharacterTextPosition text_position, string text,
		Transform anchor, Transform offset, bool slide_in, bool dismiss_on_click)
	{
		m_dismiss_on_click = dismiss_on_click;

		if (m_texture_character != null)
		{
			m_texture_character.mainTexture = MonoBehaviourSingleton<TutorialManager>.Instance.get_character_texture(character_variant);
		}

		for (int i = 0; m_text_displays != null && i < m_text_displays.Length; ++i)
		{
			TextDisplay text_display = m_text_displays[i];
			bool is_shown = text_display.m_text_position == text_position;
			NGUITools.SetActive(text_display.m_display, is_shown);
			if (is_shown && text_display.m_label_text != null)
			{
				text_display.m_label_text.text = text;
			}
		}

		NGUITools.SetActive(m_button_ok, text_position == TutorialCharacterTextPosition.OK);

		if (m_coroutine_slide != null)
		{
			StopCoroutine(m_coroutine_slide);
			m_coroutine_slide = null;
		}

		if (anchor == null)
		{
			return;
		}

		if (slide_in && offset != null && m_slide_duration > 0f && gameObject.activeInHierarchy)
		{
			m_coroutine_slide = StartCoroutine(slide_coroutine(offset.position, anchor.position));
		}
		else
		{
			transform.position = anchor.position;
		}
	}

	public void on_ok_click()
	{
		if (on_tutorial_character_ok_clicked_event != null)
		{
			on_tutorial_character_ok_clicked_event();
		}
	}

	public void on_character_click()
	{
		if (m_dismiss_on_click && on_tutorial_character_dismiss_clicked_event != null)
		{
			on_tutorial_character_dismiss_clicked_event();
		}
	}

	public override void return_to_pool()
	{
		if (m_coroutine_slide != null)
		{
			StopCoroutine(m_coroutine_slide);
			m_coroutine_slide = null;
		}

		m_dismiss_on_click = false;
		base.return_to_pool();
	}
	#endregion

	#region Coroutines
	private IEnumerator slide_coroutine(Vector3 from, Vector3 to)
	{
		float time = 0f;
		while (time < m_slide_duration)
		{
			transform.position = Vector3.Lerp(from, to, time / m_slide_duration);
			yield return null;
			time += Time.unscaledDeltaTime;
		}

		transform.position = to;
		m_coroutine_slide = null;
	}
	#endregion
}
