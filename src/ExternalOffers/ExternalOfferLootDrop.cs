/// <summary>
/// Adds nothing to the base class, so populate and apply_data keep the base behavior.
/// </summary>
public class ExternalOfferLootDrop : ExternalOfferBase
{
}
