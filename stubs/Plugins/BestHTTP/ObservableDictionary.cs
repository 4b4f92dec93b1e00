// Stand-in for BestHTTP's PlatformSupport ObservableDictionary: a dictionary with AddRange (which, like BestHTTP's, throws on a key it already has); nobody observes its changes here.
using System;
using System.Collections.Generic;

namespace PlatformSupport.Collections.ObjectModel
{
	public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public void AddRange(IDictionary<TKey, TValue> items)
		{
			if (items == null)
				throw new ArgumentNullException("items");
			foreach (KeyValuePair<TKey, TValue> item in items)
				Add(item.Key, item.Value);
		}
	}
}
