using System.Collections.Generic;

/// <summary>
/// Helpers on lists and arrays: bounds checks, the first and last entries, unique adds and popping the front entry.
/// </summary>
public static class ListExtensions
{
#region Queries

	public static bool is_index_valid<T>(this IList<T> list, int index)
	{
		return list != null && index >= 0 && index < list.Count;
	}

	/// <summary>The first entry, or the type's default when the list is empty.</summary>
	public static T first<T>(this IList<T> list)
	{
		return list != null && list.Count > 0 ? list[0] : default(T);
	}

	/// <summary>The last entry, or the type's default when the list is empty.</summary>
	public static T last<T>(this IList<T> list)
	{
		return list != null && list.Count > 0 ? list[list.Count - 1] : default(T);
	}

#endregion

#region Modifiers

	/// <summary>Adds the item unless the list already holds it (or it is null and nulls are not allowed); true if added.</summary>
	public static bool add_unique<T>(this List<T> list, T item, bool allow_null = true)
	{
		if (list == null || (!allow_null && item == null) || list.Contains(item))
		{
			return false;
		}

		list.Add(item);
		return true;
	}

	/// <summary>Removes and returns the first entry (the list is used as a queue), or the type's default when it is empty.</summary>
	public static T pop<T>(this List<T> list)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}

		T item = list[0];
		list.RemoveAt(0);
		return item;
	}

#endregion
}
