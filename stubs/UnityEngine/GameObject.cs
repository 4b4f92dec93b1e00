// Stand-in for Unity's GameObject: a named node that holds components, is active or not, and runs its components' lifecycle while it is in the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		private readonly Transform m_transform;
		private bool m_active_self = true;
		private bool m_active_cached;
		internal bool m_in_scene;

		/// <summary>
		/// Any int is stored here, while Unity rejects a layer outside 0 to 31 with an error and
		/// leaves the layer as it was.
		/// </summary>
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type type in components)
				AddComponent(type);
		}

		internal GameObject(string name, bool in_scene)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.attach(this);
			m_components.Add(m_transform);
			if (in_scene)
			{
				m_in_scene = true;
				m_active_cached = true;
				Engine.register(this);
			}
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		public bool activeSelf { get { return m_active_self; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || !m_active_self)
					return false;
				Transform parent = m_transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		/// <summary>True while the components' lifecycle runs: active and in the scene (not a prefab asset).</summary>
		internal bool IsLive { get { return m_in_scene && activeInHierarchy; } }

		public void SetActive(bool value)
		{
			if (m_active_self == value)
				return;
			m_active_self = value;
			refresh_active_state();
		}

		/// <summary>Runs Awake/OnEnable or OnDisable where the live state of this object or its children changed.</summary>
		internal void refresh_active_state()
		{
			bool live = IsLive;
			if (live != m_active_cached)
			{
				m_active_cached = live;
				foreach (Component component in m_components.ToArray())
				{
					Behaviour behaviour = component as Behaviour;
					if (behaviour == null || behaviour.m_destroyed || component.gameObject != this)
						continue;
					if (live)
						behaviour.on_hierarchy_activated();
					else
						behaviour.on_hierarchy_deactivated();
				}
			}
			foreach (Transform child in m_transform.children_snapshot())
				child.gameObject.refresh_active_state();
		}

		#region Components
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			// Only m_Type0 of each RequireComponent is added here, whereas Unity also adds the
			// second and third types that one attribute can name.
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(required.m_Type0) == null)
					AddComponent(required.m_Type0);
			}
			Component component = (Component)Activator.CreateInstance(type, true);
			component.attach(this);
			m_components.Add(component);
			if (IsLive && component is Behaviour behaviour)
				behaviour.on_hierarchy_activated();
			return component;
		}

		internal void remove_component(Component component)
		{
			m_components.Remove(component);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in m_components)
			{
				if (type.IsInstanceOfType(component) && !component.m_destroyed)
					return component;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			collect(found, false, true);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] found = GetComponentsInChildren<T>(includeInactive);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			if (includeInactive || activeInHierarchy)
				collect(found, includeInactive, false);
			return found.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform node = m_transform; node != null; node = node.parent)
			{
				if (!node.gameObject.activeInHierarchy)
					continue;
				T component = node.gameObject.GetComponent<T>();
				if (component != null && !(component is Object obj && obj.m_destroyed))
					return component;
			}
			return default(T);
		}

		private void collect<T>(List<T> found, bool include_inactive, bool self_only)
		{
			foreach (Component component in m_components)
			{
				if (component is T typed && !component.m_destroyed)
					found.Add(typed);
			}
			if (self_only)
				return;
			foreach (Transform child in m_transform.children_snapshot())
			{
				if (include_inactive || child.gameObject.activeSelf)
					child.gameObject.collect(found, include_inactive, false);
			}
		}
		#endregion

		#region Messages
		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (Component component in m_components.ToArray())
				{
					if (component is MonoBehaviour && !component.m_destroyed)
						received |= Engine.send(component, methodName, value);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			// The options argument is ignored here, so no receiver anywhere in the hierarchy logs
			// no error, unlike Unity, which logs one for RequireReceiver.
			SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			foreach (Transform child in m_transform.children_snapshot())
				child.gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}
		#endregion

		#region Scene, clone and destroy
		/// <summary>Puts this hierarchy (a fresh clone) in the scene and runs Awake/OnEnable where it is active.</summary>
		internal void enter_scene()
		{
			mark_in_scene(this);
			refresh_active_state();
		}

		private static void mark_in_scene(GameObject go)
		{
			if (!go.m_in_scene)
			{
				go.m_in_scene = true;
				Engine.register(go);
			}
			foreach (Transform child in go.m_transform.children_snapshot())
				mark_in_scene(child.gameObject);
		}

		/// <summary>Copies this hierarchy, outside the scene; map takes each copied object to its copy (fields are copied by the caller).</summary>
		internal GameObject clone_hierarchy(Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(name, false);
			clone.m_active_self = m_active_self;
			clone.layer = layer;
			clone.tag = tag;
			map[this] = clone;
			map[m_transform] = clone.m_transform;
			clone.m_transform.copy_locals_from(m_transform);
			foreach (Component component in m_components)
			{
				if (component is Transform || component.m_destroyed)
					continue;
				Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
				copy.attach(clone);
				clone.m_components.Add(copy);
				map[component] = copy;
			}
			foreach (Transform child in m_transform.children_snapshot())
				child.gameObject.clone_hierarchy(map).m_transform.SetParent(clone.m_transform, false);
			return clone;
		}

		internal override void destroy_now()
		{
			if (m_destroyed)
				return;
			foreach (Transform child in m_transform.children_snapshot())
				child.gameObject.destroy_now();
			foreach (Component component in m_components.ToArray())
				component.destroy_now();
			m_destroyed = true;
			m_transform.SetParent(null, false);
			Engine.unregister(this);
		}
		#endregion
	}
}
