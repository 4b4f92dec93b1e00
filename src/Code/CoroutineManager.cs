using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs coroutines for objects that are not MonoBehaviours (server calls, managers, sockets), on this scene object.
/// Each coroutine is known by its owner and a name: starting one under a name already running replaces it, and
/// stop_coroutine(owner, name) stops it.
/// </summary>
public class CoroutineManager : MonoBehaviourSingleton<CoroutineManager>
{
	#region Types
	private class Entry
	{
		public Coroutine Coroutine;
	}
	#endregion

	#region Fields
	private readonly Dictionary<object, Dictionary<string, Entry>> m_coroutines =
		new Dictionary<object, Dictionary<string, Entry>>(ReferenceEqualityComparer.Instance);
	#endregion

	#region Public
	/// <summary>Starts routine for owner under name (stopping any running under that name); false if it could not start.</summary>
	public bool start_coroutine(object owner, string name, IEnumerator routine)
	{
		if (owner == null || routine == null)
		{
			return false;
		}

		stop_coroutine(owner, name);

		if (!gameObject.activeInHierarchy)
		{
			Debug.LogWarning("CoroutineManager - inactive, cannot start " + name + " for " + owner);
			return false;
		}

		Dictionary<string, Entry> owner_coroutines;
		if (!m_coroutines.TryGetValue(owner, out owner_coroutines))
		{
			owner_coroutines = new Dictionary<string, Entry>();
			m_coroutines[owner] = owner_coroutines;
		}

		Entry entry = new Entry();
		owner_coroutines[name ?? string.Empty] = entry;
		entry.Coroutine = StartCoroutine(run_coroutine(owner, name ?? string.Empty, entry, routine));
		return entry.Coroutine != null;
	}

	public void stop_coroutine(object owner, string name)
	{
		if (owner == null)
		{
			return;
		}

		Entry entry = remove(owner, name ?? string.Empty, null);
		if (entry != null && entry.Coroutine != null)
		{
			StopCoroutine(entry.Coroutine);
		}
	}
	#endregion

	#region Private
	private IEnumerator run_coroutine(object owner, string name, Entry entry, IEnumerator routine)
	{
		yield return routine;
		remove(owner, name, entry);
	}

	/// <summary>Forgets the coroutine of owner under name (only if it is still entry, when entry is given).</summary>
	private Entry remove(object owner, string name, Entry entry)
	{
		Dictionary<string, Entry> owner_coroutines;
		if (!m_coroutines.TryGetValue(owner, out owner_coroutines))
		{
			return null;
		}

		Entry found;
		if (!owner_coroutines.TryGetValue(name, out found) || (entry != null && found != entry))
		{
			return null;
		}

		owner_coroutines.Remove(name);
		if (owner_coroutines.Count == 0)
		{
			m_coroutines.Remove(owner);
		}
		return found;
	}

	private void OnDisable()
	{
		// The coroutines stop when this object is deactivated: none is running any more.
		if (!gameObject.activeInHierarchy)
		{
			m_coroutines.Clear();
		}
	}

	private void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}
	#endregion
}
