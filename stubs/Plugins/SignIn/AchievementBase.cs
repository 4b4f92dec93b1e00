// Stand-in for the GC achievements module's AchievementBase: one achievement's progress as an achievements service (an AchievementsManager adapter) keeps it.
public class AchievementBase
{
	public string Identifier { get; internal set; }
	public double CurrentAmount { get; internal set; }
	public double TargetAmount { get; internal set; }
	public bool HasCompleted { get; internal set; }
	public bool HasClaimed { get; internal set; }
	/// <summary>The service's extra data about the achievement, as JSON text (empty when none).</summary>
	public string AdditionalData { get; internal set; }

	internal bool same_as(AchievementBase other)
	{
		return other != null && Identifier == other.Identifier && CurrentAmount == other.CurrentAmount && TargetAmount == other.TargetAmount
			&& HasCompleted == other.HasCompleted && HasClaimed == other.HasClaimed && AdditionalData == other.AdditionalData;
	}
}
