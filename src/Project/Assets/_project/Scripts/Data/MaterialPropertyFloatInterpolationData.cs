/*
 * Holds serialized settings for animating one float material property from StartValue to EndValue
 * over Duration seconds, shaped by Curve. When run as a coroutine, interpolate_coroutine writes
 * the interpolated value each frame. Elapsed time only advances while the world is not paused, so
 * a pause freezes the animation mid-way.
 */
using UnityEngine;

[System.Serializable]
public class MaterialPropertyFloatInterpolationData
{
	[SerializeField] string m_property_name;
	[SerializeField] float m_start_value;
	[SerializeField] float m_end_value;
	[SerializeField] float m_duration;
	[SerializeField] AnimationCurve m_curve;

	public string PropertyName
	{
		get { return m_property_name; }
	}

	public float StartValue
	{
		get { return m_start_value; }
	}

	public float EndValue
	{
		get { return m_end_value; }
	}

	public float Duration
	{
		get { return m_duration; }
	}

	public AnimationCurve Curve
	{
		get { return m_curve; }
	}

	public System.Collections.IEnumerator interpolate_coroutine(Material target)
	{
		if (target == null)
		{
			yield break;
		}
		
		// A zero or negative duration would divide by zero below, so nothing is animated.
		if (Duration <= 0f)
		{
			yield break;
		}

		float time = 0f;
		float t = 0f;

		while (t < 1f)
		{
			if (!Main.IsWorldPaused)
			{
				// The material can be destroyed while the coroutine waits between frames.
				if (target == null)
				{
					yield break;
				}
				
				target.SetFloat(PropertyName, Mathf.Lerp(StartValue, EndValue, Curve.Evaluate(t)));
			
				time += Time.deltaTime;
				t = time / Duration;
			}

			yield return null;
		}

		// The last sample in the loop uses a t from before it reached 1, so this sets the exact
		// end value of the curve.
		if (target != null)
		{
			target.SetFloat(PropertyName, Mathf.Lerp(StartValue, EndValue, Curve.Evaluate(1f)));
		}
	}
}
