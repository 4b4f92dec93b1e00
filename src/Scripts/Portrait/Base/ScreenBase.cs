/*
 * Serves as the base for full-screen UI views, tying UIBase's show and dismiss cycle to
 * ScreenManager and PopupManager. When a show starts it runs the single registered static callback
 * and, if the flag is set, dismisses all popups. The show-complete step waits until ScreenManager
 * stops transitioning, then raises the static show event. Finishing a dismiss raises the static
 * dismiss event. While its listeners are attached, popup show and dismiss events stop and restart
 * the screen's particle systems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ScreenBase : UIBase
{
	/// <summary>
	/// Static, so subscribers hear from every screen instance; it is raised only after the screen
	/// manager's transition has finished.
	/// </summary>
	public static event Action<ScreenBase> on_screen_show_event;
	public static event Action<ScreenBase> on_screen_dismiss_event;

	[SerializeField]
	private bool m_show_hud_bottom;

	[SerializeField]
	private bool m_show_hud_top;

	[SerializeField]
	private bool m_dismiss_all_popups = true;

	[SerializeField]
	private bool m_stop_particles_with_popups = true;

	private Transform m_transform;

	public virtual bool EnableWorldCamera
	{
		get
		{
			return false;
		}
	}

	public virtual bool AllowScreenSlide
	{
		get
		{
			return true;
		}
	}

	public Vector3 LocalPosition
	{
		get
		{
			return m_transform.localPosition;
		}
		set
		{
			m_transform.localPosition = value;
		}
	}

	public bool ShowHudBottom
	{
		get
		{
			return m_show_hud_bottom;
		}
	}

	public bool ShowHudTop
	{
		get
		{
			return m_show_hud_top;
		}
	}

	/// <summary>
	/// Back navigation is refused while any input-disable request is still pending after
	/// validation.
	/// </summary>
	public override bool navigate_backwards()
	{
		validate_disable_input_requests();

		if (m_disable_input_requests.Count > 0)
		{
			return false;
		}

		return true;
	}

	public virtual void refresh()
	{
	}

	/// <summary>
	/// Holds one callback, so a later register_on_show call replaces the earlier one instead of
	/// adding to it.
	/// </summary>
	private static Action<ScreenBase> on_show_start_callback = null;
	public static void register_on_show(Action<ScreenBase> callback)
	{
		on_show_start_callback = callback;
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		// Runs before popups are dismissed, so the callback still sees any popups that are open.
		on_show_start_callback(this);

		if (m_dismiss_all_popups)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.dismiss_all();
		}
	}

	protected sealed override void on_show_complete()
	{
		if (ScreenBase.on_screen_show_event != null)
		{
			ScreenBase.on_screen_show_event(this);
		}
	}

	protected sealed override void on_dismiss_complete()
	{
		base.on_dismiss_complete();

		if (ScreenBase.on_screen_dismiss_event != null)
		{
			ScreenBase.on_screen_dismiss_event(this);
		}
	}

	/// <summary>
	/// Only ScreenManager may tombstone a screen; any other requester is rejected.
	/// </summary>
	protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
	{
		return requester is ScreenManager;
	}

	/// <summary>
	/// The do/while yields at least one frame even when no transition is running, then polls every
	/// frame until ScreenManager is idle.
	/// </summary>
	protected sealed override IEnumerator wait_for_show_complete_coroutine()
	{
		do
		{
			yield return null;
		} while (MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning);

		on_show_complete();
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		PopupBase.on_popup_show_event += on_popup_show_listener;
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		PopupBase.on_popup_show_event -= on_popup_show_listener;
		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
	}

	/// <summary>
	/// Pairs with on_popup_show_listener: particles restart when any popup is dismissed, but only
	/// while this screen is showing and the flag is set.
	/// </summary>
	protected virtual void on_popup_dismiss_listener(PopupBase popup)
	{
		if (IsShowing && m_stop_particles_with_popups)
		{
			UIHelper.play_particles(m_particle_systems);
		}
	}

	protected virtual void on_popup_show_listener(PopupBase popup)
	{
		if (IsShowing && m_stop_particles_with_popups)
		{
			UIHelper.stop_particles(m_particle_systems, false);
		}
	}

	private void on_logout_complete_listener()
	{
		if (IsShowing)
		{
			refresh();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_transform = transform;
	}
}
