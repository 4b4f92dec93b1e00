// Stand-in for Unity's animation types: Animation, AnimationClip, AnimationState, AnimationEvent, Animator and its state info, StateMachineBehaviour.
// The art is missing, so every clip is blank (length 0, no events) unless the game sets one: the components record what is played and report it back.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1
	}

	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0,
		CullUpdateTransforms = 1,
		CullCompletely = 2
	}

	public sealed class AnimationEvent
	{
		[SerializeField] private string m_function_name = "";
		[SerializeField] private string m_string_parameter = "";
		[SerializeField] private float m_time;

		public string functionName { get { return m_function_name; } set { m_function_name = value; } }
		public string stringParameter { get { return m_string_parameter; } set { m_string_parameter = value; } }
		public float time { get { return m_time; } set { m_time = value; } }
	}

	/// <summary>A clip: blank art, but the prefab's data may give its length and the events it calls (on the Animation's object) as it plays.</summary>
	public sealed class AnimationClip : Object
	{
		[SerializeField] private float m_length;
		[SerializeField] private AnimationEvent[] m_events = new AnimationEvent[0];

		public float length { get { return m_length; } set { m_length = value; } }
		public AnimationEvent[] events { get { return m_events; } set { m_events = value; } }
	}

	public sealed class AnimationState
	{
		private float m_time;
		private float m_started_at = -1f;
		private float m_events_until = -1f;

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
		}

		public AnimationClip clip { get; private set; }
		public string name { get; private set; }
		public bool enabled { get; set; }
		public int layer { get; set; }
		public float speed { get; set; } = 1f;
		public AnimationBlendMode blendMode { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip.length; } }

		/// <summary>The play time: it runs with the game's time while the state plays; set, it jumps (the events it passes over are not called).</summary>
		public float time
		{
			get { return m_started_at < 0f ? m_time : m_time + (Time.time - m_started_at) * speed; }
			set { m_time = value; m_started_at = m_started_at < 0f ? -1f : Time.time; m_events_until = value; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : (m_started_at < 0f ? 0f : 1f); }
			set { time = value * length; }
		}

		/// <summary>The events of the clip between the time last asked and now, in order; they are not given again.</summary>
		internal List<AnimationEvent> take_events()
		{
			float now = time;
			List<AnimationEvent> due = new List<AnimationEvent>();
			foreach (AnimationEvent animation_event in clip.events)
			{
				if (m_started_at >= 0f && animation_event.time > m_events_until && animation_event.time <= now)
					due.Add(animation_event);
			}
			m_events_until = Math.Max(m_events_until, now);
			return due;
		}

		internal bool IsPlaying
		{
			get { return m_started_at >= 0f && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever || time < length); }
		}

		internal void play()
		{
			enabled = true;
			m_time = 0f;
			m_started_at = Time.time;
			m_events_until = -1f;
		}

		internal void stop()
		{
			enabled = false;
			m_time = 0f;
			m_started_at = -1f;
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		private static readonly List<Animation> s_playing = new List<Animation>();
		private readonly List<AnimationState> m_states = new List<AnimationState>();
		[SerializeField] private AnimationClip m_clip;
		/// <summary>The clips added to the component (Unity's list of Animations), which the game plays by name.</summary>
		[SerializeField] private AnimationClip[] m_clips = new AnimationClip[0];

		/// <summary>The default clip: a blank one named after the object until the game sets one.</summary>
		public AnimationClip clip
		{
			get
			{
				if (m_clip == null)
					m_clip = new AnimationClip { name = name };
				return m_clip;
			}
			set { m_clip = value; }
		}

		public WrapMode wrapMode { get; set; }

		public bool isPlaying
		{
			get { return m_states.Exists(state => state.IsPlaying); }
		}

		/// <summary>The state of that name: of the default clip or of a clip of the component's list; a blank clip's state where the (missing) art would have had one.</summary>
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state = m_states.Find(existing => existing.name == name);
				if (state == null)
				{
					AnimationClip listed = Array.Find(m_clips, existing => existing != null && existing.name == name);
					state = new AnimationState(listed ?? (name == clip.name ? clip : new AnimationClip { name = name }), name) { wrapMode = wrapMode };
					m_states.Add(state);
				}
				return state;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			m_states.RemoveAll(state => state.name == newName);
			m_states.Add(new AnimationState(clip, newName) { wrapMode = wrapMode });
		}

		public bool Play()
		{
			return Play(clip.name);
		}

		public bool Play(string animation)
		{
			foreach (AnimationState state in m_states)
				state.stop();
			this[animation].play();
			if (!s_playing.Contains(this))
				s_playing.Add(this);
			return true;
		}

		/// <summary>A frame of the engine: the playing clips' events that came due are sent to the Animation's object.</summary>
		internal static void advance()
		{
			foreach (Animation animation in s_playing.ToArray())
			{
				if (animation == null || !animation.isActiveAndEnabled)
				{
					s_playing.Remove(animation);
					continue;
				}
				foreach (AnimationState state in animation.m_states.ToArray())
				{
					foreach (AnimationEvent animation_event in state.take_events())
						animation.gameObject.SendMessage(animation_event.functionName, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		public void CrossFade(string animation)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		public AnimationState CrossFadeQueued(string animation, float fadeLength)
		{
			if (!isPlaying)
				Play(animation);
			return this[animation];
		}

		public void Stop()
		{
			foreach (AnimationState state in m_states)
				state.stop();
		}

		public void Rewind()
		{
			foreach (AnimationState state in m_states)
				state.time = 0f;
		}

		public void Rewind(string name)
		{
			this[name].time = 0f;
		}

		/// <summary>Samples the clips at their current time: nothing to pose, the art is missing.</summary>
		public void Sample()
		{
		}

		public IEnumerator GetEnumerator()
		{
			if (m_states.Count == 0)
				_ = this[clip.name];
			return m_states.ToArray().GetEnumerator();
		}
	}

	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; internal set; }
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
	}

	public sealed class AnimatorControllerParameter
	{
		public int nameHash { get; internal set; }
	}

	public class RuntimeAnimatorController : Object
	{
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
	}

	/// <summary>
	/// An Animator with a blank controller: it takes any state and parameter, records them and reports them back. A state played is
	/// entered at once and, its clip being blank, left on the next frame for the controller's looping idle state (m_idle_state, where
	/// the prefab's data names one); the controller's behaviours (the types that the data names in m_behaviour_types) hear both, and
	/// its entry state (m_entry_state) is played whenever the Animator is enabled.
	/// </summary>
	public sealed class Animator : Behaviour
	{
		private static readonly List<Animator> s_in_state = new List<Animator>();
		[SerializeField] private string m_entry_state;
		[SerializeField] private string m_idle_state;
		[SerializeField] private string[] m_behaviour_types;
		private readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
		private List<StateMachineBehaviour> m_behaviours;
		private readonly List<StateMachineBehaviour> m_blank_behaviours = new List<StateMachineBehaviour>();
		private int m_state_hash;
		private float m_state_started_at = -1f;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public float speed { get; set; } = 1f;
		public bool isInitialized { get { return gameObject != null && gameObject.activeInHierarchy; } }
		public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }

		public static int StringToHash(string name)
		{
			unchecked
			{
				uint hash = 2166136261;
				foreach (char c in name)
					hash = (hash ^ c) * 16777619;
				return (int)hash;
			}
		}

		public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
		public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			leave_state();
			m_state_hash = stateNameHash;
			m_state_started_at = Time.time;
			s_in_state.Add(this);
			foreach (StateMachineBehaviour behaviour in behaviours().ToArray())
				behaviour.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
		}

		/// <summary>A frame of the engine: the states entered in an earlier frame are left for the idle state (their blank clips are over).</summary>
		internal static void advance()
		{
			foreach (Animator animator in s_in_state.ToArray())
			{
				bool is_idle = !string.IsNullOrEmpty(animator.m_idle_state) && animator.m_state_hash == StringToHash(animator.m_idle_state);
				if (animator.m_state_started_at >= Time.time || is_idle)
					continue;
				animator.leave_state();
				if (!string.IsNullOrEmpty(animator.m_idle_state))
					animator.Play(animator.m_idle_state);
			}
		}

		private void leave_state()
		{
			if (!s_in_state.Remove(this))
				return;
			AnimatorStateInfo info = new AnimatorStateInfo { fullPathHash = m_state_hash, shortNameHash = m_state_hash, normalizedTime = 1f };
			foreach (StateMachineBehaviour behaviour in behaviours().ToArray())
				behaviour.OnStateExit(this, info, 0);
		}

		private List<StateMachineBehaviour> behaviours()
		{
			if (m_behaviours == null)
			{
				m_behaviours = new List<StateMachineBehaviour>();
				foreach (string type_name in m_behaviour_types ?? new string[0])
					m_behaviours.Add((StateMachineBehaviour)ScriptableObject.CreateInstance(Resources.find_type(type_name)));
			}
			return m_behaviours;
		}

		private void OnEnable()
		{
			if (!string.IsNullOrEmpty(m_entry_state))
				Play(m_entry_state);
		}

		private void OnDisable()
		{
			s_in_state.Remove(this);
		}

		public bool HasState(int layerIndex, int stateID)
		{
			return true;
		}

		/// <summary>The state last played; a blank state has no length, so it is done (normalized time 1) once played.</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { fullPathHash = m_state_hash, shortNameHash = m_state_hash, normalizedTime = m_state_started_at < 0f ? 0f : 1f };
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			return new AnimatorClipInfo[0];
		}

		/// <summary>The controller's behaviour of that type; the blank controller holds one of each other type the scripts ask for (which hears no state).</summary>
		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			T behaviour = (behaviours().Find(existing => existing is T) ?? m_blank_behaviours.Find(existing => existing is T)) as T;
			if (behaviour == null)
			{
				behaviour = ScriptableObject.CreateInstance<T>();
				m_blank_behaviours.Add(behaviour);
			}
			return behaviour;
		}

		public void SetBool(string name, bool value) { m_parameters[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { m_parameters[id] = value; }
		public void SetFloat(string name, float value) { m_parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { m_parameters[id] = value; }
		public void SetInteger(string name, int value) { m_parameters[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { m_parameters[id] = value; }
		public void SetTrigger(string name) { m_parameters[StringToHash(name)] = true; }
		public void SetTrigger(int id) { m_parameters[id] = true; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return m_parameters.TryGetValue(id, out object value) && value is bool b && b; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { return m_parameters.TryGetValue(id, out object value) && value is float f ? f : 0f; }

		/// <summary>Evaluates the controller now: a blank controller has nothing to pose.</summary>
		public void Update(float deltaTime)
		{
		}
	}
}
