// Stand-in for Unity's animation types: Animation, AnimationClip, AnimationState, AnimationEvent, Animator and its state info, StateMachineBehaviour.
// The art is missing, so every clip is blank (length 0, no events) unless the game sets one: the components record what is played and report it back.
// An Animator whose controller's data is given (states, their clips' lengths and events, transitions) runs it frame by frame.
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

	/// <summary>
	/// An animator controller (Unity's AnimatorController asset, which the stand-in fills from JSON like the game's data assets): its states,
	/// the first being the default one, each with its clip's length and events and the transitions out of it: on a trigger, or at the end of
	/// the clip, where an integer parameter, if named, has that value. A blank controller has no states.
	/// </summary>
	public class RuntimeAnimatorController : ScriptableObject
	{
		public List<State> states = new List<State>();
		/// <summary>Where the data names one, the looping state that a state is left for once its clip is over and no transition is taken (a state that the controller does not list is blank: over at once).</summary>
		public string idle = "";
		/// <summary>The types of the controller's StateMachineBehaviours: each hears every state entered and left.</summary>
		public List<string> behaviours = new List<string>();
		/// <summary>The names of the controller's parameters (its triggers among them), which Animator.parameters reports.</summary>
		public List<string> parameters = new List<string>();

		[Serializable]
		public class State
		{
			public string name = "";
			public float length;
			public List<Event> events = new List<Event>();
			public List<Transition> transitions = new List<Transition>();
		}

		[Serializable]
		public class Event
		{
			public float time;
			public string functionName = "";
			public string stringParameter = "";
		}

		[Serializable]
		public class Transition
		{
			public string to = "";
			public string trigger = "";
			public string parameter = "";
			public int equals;
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
	}

	/// <summary>
	/// An Animator: it takes any state and parameter, records them and reports them back. Where its controller's data is given, it enters the
	/// controller's first state when enabled, and each frame runs the state's clip (a state that the controller does not list is blank: its clip
	/// is over at once), sends the clip's events to its object as they pass, takes the transitions, and leaves a state whose clip is over for the
	/// controller's idle state; the controller's behaviours hear each state entered and left.
	/// </summary>
	public sealed class Animator : Behaviour
	{
		private static readonly List<Animator> s_enabled = new List<Animator>();
		private readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
		private List<StateMachineBehaviour> m_behaviours;
		private readonly List<StateMachineBehaviour> m_blank_behaviours = new List<StateMachineBehaviour>();
		[SerializeField] private RuntimeAnimatorController m_Controller;
		private RuntimeAnimatorController.State m_state;
		private float m_state_time;
		private int m_state_hash;
		private float m_state_started_at = -1f;
		private bool m_in_state;

		/// <summary>The controller; given a new one, the Animator starts it over from its first state, as Unity does.</summary>
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set
			{
				leave_state();
				m_Controller = value;
				m_behaviours = null;
				if (s_enabled.Contains(this))
					enter_first_state();
			}
		}
		public AnimatorCullingMode cullingMode { get; set; }
		public float speed { get; set; } = 1f;
		public bool isInitialized { get { return gameObject != null && gameObject.activeInHierarchy; } }
		public AnimatorControllerParameter[] parameters
		{
			get { return m_Controller != null ? m_Controller.parameters.ConvertAll(x => new AnimatorControllerParameter { nameHash = StringToHash(x) }).ToArray() : new AnimatorControllerParameter[0]; }
		}

		/// <summary>The name's hash as Unity computes it (CRC-32 of its UTF-8 bytes), so that the hashes the scripts keep as constants name the same states.</summary>
		public static int StringToHash(string name)
		{
			unchecked
			{
				uint crc = 0xFFFFFFFF;
				foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
				{
					crc ^= b;
					for (int i = 0; i < 8; i++)
						crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
				}
				return (int)~crc;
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
			m_state = m_Controller != null ? m_Controller.states.Find(state => StringToHash(state.name) == stateNameHash) : null;
			m_state_time = m_state != null ? normalizedTime * m_state.length : 0f;
			m_in_state = true;
			foreach (StateMachineBehaviour behaviour in behaviours().ToArray())
				behaviour.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
		}

		public bool HasState(int layerIndex, int stateID)
		{
			return true;
		}

		/// <summary>The state last played or entered; a blank state has no length, so it is done (normalized time 1) once played.</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			float normalized_time = m_state != null && m_state.length > 0f ? m_state_time / m_state.length : m_state_started_at < 0f ? 0f : 1f;
			return new AnimatorStateInfo { fullPathHash = m_state_hash, shortNameHash = m_state_hash, normalizedTime = normalized_time };
		}

		/// <summary>The current state's clip, none for a blank state.</summary>
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			if (m_state == null)
				return new AnimatorClipInfo[0];
			AnimationEvent[] events = m_state.events.ConvertAll(x => new AnimationEvent { time = x.time, functionName = x.functionName, stringParameter = x.stringParameter }).ToArray();
			return new[] { new AnimatorClipInfo { clip = new AnimationClip { name = m_state.name, length = m_state.length, events = events } } };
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

		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { return m_parameters.TryGetValue(id, out object value) && value is int i ? i : 0; }

		/// <summary>
		/// Runs the current state's clip on by that time: the events it passes go to the object (SendMessage), then the first transition whose
		/// trigger is set (taking it) or whose clip is over, where its parameter matches; a state whose clip is over goes on to the idle state.
		/// </summary>
		public void Update(float deltaTime)
		{
			if (!m_in_state || m_Controller == null || m_state_started_at >= Time.time)
				return;
			float from = m_state_time;
			m_state_time += deltaTime;
			float length = m_state != null ? m_state.length : 0f;
			foreach (RuntimeAnimatorController.Event clip_event in m_state != null ? m_state.events.ToArray() : new RuntimeAnimatorController.Event[0])
			{
				if (clip_event.time >= from && clip_event.time < m_state_time)
					gameObject.SendMessage(clip_event.functionName, clip_event.stringParameter);
			}
			foreach (RuntimeAnimatorController.Transition transition in m_state != null ? m_state.transitions : new List<RuntimeAnimatorController.Transition>())
			{
				bool ready = transition.trigger.Length > 0 ? GetBool(transition.trigger) : m_state_time >= length;
				if (!ready || transition.parameter.Length > 0 && GetInteger(transition.parameter) != transition.equals)
					continue;
				if (transition.trigger.Length > 0)
					m_parameters[StringToHash(transition.trigger)] = false;
				transition_to(transition.to);
				return;
			}
			if (m_state_time >= length && m_Controller.idle.Length > 0 && m_state_hash != StringToHash(m_Controller.idle))
				transition_to(m_Controller.idle);
		}

		/// <summary>A transition takes the animator to that state: as in Unity, the behaviours hear the new state entered before the old one left.</summary>
		private void transition_to(string state_name)
		{
			AnimatorStateInfo left = new AnimatorStateInfo { fullPathHash = m_state_hash, shortNameHash = m_state_hash, normalizedTime = 1f };
			m_in_state = false;
			Play(state_name);
			foreach (StateMachineBehaviour behaviour in behaviours().ToArray())
				behaviour.OnStateExit(this, left, 0);
		}

		/// <summary>The enabled animators run each frame, after the scripts' Update and coroutines (see Engine.step).</summary>
		internal static void update_enabled(float deltaTime)
		{
			foreach (Animator animator in s_enabled.ToArray())
				animator.Update(deltaTime * animator.speed);
		}

		private void leave_state()
		{
			if (!m_in_state)
				return;
			m_in_state = false;
			AnimatorStateInfo info = new AnimatorStateInfo { fullPathHash = m_state_hash, shortNameHash = m_state_hash, normalizedTime = 1f };
			foreach (StateMachineBehaviour behaviour in behaviours().ToArray())
				behaviour.OnStateExit(this, info, 0);
		}

		private List<StateMachineBehaviour> behaviours()
		{
			if (m_behaviours == null)
			{
				m_behaviours = new List<StateMachineBehaviour>();
				foreach (string type_name in m_Controller != null ? m_Controller.behaviours : new List<string>())
					m_behaviours.Add((StateMachineBehaviour)ScriptableObject.CreateInstance(Resources.find_type(type_name)));
			}
			return m_behaviours;
		}

		private void OnEnable()
		{
			s_enabled.Add(this);
			enter_first_state();
		}

		private void enter_first_state()
		{
			if (m_Controller != null && m_Controller.states.Count > 0)
				Play(m_Controller.states[0].name);
		}

		private void OnDisable()
		{
			s_enabled.Remove(this);
			m_in_state = false;
		}
	}
}
