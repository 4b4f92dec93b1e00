// Stand-in for Unity's UnityEngine.Object and ScriptableObject: names, Unity's null for destroyed objects, Destroy at the end of the frame, Instantiate that clones a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private string m_name = "";
		internal bool m_destroyed;

		public string name
		{
			get { return this is Component component && component.gameObject != null ? component.gameObject.name : m_name; }
			set
			{
				if (this is Component component && component.gameObject != null)
					component.gameObject.name = value;
				else
					m_name = value ?? "";
			}
		}

		public override string ToString()
		{
			return m_name + " (" + GetType().Name + ")";
		}

		#region Unity null
		internal static bool is_null(Object obj)
		{
			return ReferenceEquals(obj, null) || obj.m_destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool a_null = is_null(a);
			bool b_null = is_null(b);
			if (a_null || b_null)
				return a_null && b_null;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object obj)
		{
			return !is_null(obj);
		}

		public override bool Equals(object other)
		{
			return other is Object obj ? this == obj : other == null && m_destroyed;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion

		#region Destroy
		public static void Destroy(Object obj)
		{
			if (!is_null(obj))
				Engine.destroy_at_end_of_frame(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!is_null(obj))
				obj.destroy_now();
		}

		/// <summary>
		/// Does nothing in this stub; in Unity it keeps the target's root object alive when another
		/// scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		internal virtual void destroy_now()
		{
			m_destroyed = true;
		}
		#endregion

		#region Find
		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.scene_objects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsAssignableFrom(typeof(GameObject)))
					found.Add(go);
				foreach (Component component in go.m_components)
				{
					if (type.IsInstanceOfType(component))
						found.Add(component);
				}
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				result.SetValue(found[i], i);
			return (Object[])result;
		}
		#endregion

		#region Instantiate
		public static Object Instantiate(Object original)
		{
			return instantiate(original, null, false, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return instantiate(original, parent, false, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return instantiate(original, parent, instantiateInWorldSpace, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Instantiate(original, position, rotation, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return instantiate(original, parent, false, t => { t.position = position; t.rotation = rotation; });
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)instantiate(original, null, false, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)instantiate(original, parent, false, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)instantiate(original, parent, worldPositionStays, null);
		}

		private static Object instantiate(Object original, Transform parent, bool world_position_stays, Action<Transform> place)
		{
			if (is_null(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				// An object that is neither a GameObject nor a component is copied shallowly here,
				// so its arrays, lists and other reference fields stay shared with the original;
				// Unity gives the copy its own serialized data.
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = source.clone_hierarchy(map);
			clone.name = source.name + "(Clone)";
			if (parent != null)
				clone.transform.SetParent(parent, world_position_stays);
			place?.Invoke(clone.transform);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component)
					Serializer.copy_serialized_fields(pair.Key, pair.Value, map);
			}
			clone.enter_scene();
			return original is GameObject ? clone : map[original];
		}
		#endregion
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = create(type);
			instance.awaken();
			return instance;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		internal static ScriptableObject create(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			instance.name = type.Name;
			return instance;
		}

		internal void awaken()
		{
			Engine.send(this, "Awake");
			Engine.send(this, "OnEnable");
		}
	}
}
