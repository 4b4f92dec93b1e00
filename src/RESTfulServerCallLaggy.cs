/*
 * Delays response handling to simulate lag. send records Time.time, and each response waits in a
 * coroutine until Latency seconds have passed since the latest send. Only then does the parent
 * class's normal processing run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RESTfulServerCallLaggy : RESTfulServerCall
{
	public static float Latency { get; set; }

	private const string FAKE_LAG_COROUTINE = "fake_lag_coroutine";

	private double m_send_time;

	public RESTfulServerCallLaggy(RESTfulActionType action, Dictionary<string, object> additional_data = null) : base(action, additional_data)
	{
	}

	public override void send()
	{
		base.send();
		m_send_time = Time.time;
	}

	protected override void process_server_response(Dictionary<string, object> server_response)
	{
		CoroutineManager.Instance.start_coroutine(this, FAKE_LAG_COROUTINE, fake_lag_coroutine(server_response));
	}

	private IEnumerator fake_lag_coroutine(Dictionary<string, object> server_response)
	{
		while(Time.time < m_send_time + Latency)
		{
			// A cancel during the wait ends the coroutine without calling the parent processing at
			// all.
			if (IsCancelled)
			{
				yield break;
			}

			yield return null;
		}

		base.process_server_response(server_response);
	}
}
