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
		public string functionName { get; set; } = "";
		public string stringParameter { get; set; } = "";
		public float time { get; set; }
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public sealed class AnimationState
	{
		private float m_time;
		private float m_started_at = -1f;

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

		/// <summary>The play time: it runs with the game's time while the state plays.</summary>
		public float time
		{
			get { return m_started_at < 0f ? m_time : m_time + (Time.time - m_started_at) * speed; }
			set { m_time = value; m_started_at = m_started_at < 0f ? -1f : Time.time; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : (m_started_at < 0f ? 0f : 1f); }
			set { time = value * length; }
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
		private readonly List<AnimationState> m_states = new List<AnimationState>();
		private AnimationClip m_clip;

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

		/// <summary>The state of that name; a blank clip's state where the (missing) art would have had one.</summary>
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state = m_states.Find(existing => existing.name == name);
				if (state == null)
				{
					state = new AnimationState(name == clip.name ? clip : new AnimationClip { name = name }, name) { wrapMode = wrapMode };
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
			return true;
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
	/// An Animator: it takes any state and parameter, records them and reports them back; where its controller has states, it enters the default
	/// one when enabled, and each frame runs the state's clip, sends the clip's events to its object as they pass and takes the transitions.
	/// </summary>
	public sealed class Animator : Behaviour
	{
		private static readonly List<Animator> s_enabled = new List<Animator>();
		private readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
		private readonly List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();
		[SerializeField] private RuntimeAnimatorController m_Controller;
		private RuntimeAnimatorController.State m_state;
		private float m_state_time;
		private int m_state_hash;
		private float m_state_started_at = -1f;

		public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
		public AnimatorCullingMode cullingMode { get; set; }
		public float speed { get; set; } = 1f;
		public bool isInitialized { get { return gameObject != null && gameObject.activeInHierarchy; } }
		public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }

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
			m_state_hash = stateNameHash;
			m_state_started_at = Time.time;
			m_state = m_Controller != null ? m_Controller.states.Find(state => StringToHash(state.name) == stateNameHash) : null;
			m_state_time = m_state != null ? normalizedTime * m_state.length : 0f;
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

		/// <summary>The controller's behaviour of that type; the blank controller holds one of each type the scripts ask for.</summary>
		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			T behaviour = m_behaviours.Find(existing => existing is T) as T;
			if (behaviour == null)
			{
				behaviour = ScriptableObject.CreateInstance<T>();
				m_behaviours.Add(behaviour);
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

		/// <summary>Runs the current state's clip on by that time: the events it passes go to the object (SendMessage), then the first transition whose trigger is set (taking it) or whose clip has ended, where its parameter matches.</summary>
		public void Update(float deltaTime)
		{
			if (m_state == null)
				return;
			float from = m_state_time;
			m_state_time += deltaTime;
			foreach (RuntimeAnimatorController.Event clip_event in m_state.events.ToArray())
			{
				if (clip_event.time >= from && clip_event.time < m_state_time)
					gameObject.SendMessage(clip_event.functionName, clip_event.stringParameter);
			}
			foreach (RuntimeAnimatorController.Transition transition in m_state.transitions)
			{
				bool ready = transition.trigger.Length > 0 ? GetBool(transition.trigger) : m_state_time >= m_state.length;
				if (!ready || transition.parameter.Length > 0 && GetInteger(transition.parameter) != transition.equals)
					continue;
				if (transition.trigger.Length > 0)
					m_parameters[StringToHash(transition.trigger)] = false;
				Play(transition.to);
				return;
			}
		}

		/// <summary>The enabled animators run each frame, after the scripts' Update and coroutines (see Engine.step).</summary>
		internal static void update_enabled(float deltaTime)
		{
			foreach (Animator animator in s_enabled.ToArray())
				animator.Update(deltaTime * animator.speed);
		}

		private void OnEnable()
		{
			s_enabled.Add(this);
			if (m_Controller != null && m_Controller.states.Count > 0)
				Play(m_Controller.states[0].name);
		}

		private void OnDisable()
		{
			s_enabled.Remove(this);
		}
	}
}
