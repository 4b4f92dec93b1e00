/*
 * Wraps one AchievementBase as a claimable tier. Its read-only properties pass through progress
 * and completion from the wrapped achievement, and return 0, null or false while none is set.
 * update swaps in a new achievement, re-localizes its description and rebuilds Rewards from the
 * "reward" object in the achievement's JSON AdditionalData. predict_claim and resolve_prediction
 * bracket an optimistic claim, so IsClaimable turns false before the achievement itself reports
 * HasClaimed.
 */
using System.Collections.Generic;
using System.Diagnostics;

[System.Serializable]
public class AchievementTier
{
	#region Private Fields

	private AchievementBase m_achievement;
	/// <summary>
	/// Set by predict_claim and cleared by resolve_prediction; while it is set, IsClaimable is
	/// false even for a completed, unclaimed achievement.
	/// </summary>
	private bool            m_is_claim_predicted;

	private const string    KEY_REWARD = "reward";
	private const string    KEY_XP = "xp";

	#endregion

	#region Public Properties

	public string                              Description { get; private set; }
	public string                              EnglishDescription { get; private set; }
	public List<PlayerResourceChangeData>      Rewards { get; private set; }
	public int									CurrentAmount
	{
		get
		{
			return m_achievement != null ? (int)m_achievement.CurrentAmount : 0;
		}
	}
	public string								Identifier
	{
		get
		{
			return m_achievement != null ? m_achievement.Identifier : null;
		}
	}
	public bool                                 IsClaimable
	{
		get
		{
			// All three must hold: completed, not yet claimed, and no predicted claim pending. For
			// example, HasCompleted true and HasClaimed false gives true, but false after
			// predict_claim.
			return m_achievement != null ? m_achievement.HasCompleted && !m_achievement.HasClaimed && !m_is_claim_predicted : false;
		}
	}
	public bool                                 IsComplete
	{
		get
		{
			return m_achievement != null ? m_achievement.HasCompleted : false;
		}
	}
	public int									TargetAmount
	{
		get
		{
			return m_achievement != null ? (int)m_achievement.TargetAmount : 0;
		}
	}

	#endregion
	
	public AchievementTier ()
	{
		Rewards = new List<PlayerResourceChangeData>();
	}

	#region Public Functions

	public void localize_strings ()
	{
		if (m_achievement != null)
		{
			Description = StringDefinitions.get_achievement_description(m_achievement.Identifier, m_achievement.TargetAmount, null);
		}
	}

	public void predict_claim ()
	{
		m_is_claim_predicted = true;	
	}
	
	public void resolve_prediction ()
	{
		m_is_claim_predicted = false;
	}

	public void update (AchievementBase achievement)
	{
		// Reference equality, so passing the same instance again skips both localizing and reward
		// parsing, while a different instance rebuilds both.
		if (m_achievement == achievement)
		{
			return;
		}

		m_achievement = achievement;

		localize_strings();

		var info = MiniJsonExtensions.dictionary_from_json(achievement.AdditionalData);
		if (info != null)
		{
			update_rewards(info);
		}
	}

	#endregion

	#region Private Functions

	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	private void set_english_description()
	{
		if (m_achievement != null)
		{
			EnglishDescription = StringDefinitions.get_achievement_description(m_achievement.Identifier, m_achievement.TargetAmount, "English");
		}
	}

	private void update_rewards (Dictionary<string, object> data)
	{
		// Rewards is emptied first, so a missing "reward" key leaves the tier with no rewards
		// rather than the previous ones.
		Rewards.Clear();

		Dictionary<string, object> rewards;
		if (!DictHelper.try_get_object(data, KEY_REWARD, out rewards, true))
		{
			return;
		}

		foreach (var pair in rewards)
		{
			var type = PlayerResourceType.Invalid;

			// The "xp" key maps directly to XP; every other key is looked up as a server id
			// through the PlayerResourceManager singleton.
			if (pair.Key == KEY_XP)
			{
				type = PlayerResourceType.XP;
			}
			else
			{
				type = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_player_resource_type_from_server_id(pair.Key);
			}

			// Parsing stops at the first key that maps to no resource type or whose value is not a
			// double; pairs added before it stay in Rewards.
			if (type == PlayerResourceType.Invalid)
			{
				return;
			}

			if (!(pair.Value is double))
			{
				return;
			}

			// The number is cast from double to int, which truncates, so 150.0 becomes 150 and 2.9
			// becomes 2.
			Rewards.Add(new PlayerResourceChangeData(type, (int)(double)pair.Value));
		}
	}

	#endregion
}
