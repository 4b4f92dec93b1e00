/*
 * Looks up UI prefab resources, names and types by component type in the tables on
 * UIPrefabReferencesAsset.Instance, then loads and instantiates them through ResourceManager,
 * either synchronously, asynchronously or as singletons via GameHelper. The static helpers all
 * read those shared tables. The instance methods pass setup through to the asset, or call static
 * register and unregister methods by reflection on every mapped TutorialBase subclass.
 */
using System;
using System.Reflection;
using UnityEngine;

public class UIPrefabReferences : MonoBehaviourSingleton<UIPrefabReferences>
{
    public static string get_name<T>() where T : MonoBehaviour
    {
        var name = default(string);
        // TryGetValue leaves name null for an unmapped type, so callers get null rather than an
        // exception.
        UIPrefabReferencesAsset.Instance.PrefabNames.TryGetValue(typeof(T), out name);
        return name;
    }

    public static Type get_type(string name)
    {
        var ut = default(Type);
        UIPrefabReferencesAsset.Instance.PrefabTypes.TryGetValue(name, out ut);
        return ut;
    }

    public static void on_singleton_async_loaded<T>(T asset, AsyncResult<T> result)
        where T : MonoBehaviour
    {
        // A failed load passes null straight through to complete; otherwise the singleton instance
        // replaces the loaded asset before completion.
        if (asset != null)
        {
            asset = GameHelper.instantiate_singleton<T>(asset, false);
        }

        result.complete(asset);
    }

    public static AsyncResult<T> instantiate_singleton_async<T>(Action<T> callback)
        where T : MonoBehaviour
    {
        var rid = default(ResourceID);
        if (!UIPrefabReferencesAsset.Instance.PrefabMappings.TryGetValue(typeof(T), out rid))
        {
            // Unmapped types fail at once, and the callback is never attached to a result.
            return AsyncResult<T>.failure();
        }

        // The pending result is returned immediately and completed later, when the load callback
        // calls on_singleton_async_loaded.
        var result = AsyncResult<T>.pending(callback);
        var sub_result = ResourceManager.load_async<T>(rid,
            asset => { on_singleton_async_loaded<T>(asset, result); });
        result.copy_result_data_from(sub_result);

        return result;
    }

    public static T instantiate<T>(bool singleton = true, Transform parent = null, bool reset_transform = true)
        where T : MonoBehaviour
    {
        var rid = default(ResourceID);
        if (!UIPrefabReferencesAsset.Instance.PrefabMappings.TryGetValue(typeof(T), out rid))
        {
            return null;
        }

        // The singleton path ignores parent and reset_transform, which apply only to
        // ResourceManager.create.
        if (singleton)
        {
            var prefab = ResourceManager.load_prefab(rid);
            if (prefab == null)
            {
                return null;
            }

            return GameHelper.instantiate_singleton<T>(prefab, true);
        }

        var go = ResourceManager.create(rid, parent, reset_transform);
        if (go == null)
        {
            return null;
        }

        // GetComponent returns null if the created object has no T, so null covers that case as
        // well as an unmapped type.
        return go.GetComponent<T>();
    }

    public static T instantiate<T>(Transform anchor)
        where T : MonoBehaviour
    {
        // Forces a non-singleton, unparented instance, then moves it under anchor and resets its
        // local transform.
        var go = instantiate<T>(false);
        if (go != null)
        {
            go.transform.parent = anchor;
            GameHelper.reset_locals(go.transform);
        }

        return go;
    }

    public static ResourceID fetch_pool_resrouce_id<T>()
        where T : IPoolResource
    {
        var rid = default(ResourceID);
        if (!UIPrefabReferencesAsset.Instance.PrefabMappings.TryGetValue(typeof(T), out rid))
        {
            return null;
        }

        return rid;
    }

    public void setup()
    {
        UIPrefabReferencesAsset.Instance.setup();
    }

    public void register_tutorials()
    {
        var mappings = UIPrefabReferencesAsset.Instance.PrefabMappings;
        foreach (var entry in mappings)
        {
            // Mapped types that are not strict subclasses of TutorialBase, including TutorialBase
            // itself, are skipped.
            if (!entry.Key.IsSubclassOf(typeof(TutorialBase)))
            {
                continue;
            }

            // Invoke with a null target works only for a static, parameterless public register; an
            // overloaded name makes GetMethod throw.
            var mi = entry.Key.GetMethod("register");
            if (mi != null)
            {
                mi.Invoke(null, null);
            }
        }
    }

    public void unregister_tutorials()
    {
        var mappings = UIPrefabReferencesAsset.Instance.PrefabMappings;
        foreach (var entry in mappings)
        {
            if (!entry.Key.IsSubclassOf(typeof(TutorialBase)))
            {
                continue;
            }

            var mi = entry.Key.GetMethod("unregister");
            if (mi != null)
            {
                mi.Invoke(null, null);
            }
        }
    }

    private void Awake()
    {
        MonoBehaviourSingleton<UIPrefabReferences>.Instance = this;
    }
}
