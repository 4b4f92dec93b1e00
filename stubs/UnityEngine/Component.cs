// Stand-in for Unity's Component, Behaviour and MonoBehaviour: components of a GameObject, their lifecycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		private GameObject m_game_object;

		internal void attach(GameObject game_object)
		{
			m_game_object = game_object;
		}

		public GameObject gameObject { get { return m_game_object; } }
		public Transform transform { get { return m_game_object?.transform; } }
		public string tag { get { return m_game_object.tag; } set { m_game_object.tag = value; } }

		public T GetComponent<T>() { return m_game_object.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_game_object.GetComponent(type); }
		public T[] GetComponents<T>() { return m_game_object.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_game_object.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_game_object.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_game_object.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_game_object.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_game_object.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { m_game_object.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_game_object.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_game_object.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_game_object.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_game_object.BroadcastMessage(methodName, options); }

		internal override void destroy_now()
		{
			if (m_destroyed)
				return;
			if (!(this is Transform))
				m_game_object.remove_component(this);
			m_destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		private bool m_enabled = true;
		internal bool m_awoken;
		internal bool m_on;
		internal bool m_started;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				if (!m_awoken || gameObject == null || !gameObject.IsLive)
					return;
				if (value && !m_on)
				{
					m_on = true;
					Engine.send(this, "OnEnable");
				}
				else if (!value && m_on)
				{
					m_on = false;
					Engine.send(this, "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled { get { return m_on; } }

		internal void copy_enabled_from(Behaviour other)
		{
			m_enabled = other.m_enabled;
		}

		internal void on_hierarchy_activated()
		{
			if (!m_awoken)
			{
				m_awoken = true;
				Engine.send(this, "Awake");
			}
			if (m_enabled && !m_on && !m_destroyed && gameObject.IsLive)
			{
				m_on = true;
				Engine.send(this, "OnEnable");
			}
		}

		internal virtual void on_hierarchy_deactivated()
		{
			if (m_on)
			{
				m_on = false;
				Engine.send(this, "OnDisable");
			}
		}

		internal override void destroy_now()
		{
			if (m_destroyed)
				return;
			on_hierarchy_deactivated();
			if (m_awoken)
				Engine.send(this, "OnDestroy");
			base.destroy_now();
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (gameObject == null || !gameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(this, routine);
			m_coroutines.Add(coroutine);
			coroutine.advance();
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.stop();
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine coroutine in m_coroutines.ToArray())
			{
				if (coroutine.Routine == routine)
					coroutine.stop();
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine coroutine in m_coroutines.ToArray())
				coroutine.stop();
		}

		internal override void on_hierarchy_deactivated()
		{
			base.on_hierarchy_deactivated();
			StopAllCoroutines();
		}
	}
}
