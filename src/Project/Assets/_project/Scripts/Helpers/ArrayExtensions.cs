using System;

/// <summary>
/// Helpers on arrays of any rank.
/// </summary>
public static class ArrayExtensions
{
	/// <summary>True when the indices (one a dimension) address an element of the array.</summary>
	public static bool is_index_valid_multi_dimensional(this Array array, params int[] indices)
	{
		if (array == null || indices == null || indices.Length != array.Rank)
		{
			return false;
		}

		for (int dimension = 0; dimension < indices.Length; ++dimension)
		{
			if (indices[dimension] < array.GetLowerBound(dimension) || indices[dimension] > array.GetUpperBound(dimension))
			{
				return false;
			}
		}

		return true;
	}
}
