/*
 * Extension helpers for lists: clamped indexing, selecting the max or min element by a key with an
 * optional filter, a bounds-checked swap, and converters from untyped lists to int or float
 * arrays. The serial-damage converter sums nested lists into single values.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public static class ListHelper
{

#region Getters

	public static T get_clamped_entry<T>(this IList<T> source, int index)
	{
		if (source == null)
		{
			return default(T);
		}
		
		if (source.Count <= 0)
		{
			return default(T);
		}
		
		// An out-of-range index snaps to the nearest end. For example, index 7 on a 3-item list
		// returns the last item.
		return source[Mathf.Clamp(index, 0, source.Count - 1)];
	}

#endregion Getters
	
	
#region LINQ Requirments

	public static T max_element<T, U>(this IList<T> source, Func<T, U> selector, Func<T, bool> filter = null) where U : struct, IComparable
	{
		T result = default(T);
		U? max_value = null;
		
		for (int i = 0; i < source.Count; ++i)
		{
			if (filter != null && !filter(source[i]))
			{
				continue;
			}
			
			U value = selector(source[i]);
			
			// The strict > keeps the first element when keys tie. If no element passes the filter,
			// default(T) is returned.
			if (max_value == null || value.CompareTo(max_value.Value) > 0)
			{
				max_value = value;
				result = source[i];
			}
		}
		
		return result;
	}

	public static T min_element<T, U>(this IList<T> source, Func<T, U> selector, Func<T, bool> filter = null) where U : struct, IComparable
	{
		T result = default(T);
		U? min_value = null;
		
		for (int i = 0; i < source.Count; ++i)
		{	
			if (filter != null && !filter(source[i]))
			{
				continue;
			}
			
			U value = selector(source[i]);
			
			// The strict < keeps the first element when keys tie.
			if (min_value == null || value.CompareTo(min_value) < 0)
			{
				min_value = value;
				result = source[i];
			}
		}
		
		return result;
	}

#endregion LINQ Requirments


#region Swappers

	public static void swap_elements<T>(this IList<T> source, int index_1, int index_2)
	{
		// Null lists and invalid indexes make this a no-op.
		if (source == null || !source.is_index_valid(index_1) || !source.is_index_valid(index_2))
		{
			return;
		}
		
		T temp = source[index_1];
		source[index_1] = source[index_2];
		source[index_2] = temp;			
	}
	
#endregion Swappers

#region Array Creators

	public static int[] to_array_int(this IList source)
	{
		if (source == null)
		{
			return null;
		}
		
		int[] result = new int[source.Count];
		
		for (int i = 0; i < source.Count; ++i)
		{
			result[i] = Convert.ToInt32(source[i]);
		}
		
		return result;
	}
	
	public static float[] to_array_float(this IList source)
	{
		if (source == null)
		{
			return null;
		}
		
		float[] result = new float[source.Count];
		
		for (int i = 0; i < source.Count; ++i)
		{
			result[i] = Convert.ToSingle(source[i]);
		}
		
		return result;
	}

	public static int[] to_serial_damage_array(this IList source)
	{
		// Unlike the other converters, an empty list also gives null.
		if (source == null || source.Count == 0)
		{
			return null;
		}
		
		int[] result = new int[source.Count];
		
		for (int i = 0; i < source.Count; ++i)
		{
			int value = 0;
			
			object o = source[i] as object;
			
			// Numbers are used as they are, nested lists are summed, and other objects count as 0.
			// For example, [5, [2, 3]] gives [5, 5].
			if (o is IConvertible)
			{
				value = Convert.ToInt32(o);
			}
			else if (o is IList)
			{
				IList ls = o as IList;
				
				for (int j = 0; j < ls.Count; ++j)
				{
					value += Convert.ToInt32(ls[j]);
				}
			}
			
			result[i] = value;
		}
		
		return result;
	}

#endregion Array Creators
}
