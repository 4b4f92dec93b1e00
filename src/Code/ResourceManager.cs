using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Loads the game's resources by ResourceID (ResourceRecords gives their path under Resources), instantiates prefabs
/// into the scene and pools their instances: an instance handed back with return_to_pool is deactivated and kept,
/// and the next create of the same resource reuses it instead of instantiating again.
/// </summary>
public static class ResourceManager
{
	#region Constants
	private const string POOL_ROOT_NAME = "ResourceManagerPool";
	#endregion

	#region Fields
	/// <summary>Idle instances, by resource path.</summary>
	private static readonly Dictionary<string, List<GameObject>> s_pool = new Dictionary<string, List<GameObject>>();

	/// <summary>Every instance created here (in use or idle), with its resource path.</summary>
	private static readonly Dictionary<GameObject, string> s_instances = new Dictionary<GameObject, string>(ReferenceEqualityComparer.Instance);

	/// <summary>Assets and prefabs loaded here, by path.</summary>
	private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

	/// <summary>Paths that were preloaded: kept loaded by unload_unused_assets_next_frame.</summary>
	private static readonly HashSet<string> s_preloaded = new HashSet<string>();

	private static Transform s_pool_root;
	private static bool s_is_unload_scheduled;
	#endregion

	#region Properties
	private static Transform PoolRoot
	{
		get
		{
			if (s_pool_root == null)
			{
				GameObject root = new GameObject(POOL_ROOT_NAME);
				root.SetActive(false);
				Object.DontDestroyOnLoad(root);
				s_pool_root = root.transform;
			}
			return s_pool_root;
		}
	}
	#endregion

	#region Loading
	/// <summary>The prefab of a resource (not instantiated); null if it cannot be found.</summary>
	public static GameObject load_prefab(ResourceID resource_id)
	{
		return load<GameObject>(resource_id);
	}

	/// <summary>The asset of a resource, loaded now; null if it cannot be found.</summary>
	public static T load<T>(ResourceID resource_id) where T : Object
	{
		string path = get_path(resource_id);
		return path != null ? load_path<T>(path) : null;
	}

	/// <summary>Loads the asset of a resource over the next frame; the result (and callback) get null if it cannot be found.</summary>
	public static AsyncResult<T> load_async<T>(ResourceID resource_id, Action<T> callback = null) where T : Object
	{
		AsyncResult<T> result = AsyncResult<T>.pending(callback);
		string path = get_path(resource_id);
		if (path == null)
		{
			result.complete(null);
			return result;
		}

		CoroutineManager.Instance.StartCoroutine(load_async_coroutine(path, result));
		return result;
	}

	/// <summary>Loads a resource ahead of its use and keeps it loaded (unload_unused_assets_next_frame leaves it).</summary>
	public static AsyncResult<T> preload<T>(ResourceID resource_id, Action<T> callback = null) where T : Object
	{
		string path = get_path(resource_id);
		if (path != null)
		{
			s_preloaded.Add(path);
		}
		return load_async<T>(resource_id, callback);
	}
	#endregion

	#region Instances
	/// <summary>
	/// An instance of a resource's prefab under parent (the scene root when null), reused from the pool when one is idle.
	/// reset_transform puts it at the parent's origin with no rotation and unit scale; otherwise it keeps the prefab's
	/// local placement. Null if the resource cannot be found.
	/// </summary>
	public static GameObject create(ResourceID resource_id, Transform parent = null, bool reset_transform = false)
	{
		string path = get_path(resource_id);
		if (path == null)
		{
			return null;
		}

		GameObject prefab = load_path<GameObject>(path);
		if (prefab == null)
		{
			return null;
		}

		GameObject instance = take_from_pool(path);
		if (instance != null)
		{
			Transform transform = instance.transform;
			transform.SetParent(parent, false);
			transform.localPosition = prefab.transform.localPosition;
			transform.localRotation = prefab.transform.localRotation;
			transform.localScale = prefab.transform.localScale;
		}
		else
		{
			// Instantiated in the scene's root first, so that it wakes up even under an inactive parent.
			instance = Object.Instantiate(prefab);
			instance.transform.SetParent(parent, false);
			instance.name = prefab.name;
			s_instances[instance] = path;
		}

		if (reset_transform)
		{
			Transform transform = instance.transform;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}

		IPoolResource[] pool_resources = instance.GetComponents<IPoolResource>();
		for (int i = 0; i < pool_resources.Length; ++i)
		{
			pool_resources[i].ResourceID = resource_id;
		}

		instance.SetActive(true);
		return instance;
	}

	/// <summary>Like create, returning the instance's component T; null (and the instance pooled) if it has none.</summary>
	public static T create<T>(ResourceID resource_id, Transform parent = null, bool reset_transform = false) where T : Component
	{
		GameObject instance = create(resource_id, parent, reset_transform);
		if (instance == null)
		{
			return null;
		}

		T component = instance.GetComponent<T>();
		if (component == null)
		{
			Debug.LogWarning("ResourceManager - " + instance.name + " has no " + typeof(T).Name);
			return_to_pool(instance);
		}
		return component;
	}

	/// <summary>Hands an instance back: deactivated and kept for reuse. One not created here is only deactivated.</summary>
	public static void return_to_pool(GameObject instance)
	{
		if (instance == null)
		{
			return;
		}

		string path;
		if (!s_instances.TryGetValue(instance, out path))
		{
			instance.SetActive(false);
			return;
		}

		List<GameObject> idle = get_idle_list(path);
		if (idle.Contains(instance))
		{
			return;
		}

		instance.SetActive(false);
		instance.transform.SetParent(PoolRoot, false);
		idle.Add(instance);
	}

	public static void return_to_pool(Component resource)
	{
		if (resource != null)
		{
			return_to_pool(resource.gameObject);
		}
	}

	/// <summary>Whether this object is one of the pool's instances (in use or idle), i.e. was created by ResourceManager.</summary>
	public static bool resource_exists_in_pool<T>(T resource) where T : Component
	{
		return resource != null && s_instances.ContainsKey(resource.gameObject);
	}

	/// <summary>Destroys every idle pooled instance and forgets the preloads.</summary>
	public static void flush()
	{
		foreach (List<GameObject> idle in s_pool.Values)
		{
			for (int i = 0; i < idle.Count; ++i)
			{
				s_instances.Remove(idle[i]);
				if (idle[i] != null)
				{
					Object.Destroy(idle[i]);
				}
			}
			idle.Clear();
		}
		s_preloaded.Clear();
	}

	/// <summary>On the next frame, unloads the loaded resources that no instance uses any more (preloads stay).</summary>
	public static void unload_unused_assets_next_frame()
	{
		if (s_is_unload_scheduled)
		{
			return;
		}

		s_is_unload_scheduled = true;
		CoroutineManager.Instance.StartCoroutine(unload_unused_assets_coroutine());
	}
	#endregion

	#region Private
	private static string get_path(ResourceID resource_id)
	{
		if (resource_id == null || !resource_id.IsValid)
		{
			Debug.LogWarning("ResourceManager - invalid resource ID");
			return null;
		}

		string path = ResourceRecords.Instance != null ? ResourceRecords.Instance.get_path(resource_id) : null;
		if (string.IsNullOrEmpty(path))
		{
			Debug.LogWarning("ResourceManager - no resource recorded for ID '" + resource_id.ID + "'");
			return null;
		}
		return path;
	}

	private static T load_path<T>(string path) where T : Object
	{
		T asset = Resources.Load<T>(path);
		if (asset == null)
		{
			Debug.LogWarning("ResourceManager - cannot load " + typeof(T).Name + " at '" + path + "'");
			return null;
		}

		Component component = asset as Component;
		s_assets[path] = component != null ? component.gameObject : (Object)asset;
		return asset;
	}

	private static IEnumerator load_async_coroutine<T>(string path, AsyncResult<T> result) where T : Object
	{
		yield return null;
		result.complete(load_path<T>(path));
	}

	private static List<GameObject> get_idle_list(string path)
	{
		List<GameObject> idle;
		if (!s_pool.TryGetValue(path, out idle))
		{
			idle = new List<GameObject>();
			s_pool[path] = idle;
		}
		return idle;
	}

	private static GameObject take_from_pool(string path)
	{
		List<GameObject> idle;
		if (!s_pool.TryGetValue(path, out idle))
		{
			return null;
		}

		while (idle.Count > 0)
		{
			GameObject instance = idle[idle.Count - 1];
			idle.RemoveAt(idle.Count - 1);
			if (instance != null)
			{
				return instance;
			}
			s_instances.Remove(instance);
		}
		return null;
	}

	private static IEnumerator unload_unused_assets_coroutine()
	{
		yield return null;
		s_is_unload_scheduled = false;

		HashSet<string> used = new HashSet<string>(s_preloaded);
		foreach (KeyValuePair<GameObject, string> pair in new List<KeyValuePair<GameObject, string>>(s_instances))
		{
			if (pair.Key == null)
			{
				s_instances.Remove(pair.Key);
			}
			else
			{
				used.Add(pair.Value);
			}
		}

		foreach (string path in new List<string>(s_assets.Keys))
		{
			if (used.Contains(path))
			{
				continue;
			}
			if (!(s_assets[path] is GameObject))
			{
				Resources.UnloadAsset(s_assets[path]);
			}
			s_assets.Remove(path);
			s_pool.Remove(path);
		}
		Resources.UnloadUnusedAssets();
	}
	#endregion
}
