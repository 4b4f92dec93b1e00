/*
 * Sorts an IList of ISortable entries in place by display name, object name or sort weight. It
 * sorts a copy with LINQ's stable OrderBy or OrderByDescending, so entries that compare equal keep
 * their order both ways, then writes the result back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Sorts lists of ISortable entries in place by display name, object name or sort weight. The sort is stable: entries
/// that compare equal keep their order.
/// </summary>
public static class SortingHelper
{
	public static void sort<T>(this IList<T> list, SortType sort_type, bool ascending = true) where T : ISortable
	{
		// Lists of zero or one entry, and SortType.None, are left as they are.
		if (list == null || list.Count < 2 || sort_type == SortType.None)
		{
			return;
		}

		Comparison<T> comparison = get_comparison<T>(sort_type);
		// ToList finishes reading the list before the loop below writes into it.
		List<T> sorted = ascending
			? list.OrderBy(x => x, Comparer<T>.Create(comparison)).ToList()
			: list.OrderByDescending(x => x, Comparer<T>.Create(comparison)).ToList();

		for (int i = 0; i < sorted.Count; ++i)
		{
			list[i] = sorted[i];
		}
	}

	private static Comparison<T> get_comparison<T>(SortType sort_type) where T : ISortable
	{
		switch (sort_type)
		{
			case SortType.DisplayName:
				return (x, y) => string.Compare(get_display_name(x), get_display_name(y), StringComparison.InvariantCultureIgnoreCase);

			case SortType.ObjectName:
				return (x, y) => string.CompareOrdinal(get_object_name(x), get_object_name(y));

			default:
				// This covers every SortType other than the two name cases. A null entry weighs
				// int.MaxValue, so ascending weights 3, null, 1 become 1, 3, null.
				return (x, y) => get_sort_weight(x).CompareTo(get_sort_weight(y));
		}
	}

	private static string get_display_name(ISortable item)
	{
		return item == null ? null : item.DisplayName;
	}

	private static string get_object_name(ISortable item)
	{
		return item == null ? null : item.ObjectName;
	}

	private static int get_sort_weight(ISortable item)
	{
		return item == null ? int.MaxValue : item.SortWeight;
	}
}
