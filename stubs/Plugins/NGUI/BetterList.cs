// Stand-in for NGUI's BetterList<T>: the list type of NGUI's static registries (UIScrollView.list, UICamera.list), read through size and the indexer.
using System.Collections.Generic;

public class BetterList<T>
{
	public T[] buffer = new T[0];
	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add(T item)
	{
		if (size == buffer.Length)
			System.Array.Resize(ref buffer, size == 0 ? 8 : size * 2);
		buffer[size++] = item;
	}

	public bool Remove(T item)
	{
		int index = System.Array.IndexOf(buffer, item, 0, size);
		if (index < 0)
			return false;
		--size;
		System.Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
		return true;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i)
			yield return buffer[i];
	}
}
