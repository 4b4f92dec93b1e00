using System;
using UnityEngine;

/// <summary>
/// The result of an asset or screen that loads over several frames. A coroutine can yield on it (it keeps waiting
/// until IsDone); a callback given when it was made is called with the asset once it completes.
/// </summary>
public abstract class AsyncResult : CustomYieldInstruction
{
	#region Properties
	public bool IsDone { get; protected set; }

	/// <summary>Done without an asset: what was asked for could not be loaded.</summary>
	public bool IsFailed { get; protected set; }

	public override bool keepWaiting
	{
		get { return !IsDone; }
	}
	#endregion
}

/// <summary>
/// An AsyncResult carrying the loaded asset of type T.
/// </summary>
public class AsyncResult<T> : AsyncResult
{
	#region Fields
	private Action<T> m_callback;
	#endregion

	#region Constructors
	protected AsyncResult(Action<T> callback)
	{
		m_callback = callback;
	}
	#endregion

	#region Properties
	public T Asset { get; private set; }
	#endregion

	#region Statics
	/// <summary>A result for an asset that is already there: done at once, the callback called now.</summary>
	public static AsyncResult<T> cached(T asset, Action<T> callback = null)
	{
		AsyncResult<T> result = new AsyncResult<T>(callback);
		result.complete(asset);
		return result;
	}

	/// <summary>A result for something that cannot be loaded: done, failed, without an asset.</summary>
	public static AsyncResult<T> failure()
	{
		AsyncResult<T> result = new AsyncResult<T>(null);
		result.fail();
		return result;
	}

	/// <summary>A result still to come: complete() finishes it and calls the callback.</summary>
	public static AsyncResult<T> pending(Action<T> callback = null)
	{
		return new AsyncResult<T>(callback);
	}
	#endregion

	#region Public
	public void complete(T asset)
	{
		if (IsDone)
		{
			return;
		}

		Asset = asset;
		IsFailed = asset == null;
		IsDone = true;

		Action<T> callback = m_callback;
		m_callback = null;
		if (callback != null)
		{
			callback(asset);
		}
	}

	/// <summary>Calls the callback with the asset once this completes, or now when it is done already.</summary>
	public void add_callback(Action<T> callback)
	{
		if (!IsDone)
		{
			m_callback += callback;
		}
		else if (callback != null)
		{
			callback(Asset);
		}
	}

	/// <summary>
	/// Takes over the state of the load this result waits on: when that one has already failed (it will never call
	/// back), this one fails too, so whoever waits on this one is not left waiting.
	/// </summary>
	public void copy_result_data_from(AsyncResult<T> other)
	{
		if (other == null || IsDone || !other.IsDone || !other.IsFailed)
		{
			return;
		}
		fail();
	}
	#endregion

	#region Private
	private void fail()
	{
		complete(default(T));
		IsFailed = true;
	}
	#endregion
}
