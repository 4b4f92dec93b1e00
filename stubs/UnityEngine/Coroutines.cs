// Stand-in for Unity's coroutines and yield instructions: Coroutine, WaitForSeconds, WaitForSecondsRealtime, WaitUntil, WaitWhile, WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// The stub gives this no special handling: a coroutine that yields it resumes in the next
	/// frame's coroutine phase, as after a null yield, whereas Unity resumes it after the next
	/// physics step.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private readonly float m_until;

		public WaitForSecondsRealtime(float time)
		{
			// In this stub, realtimeSinceStartup returns Time.time, so the wait runs on the
			// simulated game clock, whereas Unity measures it in real seconds that are independent
			// of timeScale.
			m_until = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_predicate = predicate;
		}

		public override bool keepWaiting { get { return !m_predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> m_predicate;

		public WaitWhile(Func<bool> predicate)
		{
			m_predicate = predicate;
		}

		public override bool keepWaiting { get { return m_predicate(); } }
	}

	/// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside it) and what its top one waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		private readonly MonoBehaviour m_owner;
		private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		private int m_resume_frame;
		private float m_resume_time = -1f;
		private bool m_end_of_frame;
		private CustomYieldInstruction m_custom;
		private Coroutine m_child;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			Routine = routine;
			m_stack.Push(routine);
		}

		internal IEnumerator Routine { get; private set; }
		internal bool IsDone { get; private set; }

		internal void stop()
		{
			if (IsDone)
				return;
			IsDone = true;
			m_owner.m_coroutines.Remove(this);
			Engine.unregister(this);
		}

		/// <summary>Called each frame by the engine, in the coroutine phase (end_of_frame false) and at the end of the frame.</summary>
		internal void tick(bool end_of_frame)
		{
			if (IsDone || end_of_frame != m_end_of_frame || Time.frameCount < m_resume_frame)
				return;
			if (m_resume_time >= 0f && Time.time < m_resume_time)
				return;
			if (m_custom != null && m_custom.keepWaiting)
				return;
			if (m_child != null && !m_child.IsDone)
				return;
			advance();
		}

		internal void advance()
		{
			m_resume_time = -1f;
			m_end_of_frame = false;
			m_custom = null;
			m_child = null;
			while (!IsDone)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
					stop();
					return;
				}
				if (!more)
				{
					m_stack.Pop();
					if (m_stack.Count == 0)
						stop();
					continue;
				}
				object current = top.Current;
				m_resume_frame = Time.frameCount + 1;
				if (current is WaitForSeconds wait)
					m_resume_time = Time.time + wait.m_seconds;
				else if (current is WaitForEndOfFrame)
				{
					m_end_of_frame = true;
					m_resume_frame = Engine.InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
				}
				else if (current is CustomYieldInstruction custom)
					m_custom = custom;
				else if (current is Coroutine child)
					m_child = child;
				else if (current is IEnumerator nested)
				{
					m_stack.Push(nested);
					continue;
				}
				if (!Engine.is_registered(this))
					Engine.register(this);
				return;
			}
		}
	}
}
