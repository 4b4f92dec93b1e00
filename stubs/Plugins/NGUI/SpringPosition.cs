// Stand-in for NGUI's SpringPosition: springs its object's local position toward a target over simulated time (UITable's smooth layout).
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null)
			sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Transform t = transform;
		t.localPosition = NGUIMath.SpringLerp(t.localPosition, target, strength, Time.unscaledDeltaTime);
		if ((t.localPosition - target).sqrMagnitude < 0.01f)
		{
			t.localPosition = target;
			enabled = false;
		}
	}
}
