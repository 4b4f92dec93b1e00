/// <summary>
/// The art sandbox scene's root (the scene Bootstrapper recognises by its name): it owns the UnitManager that the
/// world objects of the sandbox create and despawn their units with, in place of a battle's.
/// </summary>
public class ArtSandbox : MonoBehaviourSingleton<ArtSandbox>
{
	#region Properties
	/// <summary>
	/// Whether the sandbox's UnitManager is ready.
	/// </summary>
	public static bool IsInitialized { get; private set; }

	public UnitManager UnitManager { get; private set; }
	#endregion

	#region Lifetime Events
	private void Awake()
	{
		Instance = this;

		UnitManager = new UnitManager();
		UnitManager.setup();

		IsInitialized = true;
	}

	private void OnDestroy()
	{
		IsInitialized = false;

		if (UnitManager != null)
		{
			UnitManager.shutdown();
			UnitManager = null;
		}
	}
	#endregion
}
