/// <summary>
/// Inherits all behavior from WidgetClanSearch without adding or overriding anything.
/// </summary>
public class WidgetClanRecommendations : WidgetClanSearch {
}
