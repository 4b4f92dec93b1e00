/// <summary>
/// The visual of one row of a UIScrollableTable (a chat message, an inbox message, a clan member...), made by the
/// row's WidgetTableLoader for its data and pooled with it. While enabled it follows language changes.
/// </summary>
public abstract class WidgetTableScrollable : ResourceBase
{
	#region Properties
	/// <summary>The item of the table's data this row shows.</summary>
	public abstract ISortable Data { get; }
	#endregion

	#region Public
	/// <summary>Shows the item.</summary>
	public abstract void populate(ISortable data);
	#endregion

	#region Protected
	protected virtual void OnEnable()
	{
		UIManager.on_localize_strings_event += localize_strings;
	}

	protected virtual void OnDisable()
	{
		UIManager.on_localize_strings_event -= localize_strings;
	}
	#endregion
}
