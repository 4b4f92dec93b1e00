/*
 * activate creates an object with this component, which survives scene loads, deactivates every
 * other GameObject found, then at frame ends deletes the save data and all PlayerPrefs and quits.
 */
using System.Collections;

using UnityEngine;

public class DebugDataWipe : MonoBehaviour
{
	public static void activate()
	{
		new GameObject().AddComponent<DebugDataWipe>();
	}

	IEnumerator data_wipe_coroutine()
	{
		GameObject[] all_objects = FindObjectsOfType(typeof(GameObject)) as GameObject[];

		foreach (GameObject cur_object in all_objects)
		{
			if (cur_object != gameObject)
			{
				cur_object.SetActive(false);
			}
		}

		yield return GameHelper.WAIT_FOR_END_OF_FRAME;

		SaveSystem.delete_all("TacticzSave");
		PlayerPrefs.DeleteAll();

		yield return GameHelper.WAIT_FOR_END_OF_FRAME;

		Application.Quit();
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);

		StartCoroutine(data_wipe_coroutine());
	}
}
