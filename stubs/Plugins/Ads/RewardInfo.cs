// Stand-in for the in-house ad system's RewardInfo: what a finished incentivized video or offer wall reports as earned.
public struct RewardInfo
{
	/// <summary>The ad network that granted it ("IronSource" for videos, "Tapjoy" for the offer wall).</summary>
	public string m_provider_name;
	public int m_reward_amount;
}
