using UnityEngine;

/// <summary>
/// Math for paths across the board.
/// </summary>
public static class MathHelperTacticz
{
	/// <summary>
	/// Evaluates a path through the points at progress t (0 to 1, clamped), each span between two points taking an
	/// equal share of t. The path runs straight from the first point to the middle of the first span, turns around each
	/// inner point on a quadratic Bezier curve from the middle of the span before it to the middle of the span after it,
	/// and runs straight from the middle of the last span to the last point.
	/// </summary>
	/// <returns>The index of the point whose part of the path holds t (the tile the path is in).</returns>
	public static int bezier_evaluate(Vector3[] points, float t, out Vector3 position, out Vector3 direction)
	{
		position = Vector3.zero;
		direction = Vector3.forward;

		if (points == null || points.Length == 0)
		{
			return 0;
		}

		int last = points.Length - 1;
		if (last == 0)
		{
			position = points[0];
			return 0;
		}

		float s = Mathf.Clamp01(t) * last;
		int segment = Mathf.Clamp(Mathf.FloorToInt(s + 0.5f), 0, last);

		if (segment == 0)
		{
			Vector3 middle = (points[0] + points[1]) * 0.5f;
			position = Vector3.Lerp(points[0], middle, s / 0.5f);
			set_direction(points[1] - points[0], ref direction);
		}
		else if (segment == last)
		{
			Vector3 middle = (points[last - 1] + points[last]) * 0.5f;
			position = Vector3.Lerp(middle, points[last], (s - (last - 0.5f)) / 0.5f);
			set_direction(points[last] - points[last - 1], ref direction);
		}
		else
		{
			Vector3 start = (points[segment - 1] + points[segment]) * 0.5f;
			Vector3 control = points[segment];
			Vector3 end = (points[segment] + points[segment + 1]) * 0.5f;
			float u = Mathf.Clamp01(s - (segment - 0.5f));
			float v = 1f - u;

			position = (v * v) * start + (2f * u * v) * control + (u * u) * end;

			Vector3 tangent = (2f * v) * (control - start) + (2f * u) * (end - control);
			if (tangent.sqrMagnitude <= MIN_SQR_LENGTH)
			{
				tangent = end - start;
			}
			set_direction(tangent, ref direction);
		}

		return segment;
	}

	private const float MIN_SQR_LENGTH = 1E-10f;

	private static void set_direction(Vector3 tangent, ref Vector3 direction)
	{
		if (tangent.sqrMagnitude > MIN_SQR_LENGTH)
		{
			direction = tangent.normalized;
		}
	}
}
