using UnityEngine;

/// <summary>
/// Base of the game's scene-wide managers: one instance of T, reached through the static Instance.
/// The instance is the one that registered itself (subclasses set Instance = this in Awake), else the one in the scene,
/// else one made from T's prefab in Resources (named after the type) and put into the scene.
/// </summary>
public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	#region Fields
	private static T s_instance;
	private static bool s_is_creating;
	#endregion

	#region Properties
	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = Object.FindObjectOfType(typeof(T)) as T;
				if (s_instance == null && !s_is_creating)
				{
					s_instance = create_instance();
				}
			}
			return s_instance;
		}
		protected set
		{
			s_instance = value;
		}
	}
	#endregion

	#region Private
	private static T create_instance()
	{
		T prefab = Resources.Load<T>(typeof(T).Name);
		if (prefab == null)
		{
			Debug.LogError("MonoBehaviourSingleton - no prefab named " + typeof(T).Name + " in Resources");
			return null;
		}

		s_is_creating = true;
		T instance;
		try
		{
			instance = Object.Instantiate(prefab);
		}
		finally
		{
			s_is_creating = false;
		}
		instance.name = typeof(T).Name;
		Object.DontDestroyOnLoad(instance.gameObject);

		// Its Awake may already have registered it; the one that registered wins.
		return s_instance != null ? s_instance : instance;
	}
	#endregion
}
