using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Scene and timing helpers: parenting, cloning, destroying, gathering components of children, delayed calls and the
/// formatting of localized server strings.
/// </summary>
public static class GameHelper
{
#region Constants

	public static readonly WaitForEndOfFrame WAIT_FOR_END_OF_FRAME = new WaitForEndOfFrame();

	/// <summary>Separates the localization key of a server string from its parameters.</summary>
	private const char RESTFUL_SEPARATOR = '|';

	private const string CLONE_SUFFIX = "(Clone)";

#endregion

#region Hierarchy

	/// <summary>
	/// Makes the child a child of the parent at its origin (local position and rotation reset, scale one) on the
	/// parent's layer; set_layer_recursively puts the child's whole hierarchy on that layer.
	/// </summary>
	public static void add_child_to_parent(this Transform child, Transform parent, bool set_layer_recursively = false)
	{
		if (child == null)
		{
			return;
		}

		child.parent = parent;
		child.reset_locals();

		if (parent == null)
		{
			return;
		}

		int layer = parent.gameObject.layer;
		if (set_layer_recursively)
		{
			set_layer(child, layer);
		}
		else
		{
			child.gameObject.layer = layer;
		}
	}

	/// <summary>Creates a new object named name as a child of the component, and returns its T component (added when missing).</summary>
	public static T add_child<T>(this Component parent, string name) where T : Component
	{
		GameObject child = new GameObject(name);
		add_child_to_parent(child.transform, parent == null ? null : parent.transform);

		T component = child.GetComponent<T>();
		if (component == null)
		{
			component = child.AddComponent<T>();
		}
		return component;
	}

	/// <summary>Local position zero, local rotation identity, local scale one.</summary>
	public static void reset_locals(this Transform transform)
	{
		if (transform == null)
		{
			return;
		}

		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	/// <summary>A copy of the object next to it (same parent and local placement), under the original's name.</summary>
	public static T clone<T>(T original) where T : Object
	{
		if (original == null)
		{
			return null;
		}

		Transform original_transform = get_transform(original);
		T copy = original_transform != null && original_transform.parent != null
			? Object.Instantiate(original, original_transform.parent)
			: Object.Instantiate(original);

		Transform copy_transform = get_transform(copy);
		if (original_transform != null && copy_transform != null)
		{
			copy_transform.localPosition = original_transform.localPosition;
			copy_transform.localRotation = original_transform.localRotation;
			copy_transform.localScale = original_transform.localScale;
		}

		copy.name = strip_clone_suffix(original.name);
		return copy;
	}

	/// <summary>
	/// Instantiates the prefab (a GameObject or one of its components) as the single live copy of the T it holds, named
	/// like the prefab, and returns that T; dont_destroy_on_load keeps the copy across scene loads.
	/// </summary>
	public static T instantiate_singleton<T>(Object prefab, bool dont_destroy_on_load) where T : Component
	{
		if (prefab == null)
		{
			return null;
		}

		GameObject prefab_object = prefab as GameObject;
		if (prefab_object == null && prefab is Component)
		{
			prefab_object = (prefab as Component).gameObject;
		}

		if (prefab_object == null)
		{
			return null;
		}

		GameObject instance = Object.Instantiate(prefab_object);
		instance.name = strip_clone_suffix(prefab_object.name);

		if (dont_destroy_on_load)
		{
			Object.DontDestroyOnLoad(instance);
		}

		T component = instance.GetComponent<T>();
		if (component == null)
		{
			Object.Destroy(instance);
		}
		return component;
	}

#endregion

#region Destroying

	/// <summary>Destroys every child of the parent (detached at once, so that the parent no longer counts them).</summary>
	public static void destroy_children(Transform parent)
	{
		if (parent == null)
		{
			return;
		}

		for (int i = parent.childCount - 1; i >= 0; --i)
		{
			Transform child = parent.GetChild(i);
			child.parent = null;
			Object.Destroy(child.gameObject);
		}
	}

	/// <summary>Destroys only the component, leaving its object.</summary>
	public static void destroy_component(Component component)
	{
		if (component != null)
		{
			Object.Destroy(component);
		}
	}

	/// <summary>Destroys the object: a GameObject, or the GameObject that holds the component.</summary>
	public static void destroy_object(Object obj)
	{
		if (obj == null)
		{
			return;
		}

		Component component = obj as Component;
		Object.Destroy(component != null ? component.gameObject : obj);
	}

#endregion

#region Components

	/// <summary>The T components of the root's direct children, in the children's order (inactive ones if asked).</summary>
	public static T[] get_components_in_direct_children<T>(this Component root, bool include_inactive = false) where T : Component
	{
		List<T> result = new List<T>();
		if (root == null)
		{
			return result.ToArray();
		}

		Transform root_transform = root.transform;
		for (int i = 0; i < root_transform.childCount; ++i)
		{
			Transform child = root_transform.GetChild(i);
			if (!include_inactive && !child.gameObject.activeInHierarchy)
			{
				continue;
			}

			T component = child.GetComponent<T>();
			if (component != null)
			{
				result.Add(component);
			}
		}

		return result.ToArray();
	}

	/// <summary>The T components of the root's direct children, in the children's order (as the GameObject overload in GameHelperTacticz).</summary>
	public static T[] get_sorted_components_in_direct_children<T>(this Component root, bool include_inactive = false) where T : Component
	{
		if (root == null)
		{
			return new T[0];
		}

		return root.gameObject.get_sorted_components_in_direct_children<T>(include_inactive);
	}

	/// <summary>The T components in the root's hierarchy, sorted by the names of their objects.</summary>
	public static T[] get_sorted_component_list<T>(Component root, bool include_inactive = false) where T : Component
	{
		if (root == null)
		{
			return new T[0];
		}

		return sort_by_name(root.GetComponentsInChildren<T>(include_inactive), 0);
	}

	/// <summary>
	/// The T components in the root's hierarchy (inactive ones included), sorted by the names of the objects name_depth
	/// levels above them (0: their own objects, 1: their parents, ...), as layouts name their slots.
	/// </summary>
	public static T[] get_sorted_components_in_children<T>(Component root, int name_depth = 0) where T : Component
	{
		if (root == null)
		{
			return new T[0];
		}

		return sort_by_name(root.GetComponentsInChildren<T>(true), name_depth);
	}

#endregion

#region Delayed Calls

	/// <summary>
	/// Calls back after the delay in seconds (real time unless use_unscaled_time is false), or on the next frame for no
	/// delay, through a coroutine on the behaviour; stopping that coroutine cancels the call.
	/// </summary>
	public static Coroutine wait_to_call(this MonoBehaviour mono_behaviour, Action callback, float delay = 0f, bool use_unscaled_time = true)
	{
		if (mono_behaviour == null || callback == null)
		{
			return null;
		}

		return mono_behaviour.StartCoroutine(wait_to_call_coroutine(callback, delay, use_unscaled_time));
	}

	/// <summary>Calls back once the predicate holds, through a coroutine on the behaviour.</summary>
	public static Coroutine wait_to_call_until(this MonoBehaviour mono_behaviour, Action callback, Func<bool> predicate)
	{
		if (mono_behaviour == null || callback == null || predicate == null)
		{
			return null;
		}

		return mono_behaviour.StartCoroutine(wait_to_call_until_coroutine(callback, predicate));
	}

	/// <summary>Calls back once the predicate no longer holds, through a coroutine on the behaviour.</summary>
	public static Coroutine wait_to_call_while(this MonoBehaviour mono_behaviour, Action callback, Func<bool> predicate)
	{
		if (mono_behaviour == null || callback == null || predicate == null)
		{
			return null;
		}

		return mono_behaviour.StartCoroutine(wait_to_call_while_coroutine(callback, predicate));
	}

#endregion

#region Strings

	/// <summary>
	/// Localizes a server string: "KEY" gives the text of KEY; "KEY|A|B..." formats the text of KEY with the parameters
	/// A, B, ... (each localized when it is a key itself). Text that cannot take the parameters is returned unformatted;
	/// an empty string gives null.
	/// </summary>
	public static string format_restful(string restful_string)
	{
		if (string.IsNullOrEmpty(restful_string))
		{
			return null;
		}

		string[] parts = restful_string.Split(RESTFUL_SEPARATOR);
		string text = Localization.Get(parts[0], false);
		if (parts.Length == 1)
		{
			return text;
		}

		object[] parameters = new object[parts.Length - 1];
		for (int i = 1; i < parts.Length; ++i)
		{
			parameters[i - 1] = string.IsNullOrEmpty(parts[i]) ? string.Empty : Localization.Get(parts[i], false);
		}

		try
		{
			return string.Format(text, parameters);
		}
		catch (FormatException)
		{
			return text;
		}
	}

#endregion

#region Private Methods

	private static IEnumerator wait_to_call_coroutine(Action callback, float delay, bool use_unscaled_time)
	{
		if (delay > 0f)
		{
			if (use_unscaled_time)
			{
				yield return new WaitForSecondsRealtime(delay);
			}
			else
			{
				yield return new WaitForSeconds(delay);
			}
		}
		else
		{
			yield return null;
		}

		callback();
	}

	private static IEnumerator wait_to_call_until_coroutine(Action callback, Func<bool> predicate)
	{
		yield return new WaitUntil(predicate);
		callback();
	}

	private static IEnumerator wait_to_call_while_coroutine(Action callback, Func<bool> predicate)
	{
		yield return new WaitWhile(predicate);
		callback();
	}

	private static T[] sort_by_name<T>(T[] components, int name_depth) where T : Component
	{
		// List.Sort is not stable: keep the hierarchy order between equal names.
		List<KeyValuePair<int, T>> indexed = new List<KeyValuePair<int, T>>(components.Length);
		for (int i = 0; i < components.Length; ++i)
		{
			indexed.Add(new KeyValuePair<int, T>(i, components[i]));
		}

		indexed.Sort((x, y) =>
		{
			int result = string.CompareOrdinal(get_ancestor_name(x.Value.transform, name_depth), get_ancestor_name(y.Value.transform, name_depth));
			return result != 0 ? result : x.Key.CompareTo(y.Key);
		});

		T[] sorted = new T[indexed.Count];
		for (int i = 0; i < indexed.Count; ++i)
		{
			sorted[i] = indexed[i].Value;
		}
		return sorted;
	}

	private static string get_ancestor_name(Transform transform, int depth)
	{
		for (int i = 0; i < depth && transform.parent != null; ++i)
		{
			transform = transform.parent;
		}
		return transform.name;
	}

	private static Transform get_transform(Object obj)
	{
		GameObject game_object = obj as GameObject;
		if (game_object != null)
		{
			return game_object.transform;
		}

		Component component = obj as Component;
		return component != null ? component.transform : null;
	}

	private static void set_layer(Transform transform, int layer)
	{
		transform.gameObject.layer = layer;
		for (int i = 0; i < transform.childCount; ++i)
		{
			set_layer(transform.GetChild(i), layer);
		}
	}

	private static string strip_clone_suffix(string name)
	{
		return name != null && name.EndsWith(CLONE_SUFFIX, StringComparison.Ordinal)
			? name.Substring(0, name.Length - CLONE_SUFFIX.Length)
			: name;
	}

#endregion
}
