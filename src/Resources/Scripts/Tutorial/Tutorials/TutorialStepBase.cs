/*
 * Shows and dismisses one tutorial step. show records the show time, hooks listeners, activates
 * the object, and places it at a tooltip anchor unless placement is Custom. It then runs on_show,
 * interaction activation, tweens and an optional timed dismiss, and raises the static show event
 * last. dismiss works the other way: it raises the static dismiss event and runs on_dismiss, then
 * deactivates, pools or destroys the object. Subclasses customise the step through the virtual
 * hooks add_listeners, remove_listeners, on_show, on_dismiss, on_dismiss_tap and
 * position_interaction, while IsShowing makes repeated show or dismiss calls do nothing.
 */
using UnityEngine;

using System;

public class TutorialStepBase : ResourceBase
{
	public static event Action<TutorialStepBase> on_tutorial_step_show_event;
	public static event Action<TutorialStepBase> on_tutorial_step_dismiss_event;

	public bool IsShowing { get; private set; }
	/// <summary>
	/// Taps are ignored for one second after show; e.g. a step shown at Time.time 5.2 can be
	/// dismissed from 6.2 on.
	/// </summary>
	public bool CanDismiss { get { return Time.time >= m_time_show + 1.0f; } }
	public bool DisableUI { get { return m_disable_ui; } }
	public bool DismissesOnHardware { get { return m_dismisses_on_hardware; } }
	public string Text { get { return Localization.Get(m_character_text_localization_key, false); } }
	/// <summary>
	/// Base steps are destroyed on dismiss; subclasses returning true are handed to return_to_pool
	/// instead.
	/// </summary>
	protected virtual bool UsePool { get { return false; } }

	[SerializeField][HideInInspector]
	protected float m_character_delay;

	[SerializeField][HideInInspector]
	protected TutorialCharacterPosition m_character_position;

	[SerializeField][HideInInspector]
	protected TutorialCharacterTextPosition m_character_text_position;

	[SerializeField][HideInInspector]
	protected string m_character_text_localization_key;

	[SerializeField][HideInInspector]
	protected TutorialCharacterVariant m_character_variant;

	[SerializeField]
	protected bool m_disable_ui;

	[SerializeField]
	protected bool m_dismisses_on_hardware;

	[SerializeField]
	protected bool m_dismiss_on_tap;

	[SerializeField]
	protected float m_dismiss_delay;

	[SerializeField]
	protected GameObject m_interaction;

	[SerializeField]
	protected float m_interaction_delay;

	[SerializeField]
	protected TooltipPlacement m_placement;

	[SerializeField]
	protected UITweener[] m_show_tweens;

	[SerializeField]
	protected bool m_set_active_on_awake = true;

	protected float m_time_show;
	protected Transform m_transform;
	protected TutorialBase m_tutorial;

	public virtual void OnClick()
	{
		if (CanDismiss)
			dismiss();
	}
	
	public void dismiss()
	{
		// This check turns a second dismiss, such as a timed one arriving after a tap already
		// dismissed the step, into a no-op.
		if (!IsShowing)
			return;

		IsShowing = false;

		remove_listeners();

		if (on_tutorial_step_dismiss_event != null)
			on_tutorial_step_dismiss_event(this);

		on_dismiss();

		// In sandbox the object is only deactivated, so it stays in the scene; otherwise it is
		// pooled or destroyed.
		if (Bootstrapper.IsSandbox)
			NGUITools.SetActive(this, false);
		else if (UsePool)
			return_to_pool();
		else
			Destroy(gameObject);
	}

	public void show(TutorialBase tutorial)
	{
		if (IsShowing)
			return;

		IsShowing = true;
		// CanDismiss measures its one-second window from this stamp.
		m_time_show = Time.time;

		add_listeners();

		// Set before on_show runs, because show_character and battle subclasses read m_tutorial
		// from there.
		m_tutorial = tutorial;

		NGUITools.SetActive(gameObject, true);

		if (m_set_active_on_awake)
			NGUITools.SetActive(gameObject, true);
		else
			gameObject.SetActive(true);

		if (m_placement != TooltipPlacement.Custom)
		{
			TooltipAnchor anchor = MonoBehaviourSingleton<UIManager>.Instance.get_tooltip_anchor(m_placement);

			// If no anchor is found, the step falls back to the world origin.
			m_transform.position = anchor != null ? anchor.ScreenPosition : Vector3.zero;
		}

		on_show();
		set_interaction_active(m_interaction_delay);
		UIHelper.play_tweens(m_show_tweens);

		// A zero or negative delay means nothing is scheduled, so only a tap or a subclass
		// listener ends the step.
		if (m_dismiss_delay > 0f)
			GameHelper.wait_to_call(this, dismiss, m_dismiss_delay);

		if (on_tutorial_step_show_event != null)
			on_tutorial_step_show_event(this);
	}

	protected virtual void add_listeners()
	{
		UICamera.onPress += on_ui_press_listener;
	}

	protected virtual void remove_listeners()
	{
		UICamera.onPress -= on_ui_press_listener;
	}

	protected virtual void on_dismiss()
	{
		if (m_character_variant != TutorialCharacterVariant.None)
			MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();
	}

	protected virtual void on_show()
	{
		if (m_character_variant == TutorialCharacterVariant.None)
			return;

		if (m_character_delay > 0.0f)
			GameHelper.wait_to_call(this, show_character, m_character_delay);
		else
			show_character();
	}

	protected virtual void position_interaction() { }

	protected virtual void set_interaction_active()
	{
		NGUITools.SetActive(m_interaction, true);
		position_interaction();
	}

	/// <summary>
	/// A positive delay hides the interaction now and hands the parameterless overload to
	/// GameHelper.wait_to_call; zero enables it at once; a negative delay leaves it as it is.
	/// </summary>
	private void set_interaction_active(float delay)
	{
		if (m_interaction == null)
			return;

		if (delay > 0.0f)
		{
			NGUITools.SetActive(m_interaction, false);
			GameHelper.wait_to_call(this, set_interaction_active, delay);
		}
		else if (delay == 0.0f)
			set_interaction_active();
	}

	protected void show_character()
	{
		m_tutorial.show_character(m_character_variant, m_character_position, m_character_text_position, Text);
	}

	protected virtual void on_dismiss_tap()
	{
		dismiss();
	}

	/// <summary>
	/// Dismisses on press release (is_pressed false), not on press down, and only when tap
	/// dismissal is enabled and the CanDismiss window has passed.
	/// </summary>
	private void on_ui_press_listener(GameObject game_object, bool is_pressed)
	{
		if (m_dismiss_on_tap && !is_pressed && CanDismiss)
			on_dismiss_tap();
	}

	/// <summary>
	/// Caches the transform that show and subclasses move when positioning the step.
	/// </summary>
	protected virtual void Awake ()
	{
		m_transform = transform;
	}
}
