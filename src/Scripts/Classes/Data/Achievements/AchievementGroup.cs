using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A group of achievements that are tiers of one goal (win 20, 250, 1000 battles...), as the server groups them
/// (achievements/get_achievements_grouped). The achievements service reports each tier's progress (update); the player
/// claims the tiers' rewards one after the other (claim), the claim being shown at once and undone if the server refuses it.
/// TierCurrent is the number of tiers claimed; the current tier is the first one not claimed (the last one once all are).
/// </summary>
public class AchievementGroup : ISortable
{
	#region Constants
	private const string KEY_ID = "id";
	private const string KEY_ICON = "icon";
	private const string KEY_SORT_ORDER = "sort_order";
	private const string KEY_TIERS = "tiers";
	private const string KEY_IDENTIFIER = "identifier";
	private const string KEY_PREFIX_DISPLAY_NAME = "DISPLAY_NAME_ACHIEVEMENT_";
	private const string LANGUAGE_ENGLISH = "English";
	#endregion

	#region Events
	/// <summary>The group's progress changed.</summary>
	public static event Action<AchievementGroup> on_achievement_group_update_event;

	/// <summary>(group, tier) A claim was sent and is shown as done until the server answers.</summary>
	public static event Action<AchievementGroup, int> on_achievement_tier_claim_predicted_event;

	/// <summary>(group, tier, success) The server answered a claim.</summary>
	public static event Action<AchievementGroup, int, bool> on_achievement_tier_claimed_event;

	/// <summary>(group, tier) A tier's goal was reached.</summary>
	public static event Action<AchievementGroup, int> on_achievement_tier_complete_event;
	#endregion

	#region Fields
	private readonly string m_id;
	private readonly string m_display_name_key;
	private readonly string[] m_tier_identifiers;
	private readonly AchievementBase[] m_achievements;
	#endregion

	#region Constructors
	private AchievementGroup(string id, string sprite, int sort_weight, List<string> tier_identifiers)
	{
		m_id = id;
		m_display_name_key = KEY_PREFIX_DISPLAY_NAME + to_key(id);
		m_tier_identifiers = tier_identifiers.ToArray();
		m_achievements = new AchievementBase[m_tier_identifiers.Length];
		Sprite = sprite;
		SortWeight = sort_weight;
		Tiers = new List<AchievementTier>(m_tier_identifiers.Length);
		for (int i = 0; i < m_tier_identifiers.Length; ++i)
		{
			Tiers.Add(new AchievementTier());
		}
		localize_strings();
	}

	/// <summary>The group that the server's data describes ({"id", "icon", "sort_order", "tiers": [identifier, ...]}); null if it holds no ID or tiers.</summary>
	public static AchievementGroup create(Dictionary<string, object> data)
	{
		string id;
		if (!DictHelper.try_get_object(data, KEY_ID, out id, true) || string.IsNullOrEmpty(id))
		{
			return null;
		}

		List<object> tiers_data;
		if (!DictHelper.try_get_object(data, KEY_TIERS, out tiers_data, true))
		{
			return null;
		}

		List<string> tier_identifiers = new List<string>(tiers_data.Count);
		for (int i = 0; i < tiers_data.Count; ++i)
		{
			// A tier is its achievement's identifier, or an object that names it.
			string identifier = tiers_data[i] as string;
			Dictionary<string, object> tier_data = tiers_data[i] as Dictionary<string, object>;
			if (identifier == null && tier_data != null)
			{
				DictHelper.try_get_object(tier_data, KEY_IDENTIFIER, out identifier, true);
			}
			if (!string.IsNullOrEmpty(identifier))
			{
				tier_identifiers.Add(identifier);
			}
		}
		if (tier_identifiers.Count == 0)
		{
			return null;
		}

		string sprite;
		DictHelper.try_get_object(data, KEY_ICON, out sprite);
		int sort_weight;
		DictHelper.try_get_int(data, KEY_SORT_ORDER, out sort_weight);

		return new AchievementGroup(id, sprite, sort_weight, tier_identifiers);
	}
	#endregion

	#region Properties
	public string DisplayName { get; private set; }
	public string Sprite { get; private set; }
	public int SortWeight { get; private set; }
	public List<AchievementTier> Tiers { get; private set; }

	public string ObjectName
	{
		get { return m_id; }
	}

	/// <summary>(Debug) The group's name in English.</summary>
	public string EnglishName
	{
		get { return Localization.FormatLanguage(LANGUAGE_ENGLISH, m_display_name_key); }
	}

	/// <summary>The number of tiers claimed (or being claimed): the index of the current tier.</summary>
	public int TierCurrent
	{
		get
		{
			int count = 0;
			while (count < Tiers.Count && is_tier_claimed(count))
			{
				++count;
			}
			return count;
		}
	}

	public bool IsGroupComplete
	{
		get { return TierCurrent >= Tiers.Count; }
	}

	public bool IsTierClaimable
	{
		get { return !IsGroupComplete && Tiers[TierCurrent].IsClaimable; }
	}

	public string TierDescription
	{
		get { return CurrentTier.Description; }
	}

	/// <summary>(Debug) The current tier's description in English.</summary>
	public string EnglishTierDescription
	{
		get
		{
			AchievementTier tier = CurrentTier;
			return StringDefinitions.get_achievement_description(tier.Identifier, tier.TargetAmount, LANGUAGE_ENGLISH);
		}
	}

	public int TierProgress
	{
		get { return Math.Min(CurrentTier.CurrentAmount, CurrentTier.TargetAmount); }
	}

	public int TierTarget
	{
		get { return CurrentTier.TargetAmount; }
	}

	/// <summary>The rewards of claiming the current tier; null once every tier is claimed.</summary>
	public List<PlayerResourceChangeData> NextRewards
	{
		get { return IsGroupComplete ? null : Tiers[TierCurrent].Rewards; }
	}

	private AchievementTier CurrentTier
	{
		get { return Tiers[Math.Min(TierCurrent, Tiers.Count - 1)]; }
	}
	#endregion

	#region Public Methods
	public void localize_strings()
	{
		DisplayName = Localization.Get(m_display_name_key);
		for (int i = 0; i < Tiers.Count; ++i)
		{
			Tiers[i].localize_strings();
		}
	}

	/// <summary>Takes the progress of the group's tiers among the achievements that the service reports.</summary>
	public void update(List<AchievementBase> achievements)
	{
		if (achievements == null)
		{
			return;
		}

		bool is_changed = false;
		List<int> completed_tiers = null;
		for (int i = 0; i < achievements.Count; ++i)
		{
			AchievementBase achievement = achievements[i];
			int tier_index = achievement != null ? Array.IndexOf(m_tier_identifiers, achievement.Identifier) : -1;
			if (tier_index < 0 || m_achievements[tier_index] == achievement)
			{
				continue;
			}

			AchievementBase previous = m_achievements[tier_index];
			m_achievements[tier_index] = achievement;
			AchievementTier tier = Tiers[tier_index];
			tier.update(achievement);
			if (achievement.HasClaimed)
			{
				tier.resolve_prediction();
			}
			is_changed = true;

			// A tier reached while the group was known, not one found complete on loading.
			if (previous != null && !previous.HasCompleted && achievement.HasCompleted)
			{
				(completed_tiers ?? (completed_tiers = new List<int>())).Add(tier_index);
			}
		}

		if (!is_changed)
		{
			return;
		}

		if (completed_tiers != null && on_achievement_tier_complete_event != null)
		{
			for (int i = 0; i < completed_tiers.Count; ++i)
			{
				on_achievement_tier_complete_event(this, completed_tiers[i]);
			}
		}

		if (on_achievement_group_update_event != null)
		{
			on_achievement_group_update_event(this);
		}
	}

	/// <summary>Claims the current tier's rewards, if it may be claimed: shown as claimed until the server answers.</summary>
	public void claim()
	{
		if (!IsTierClaimable)
		{
			return;
		}

		int tier_index = TierCurrent;
		AchievementTier tier = Tiers[tier_index];
		tier.predict_claim();
		if (on_achievement_tier_claim_predicted_event != null)
		{
			on_achievement_tier_claim_predicted_event(this, tier_index);
		}

		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_IDENTIFIER] = tier.Identifier;
		RESTfulServerCallManager.send(RESTfulActionType.AchievementsClaimAchievement, request, x => on_claim_achievement_result(x, tier_index));
	}
	#endregion

	#region Private Methods
	/// <summary>A tier is claimed once the service says so, or while its claim waits for the server.</summary>
	private bool is_tier_claimed(int tier_index)
	{
		AchievementTier tier = Tiers[tier_index];
		return tier.IsComplete && !tier.IsClaimable;
	}

	private void on_claim_achievement_result(object obj, int tier_index)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		bool success = RESTfulServerCallManager.validate_response(server_call);
		if (success)
		{
			// The reply holds the player's resources with the rewards added.
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(server_call.ResponseData, PlayerResourceSource.Achievement, true);
		}
		else
		{
			Tiers[tier_index].resolve_prediction();
		}

		if (on_achievement_tier_claimed_event != null)
		{
			on_achievement_tier_claimed_event(this, tier_index, success);
		}
	}

	/// <summary>The identifier as a localization key part: upper case, words joined by underscores.</summary>
	private static string to_key(string identifier)
	{
		StringBuilder builder = new StringBuilder(identifier.Length);
		for (int i = 0; i < identifier.Length; ++i)
		{
			char c = identifier[i];
			if (char.IsLetterOrDigit(c))
			{
				builder.Append(char.ToUpperInvariant(c));
			}
			else if (builder.Length > 0 && builder[builder.Length - 1] != '_')
			{
				builder.Append('_');
			}
		}
		return builder.ToString();
	}
	#endregion
}
