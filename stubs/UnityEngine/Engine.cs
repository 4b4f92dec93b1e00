// Stand-in for the Unity player loop (not a Unity type): the scene's objects, the frames of simulated time (1/60 s each) and the calls of the lifecycle methods.
// The Player and the tests drive the game through this class only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FRAME_SECONDS = 1f / 60f;

		private static readonly List<GameObject> s_objects = new List<GameObject>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<Object> s_destroy_queue = new List<Object>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>True once Application.Quit was called.</summary>
		public static bool QuitRequested { get; private set; }
		internal static bool InEndOfFrame { get; private set; }

		#region Loop
		/// <summary>Runs one frame: Start, Update, coroutines, the animators, LateUpdate, end-of-frame coroutines, then the objects destroyed in the frame.</summary>
		public static void step()
		{
			Time.advance(FRAME_SECONDS);
			foreach (MonoBehaviour behaviour in live_behaviours())
			{
				if (behaviour.m_started || !behaviour.m_on || behaviour.m_destroyed)
					continue;
				behaviour.m_started = true;
				object routine = call(behaviour, "Start");
				if (routine is IEnumerator enumerator)
					behaviour.StartCoroutine(enumerator);
			}
			foreach (MonoBehaviour behaviour in live_behaviours())
			{
				if (behaviour.m_started && behaviour.m_on && !behaviour.m_destroyed)
					send(behaviour, "Update");
			}
			Animation.advance();
			foreach (Coroutine coroutine in s_coroutines.ToArray())
				coroutine.tick(false);
			Animator.update_enabled(FRAME_SECONDS);
			foreach (MonoBehaviour behaviour in live_behaviours())
			{
				if (behaviour.m_started && behaviour.m_on && !behaviour.m_destroyed)
					send(behaviour, "LateUpdate");
			}
			InEndOfFrame = true;
			foreach (Coroutine coroutine in s_coroutines.ToArray())
				coroutine.tick(true);
			InEndOfFrame = false;
			Object[] destroyed = s_destroy_queue.ToArray();
			s_destroy_queue.Clear();
			foreach (Object obj in destroyed)
				obj.destroy_now();
		}

		/// <summary>Runs the game for that much simulated time (or until it quits).</summary>
		public static void run_for(float seconds)
		{
			int frames = Mathf.Max(1, (int)Math.Round(seconds / FRAME_SECONDS));
			for (int i = 0; i < frames && !QuitRequested; i++)
				step();
		}

		/// <summary>Runs frames until the condition holds; false if it still does not after max_seconds.</summary>
		public static bool run_until(Func<bool> condition, float max_seconds)
		{
			int frames = (int)Math.Round(max_seconds / FRAME_SECONDS);
			for (int i = 0; i < frames && !QuitRequested; i++)
			{
				if (condition())
					return true;
				step();
			}
			return condition();
		}

		/// <summary>What Unity does when the application quits: OnApplicationQuit on every live script, then the PlayerPrefs are saved.</summary>
		public static void quit()
		{
			foreach (MonoBehaviour behaviour in live_behaviours())
				send(behaviour, "OnApplicationQuit");
			PlayerPrefs.Save();
			QuitRequested = true;
		}

		/// <summary>What Unity does when the application goes to the background (true) or comes back (false): OnApplicationPause on every live script.</summary>
		public static void pause(bool paused)
		{
			foreach (MonoBehaviour behaviour in live_behaviours())
				send(behaviour, "OnApplicationPause", paused);
		}

		/// <summary>The application in the background for that long: paused, that much time passing with no frame run, then back.</summary>
		public static void background(float seconds)
		{
			pause(true);
			Time.skip(seconds);
			pause(false);
		}

		/// <summary>Empties the scene and starts time again from zero, as a new start of the program does.</summary>
		public static void reset()
		{
			foreach (GameObject go in s_objects.ToArray())
			{
				if (go.transform.parent == null)
					go.destroy_now();
			}
			s_objects.Clear();
			s_coroutines.Clear();
			s_destroy_queue.Clear();
			Time.reset();
			Resources.clear_cache();
			PlayerPrefs.reload();
			QuitRequested = false;
		}

		/// <summary>
		/// Loads a scene: a blank placeholder object for each component type, its serialized fields from the resource
		/// <scene name>/<type name>.json where that exists; all in the scene, then their Awake and OnEnable.
		/// </summary>
		public static void load_scene(string scene_name, IEnumerable<Type> component_types)
		{
			SceneManagement.SceneManager.ActiveSceneName = scene_name;
			List<GameObject> roots = new List<GameObject>();
			foreach (Type type in component_types)
				roots.Add(Resources.create_placeholder(type, type.Name, scene_name + "/" + type.Name));
			foreach (GameObject root in roots)
				root.enter_scene();
		}

		private static List<MonoBehaviour> live_behaviours()
		{
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject go in s_objects.ToArray())
			{
				if (!go.IsLive)
					continue;
				foreach (Component component in go.m_components)
				{
					if (component is MonoBehaviour behaviour)
						behaviours.Add(behaviour);
				}
			}
			return behaviours;
		}
		#endregion

		#region Registry
		internal static IEnumerable<GameObject> scene_objects()
		{
			return s_objects.ToArray();
		}

		internal static void register(GameObject go) { s_objects.Add(go); }
		internal static void unregister(GameObject go) { s_objects.Remove(go); }
		internal static void register(Coroutine coroutine) { s_coroutines.Add(coroutine); }
		internal static void unregister(Coroutine coroutine) { s_coroutines.Remove(coroutine); }
		internal static bool is_registered(Coroutine coroutine) { return s_coroutines.Contains(coroutine); }

		internal static void destroy_at_end_of_frame(Object obj)
		{
			if (!s_destroy_queue.Contains(obj))
				s_destroy_queue.Add(obj);
		}
		#endregion

		#region Messages
		private static readonly object NO_ARGUMENT = new object();

		/// <summary>Calls the method of that name (public or not, declared anywhere in the target's class chain), as Unity calls its messages; false if there is none.</summary>
		internal static bool send(object target, string method_name)
		{
			return invoke(target, method_name, NO_ARGUMENT, out _);
		}

		internal static bool send(object target, string method_name, object argument)
		{
			return invoke(target, method_name, argument, out _);
		}

		private static object call(object target, string method_name)
		{
			invoke(target, method_name, NO_ARGUMENT, out object result);
			return result;
		}

		private static bool invoke(object target, string method_name, object argument, out object result)
		{
			result = null;
			MethodInfo method = find_method(target.GetType(), method_name, argument == NO_ARGUMENT ? 0 : 1)
				?? (argument == NO_ARGUMENT ? null : find_method(target.GetType(), method_name, 0));
			if (method == null)
				return false;
			try
			{
				result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
			}
			catch (TargetInvocationException exception)
			{
				Debug.LogException(exception.InnerException ?? exception);
			}
			return true;
		}

		private static MethodInfo find_method(Type type, string method_name, int parameter_count)
		{
			if (s_methods.TryGetValue((type, method_name, parameter_count), out MethodInfo found))
				return found;
			for (Type current = type; current != null && found == null; current = current.BaseType)
			{
				foreach (MethodInfo method in current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == method_name && method.GetParameters().Length == parameter_count && !method.IsGenericMethodDefinition)
					{
						found = method;
						break;
					}
				}
			}
			s_methods[(type, method_name, parameter_count)] = found;
			return found;
		}
		#endregion
	}
}
