using System;

/// <summary>
/// Plain (non-MonoBehaviour) singleton: the one instance of T, made on first use.
/// </summary>
public abstract class Singleton<T> where T : class
{
	#region Fields
	private static T s_instance;
	private static readonly object s_lock = new object();
	#endregion

	#region Properties
	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				lock (s_lock)
				{
					if (s_instance == null)
					{
						s_instance = (T)Activator.CreateInstance(typeof(T), true);
					}
				}
			}
			return s_instance;
		}
	}
	#endregion

	#region Constructors
	protected Singleton()
	{
	}
	#endregion
}
