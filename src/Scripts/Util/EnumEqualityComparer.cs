using System;
using System.Collections.Generic;

/// <summary>
/// Equality comparer for enum keys of dictionaries and sets: compares and hashes the values without boxing them.
/// </summary>
public struct EnumEqualityComparer<T> : IEqualityComparer<T> where T : struct, Enum
{
	public static readonly EnumEqualityComparer<T> Default = new EnumEqualityComparer<T>();

	#region IEqualityComparer
	public bool Equals(T x, T y)
	{
		return EqualityComparer<T>.Default.Equals(x, y);
	}

	public int GetHashCode(T obj)
	{
		return EqualityComparer<T>.Default.GetHashCode(obj);
	}
	#endregion
}
