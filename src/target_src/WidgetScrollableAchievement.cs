/*
 * Shows one achievement group: icon, name, tier description, progress bar or claim display,
 * next-tier rewards and one star per tier. Awake maps reward types to label transforms as flyoff
 * origins and subscribes to the static AchievementGroup events, and OnDestroy unsubscribes. The
 * listeners refresh only when the event names this row's group and the row is active. Clicking a
 * claimable row calls claim, refreshes, launches reward flyoffs and defers the upgrade screen
 * until the longest flyoff ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class WidgetScrollableAchievement : WidgetScrollable
{
	[SerializeField] GameObject m_display_incomplete;
	[SerializeField] GameObject m_display_complete;
	[SerializeField] GameObject m_display_claim;
	[SerializeField] WidgetIcon2D m_icon;
	[SerializeField] UILabel m_label_name;
	[SerializeField] UILabel m_label_goal;
	[SerializeField] UILabel m_label_reward_currency_premium;
	[SerializeField] UILabel m_label_reward_xp;
	[SerializeField] UISpriteToggle[] m_stars;
	[SerializeField] GameObject[] m_star_glows;
	[SerializeField] WidgetProgressBar m_widget_progress_bar;
	
	private WidgetData m_data = null;
	private GameObject m_game_object = null;
	private UIBase m_ui_parent = null;
	/// <summary>
	/// Flyoff start points per resource type, filled in Awake; types without an entry start from
	/// the claim display instead.
	/// </summary>
	private Dictionary<PlayerResourceType, Transform> m_transforms_flyoff_start = new Dictionary<PlayerResourceType, Transform>(2, new EnumEqualityComparer<PlayerResourceType>());

	/// <summary>
	/// FirstNewTier records the group's tier when the wrapper is built, so stars earned after that
	/// can be given a glow.
	/// </summary>
	public class WidgetData : ISortable
	{
		public AchievementGroup AchievementGroup { get; private set; }
		public int FirstNewTier { get; private set; }

		public WidgetData(AchievementGroup achievement)
		{
			AchievementGroup = achievement;
			FirstNewTier = achievement.TierCurrent;
		}
		
		public string DisplayName
		{
			get { return AchievementGroup.DisplayName; }
		}
	
		public string ObjectName
		{
			get { return AchievementGroup.ObjectName; }
		}
	
		public int SortWeight
		{
			get { return AchievementGroup.SortWeight; }
		}
	}

	public override ISortable Data
	{
		get { return m_data; }
	}
	
	private UIBase UIParent
	{
		get
		{
			// Looked up on first use and cached.
			if (m_ui_parent == null)
			{
				m_ui_parent = GetComponentInParent<UIBase>();
			}
			return m_ui_parent;
		}
	}

	public override void populate(object data)
	{
		m_data = data as WidgetData;
		if (m_data == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}
		
		// With no icon component or an empty sprite name, the icon is hidden.
		if (m_icon != null && !string.IsNullOrEmpty(m_data.AchievementGroup.Sprite))
		{
			m_icon.change_sprite(m_data.AchievementGroup.Sprite);
			NGUITools.SetActive(m_icon, true);
		}
		else
		{
			NGUITools.SetActive(m_icon, false);
		}

		refresh();
	}

	public override void refresh()
	{
		if (m_data == null)
		{
			return;
		}

		bool is_claimable = m_data.AchievementGroup.IsTierClaimable;

		// The claim display and the progress bar are never shown together.
		NGUITools.SetActive(m_display_claim, is_claimable);
		NGUITools.SetActive(m_widget_progress_bar, !is_claimable);

		NGUITools.SetActive(m_display_complete, m_data.AchievementGroup.IsGroupComplete);
		NGUITools.SetActive(m_display_incomplete, !m_data.AchievementGroup.IsGroupComplete);
		
		if (m_label_name != null)
		{
			m_label_name.text = m_data.AchievementGroup.DisplayName;
		}
		
		if (m_label_goal != null)
		{
			m_label_goal.text = m_data.AchievementGroup.TierDescription;
		}

		if (!is_claimable)
		{
			// The target is baked into the format while {0} is left for the bar's value, e.g.
			// target 10 gives "{0} / 10".
			m_widget_progress_bar.populate(
				m_data.AchievementGroup.TierProgress,
				m_data.AchievementGroup.TierTarget, 
				"{0} / " + m_data.AchievementGroup.TierTarget.ToString());
		}
		
		// Each reward label shows the total of its resource type across NextRewards.
		int change_amount = GameHelperTacticz.total_change_amount(m_data.AchievementGroup.NextRewards, PlayerResourceType.CurrencyPremium);
		m_label_reward_currency_premium.text = change_amount.ToString();
		
		change_amount = GameHelperTacticz.total_change_amount(m_data.AchievementGroup.NextRewards, PlayerResourceType.XP);
		m_label_reward_xp.text = change_amount.ToString();

		// Stars at indices below TierCurrent are on.
		for (int i = 0; i < m_stars.Length; ++i)
		{
			m_stars[i].toggle(i < m_data.AchievementGroup.TierCurrent);
		}

		// Glows mark tiers gained since the wrapper was built: with FirstNewTier 1 and TierCurrent
		// 3, indices 1 and 2 glow while stars 0 to 2 are on.
		for (int i = 0; i < m_star_glows.Length; ++i)
		{
			NGUITools.SetActive(m_star_glows[i], i < m_data.AchievementGroup.TierCurrent && !(i < m_data.FirstNewTier));
		}
	}
	
	public void on_click()
	{
		if (!m_data.AchievementGroup.IsTierClaimable)
		{
			return;
		}

		// Read before claim() is called, so the flyoffs use this list as it stood for the tier
		// being claimed.
		List<PlayerResourceChangeData> next_rewards = m_data.AchievementGroup.NextRewards;

		m_data.AchievementGroup.claim();

		// A null reward list skips the refresh and the flyoffs; the claim has already been
		// requested.
		if (next_rewards == null)
		{
			return;
		}

		refresh();

		float wait_time = 0f;
		for (int i = 0; i < next_rewards.Count; ++i)
		{
			Transform start = null;
			PlayerResourceChangeData next_reward = next_rewards[i];
			if (next_reward == null)
			{
				continue;
			}

			if (!m_transforms_flyoff_start.TryGetValue(next_reward.PlayerResourceType, out start))
			{
				start = m_display_claim.transform;
			}
			// wait_time ends as the longest flyoff duration and is passed on so the upgrade screen
			// waits for all flyoffs.
			wait_time = Mathf.Max(wait_time, MonoBehaviourSingleton<FlyoffManager>.Instance
				.show_popup_resource_flyoffs(this, next_reward, 0f, start));
		}
		ScreenPlayerUpgrading.defer_show_relative(wait_time);
	}

	private void on_achievement_group_update_listener(AchievementGroup achievement_group)
	{
		// m_game_object is cached in Awake; rows for other groups and inactive rows ignore the
		// event.
		if (m_data == null || achievement_group != m_data.AchievementGroup || !m_game_object.activeInHierarchy)
		{
			return;
		}

		refresh();
	}

	private void on_achievement_tier_claimed_listener(AchievementGroup achievement_group, int tier, bool success)
	{
		if (m_data == null || achievement_group != m_data.AchievementGroup || !m_game_object.activeInHierarchy)
		{
			return;
		}

		refresh();

		// A failed claim shows an error flyoff under the nearest UIBase parent after the row is
		// refreshed.
		if (!success)
		{
			UIBase.show_error_flyoff(UIParent, Localization.Get("DESCRIPTION_ERROR_OCCURRED_TRY_AGAIN"));
		}
	}
	
	private void Awake()
	{
		m_game_object = gameObject;
		m_transforms_flyoff_start[PlayerResourceType.CurrencyPremium] = m_label_reward_currency_premium.transform;
		m_transforms_flyoff_start[PlayerResourceType.XP] = m_label_reward_xp.transform;

		AchievementGroup.on_achievement_group_update_event += on_achievement_group_update_listener;
		AchievementGroup.on_achievement_tier_claimed_event += on_achievement_tier_claimed_listener;
	}

	/// <summary>
	/// Removing the handlers from the static events keeps destroyed rows from being called.
	/// </summary>
	private void OnDestroy()
	{
		AchievementGroup.on_achievement_group_update_event -= on_achievement_group_update_listener;
		AchievementGroup.on_achievement_tier_claimed_event -= on_achievement_tier_claimed_listener;
	}
}
