/// <summary>
/// A widget standing for one item of a scrollable list's data (what UIScrollableBase.get_widget finds for an item).
/// </summary>
public interface IScrollable
{
}
