/*
 * Shows or hides a badge icon depending on whether any of its configured notice types is active in
 * NoticeManager. It can also show a count label and play a tween while the badge is active.
 * Listeners are added in Awake and removed in OnDestroy, so events keep arriving while the object
 * is disabled; refresh ignores them then, and OnEnable catches up.
 */
using UnityEngine;

public class Notice : MonoBehaviour
{
	[SerializeField] private NoticeType[] m_notice_types;
	[SerializeField] private GameObject m_notice_icon;
	[SerializeField] private UILabel m_notice_label;
	[SerializeField] private UITweener m_tween;

	private void refresh()
	{
		// An inactive badge skips the update; OnEnable calls refresh again once the object becomes
		// visible.
		if (!gameObject.activeInHierarchy)
			return;

		if (m_notice_icon == null)
			return;

		// Assumes the NoticeManager singleton already exists whenever an enabled badge refreshes.
		NoticeManager notice_manager = MonoBehaviourSingleton<NoticeManager>.Instance;
		bool is_active = notice_manager.is_any_notice_active(m_notice_types);

		NGUITools.SetActive(m_notice_icon, is_active);
		if (is_active && m_notice_label != null)
		{
			int num_notices = notice_manager.num_notice_active(m_notice_types);
			// A count of 0 shows an empty label rather than "0". This can happen when the flag is
			// set but the live count behind it has dropped to zero.
			m_notice_label.text = num_notices > 0 ? num_notices.ToString() : string.Empty;
		}

		if (m_tween != null)
		{
			// Plays the tween while the badge is active and resets it otherwise, so re-activating
			// it starts the animation from the beginning.
			if (is_active)
				UIHelper.play_tween(m_tween, true, false);
			else
				UIHelper.reset_tween(m_tween, false);
		}
	}

	private void on_notice_active_listener(NoticeType notice_type, bool active)
	{
		refresh();
	}

	private void on_num_unclaimed_achievements_updated_listener()
	{
		refresh();
	}

	private void add_listeners()
	{
		NoticeManager.on_notice_active_event += on_notice_active_listener;
		Main.AchievementManager.on_num_unclaimed_achievements_updated_event += on_num_unclaimed_achievements_updated_listener;
	}

	private void remove_listeners()
	{
		NoticeManager.on_notice_active_event -= on_notice_active_listener;
		Main.AchievementManager.on_num_unclaimed_achievements_updated_event -= on_num_unclaimed_achievements_updated_listener;
	}

	private void OnEnable()
	{
		refresh();
	}

	private void Awake()
	{
		add_listeners();
	}

	private void OnDestroy()
	{
		remove_listeners();
	}
}
