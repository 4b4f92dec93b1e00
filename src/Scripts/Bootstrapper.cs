/*
 * Removes itself in the Main scene; in a scene whose name contains ArtSandbox it first sets the
 * static IsSandbox flag, and elsewhere it stays.
 */
using UnityEngine.SceneManagement;

public class Bootstrapper : UnityEngine.MonoBehaviour
{
	private const string SCENE_NAME_ART_SANDBOX = "ArtSandbox";
	private const string SCENE_NAME_MAIN = "Main";

	public static bool IsSandbox { get; private set; }

	void Awake()
	{
		string scene_name = SceneManager.GetActiveScene().name;

		if (scene_name == SCENE_NAME_MAIN)
		{
			GameHelper.destroy_component(this);
		}
		else if (scene_name.Contains(SCENE_NAME_ART_SANDBOX))
		{
			IsSandbox = true;

			GameHelper.destroy_component(this);
		}
	}
}
