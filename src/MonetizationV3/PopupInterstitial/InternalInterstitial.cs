/// <summary>
/// An interstitial that the game shows itself (a house ad) for an ad placement, in place of an ad network's.
/// show records the placement it was shown for; subclasses present it (InternalInterstitialPopupBase).
/// </summary>
public abstract class InternalInterstitial
{
	#region Properties
	/// <summary>The placement's alias in the ad system ("MainMenu", "PostBattle", ...), of the last show.</summary>
	public string PlacementAlias { get; private set; }

	/// <summary>The placement's id in the ad system, of the last show.</summary>
	public string PlacementID { get; private set; }
	#endregion

	#region Public
	public virtual void show(string placement_alias, string placement_id)
	{
		PlacementAlias = placement_alias;
		PlacementID = placement_id;
	}
	#endregion
}
