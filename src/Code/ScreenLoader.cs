using System;

/// <summary>
/// A screen waiting in ScreenManager's preload queue; load() starts loading it and gives the result to yield on.
/// </summary>
public abstract class ScreenLoader
{
	public abstract AsyncResult load();
}

/// <summary>
/// Loads screen T through ScreenManager.get_async, calling back with it once it is instantiated.
/// </summary>
public class ScreenLoader<T> : ScreenLoader where T : ScreenBase
{
	#region Fields
	private readonly Action<T> m_callback;
	#endregion

	#region Constructors
	public ScreenLoader(Action<T> callback)
	{
		m_callback = callback;
	}
	#endregion

	#region Public
	public override AsyncResult load()
	{
		return MonoBehaviourSingleton<ScreenManager>.Instance.get_async<T>(m_callback);
	}
	#endregion
}
