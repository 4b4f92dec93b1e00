// Stand-in machinery (no plugin type): the hidden GameObject whose Update delivers what the stand-in services answer on a later frame, like BestHTTP's HTTPUpdateDelegator.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

internal sealed class StandInPump : MonoBehaviour
{
	private struct Delivery
	{
		public float m_sent_time;
		public float m_due_time;
		public Action m_action;
	}

	private static StandInPump s_pump;
	private static int s_run;
	private static readonly List<Delivery> s_deliveries = new List<Delivery>();

	/// <summary>Runs the action in a later frame than this one, and no sooner than delay_seconds of simulated time from now.</summary>
	internal static void later(Action action, float delay_seconds = 0f)
	{
		ensure();
		s_deliveries.Add(new Delivery { m_sent_time = Time.time, m_due_time = Time.time + delay_seconds, m_action = action });
	}

	/// <summary>Counts the runs of the engine (a new one after each Engine.reset) for those that must not carry answers from one run into the next.</summary>
	internal static int Run
	{
		get
		{
			ensure();
			return s_run;
		}
	}

	/// <summary>
	/// Creates the pump where the scene has none. A pump that is gone went with Engine.reset (a new start of the program):
	/// what it still held belonged to that run and is dropped.
	/// </summary>
	private static void ensure()
	{
		if (s_pump != null)
			return;
		s_deliveries.Clear();
		s_run++;
		GameObject game_object = new GameObject("StandInPump");
		Object.DontDestroyOnLoad(game_object);
		s_pump = game_object.AddComponent<StandInPump>();
	}

	private void Update()
	{
		if (s_pump != this)
			return;
		float now = Time.time;
		List<Action> due = new List<Action>();
		for (int i = 0; i < s_deliveries.Count; i++)
		{
			Delivery delivery = s_deliveries[i];
			if (delivery.m_sent_time < now && delivery.m_due_time <= now)
			{
				due.Add(delivery.m_action);
				s_deliveries.RemoveAt(i--);
			}
		}
		foreach (Action action in due)
		{
			try
			{
				action();
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}
	}
}
