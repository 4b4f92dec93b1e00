// Stand-in for the in-house AdSystem over the ad SDKs (IronSource videos, Tapjoy offer wall): every incentivized placement is cached once the
// system is initialized, and showing one "finishes at once": on a later frame it reports what a finished one reports (displayed, reward granted,
// dismissed), or failed where the system is not initialized. The reward itself comes from the game server (server to server), as with the real networks.
// No interstitials are shown, so their events never fire. quit_game quits the application.
using System;
using UnityEngine;

public static class AdSystem
{
	public delegate void RewardGrantedHandler(ref RewardInfo info);

	private const string PROVIDER_VIDEO = "IronSource";
	private const string PROVIDER_OFFER_WALL = "Tapjoy";
	// The placements whose id names the offer wall open Tapjoy's; the others play a video.
	private const string OFFER_WALL_PLACEMENT_MARK = "OFFERWALL";
	// One reward for one finished video or one completed offer.
	private const int REWARD_AMOUNT = 1;

	/// <summary>(provider, placement id)</summary>
	public static event Action<string, string> OnIncentivizedDisplayedEvent;
	/// <summary>(provider, placement id)</summary>
	public static event Action<string, string> OnIncentivizedFailedEvent;
	/// <summary>(placement alias, placement id)</summary>
	public static event Action<string, string> OnIncentivizedDismissedEvent;
	public static event RewardGrantedHandler OnRewardGrantedEvent;
#pragma warning disable 0067
	/// <summary>(provider, placement alias); no interstitials are shown here.</summary>
	public static event Action<string, string> OnInterstitialDisplayedEvent;
	/// <summary>(provider, placement alias); no interstitials are shown here.</summary>
	public static event Action<string, string> OnInterstitialDismissedEvent;
#pragma warning restore 0067

	public static bool IsInitialized { get; private set; }
	/// <summary>The platform whose ad profile (placements and networks) was requested.</summary>
	public static string Profile { get; private set; }

	public static void initialize()
	{
		IsInitialized = true;
	}

	public static void request_profile(string platform)
	{
		Profile = platform;
	}

	public static bool has_cached_incentivized(string placement_id)
	{
		return IsInitialized;
	}

	public static void show_incentivized(string placement_id)
	{
		string provider = placement_id != null && placement_id.Contains(OFFER_WALL_PLACEMENT_MARK) ? PROVIDER_OFFER_WALL : PROVIDER_VIDEO;
		bool available = has_cached_incentivized(placement_id);
		StandInPump.later(() =>
		{
			if (!available)
			{
				if (OnIncentivizedFailedEvent != null)
					OnIncentivizedFailedEvent(provider, placement_id);
				return;
			}
			if (OnIncentivizedDisplayedEvent != null)
				OnIncentivizedDisplayedEvent(provider, placement_id);
			RewardInfo info = new RewardInfo { m_provider_name = provider, m_reward_amount = REWARD_AMOUNT };
			if (OnRewardGrantedEvent != null)
				OnRewardGrantedEvent(ref info);
			if (OnIncentivizedDismissedEvent != null)
				OnIncentivizedDismissedEvent(placement_id, placement_id);
		});
	}

	/// <summary>Leaves the game (the real system first offers its exit ad).</summary>
	public static void quit_game()
	{
		Application.Quit();
	}
}
