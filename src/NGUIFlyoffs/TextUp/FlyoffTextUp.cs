using UnityEngine;

public class FlyoffTextUp : FlyoffBase {
	protected Vector3[] m_path_default;
	protected Vector3[] m_path_shifted;

	public override void play(Choreography.Options options) {
		// paths need to be calculated so they can be accessed
		if (m_path_default == null) {
			build_paths();
		}

		// override the data
		// change the end point depending on whether the text is going to fly them up or bring them back down
		// if the end is below origin + offset, use shifted paths that push the text up
		if (options.BezierOptions.End != null && (options.BezierOptions.End as Transform).position.y <= options.ChoreographyOrigin.transform.position.y + options.ChoreographyOriginOffset.y) {
			m_bezier.Points = m_path_shifted;
		}
		else {
			m_bezier.Points = m_path_default;
		}

		base.play(options);
	}

	/// <summary>
	/// Runs once and copies the inspector points before Points is first overwritten. A rebuild
	/// after play would copy whichever path was last assigned.
	/// </summary>
	protected void build_paths() {
		// the default path is the inspector values
		// the shifted path moves the text down instead of up by negating the start and end offsets
		Vector3 shift = m_bezier.Points[0] - m_bezier.Points[m_bezier.Points.Length - 1];

		m_path_default = new Vector3[m_bezier.Points.Length];
		m_path_shifted = new Vector3[m_bezier.Points.Length];
		for (int i = 0; i < m_bezier.Points.Length; ++i) {
			m_path_default[i] = m_bezier.Points[i];
			m_path_shifted[i] = m_bezier.Points[i] + shift;
		}
	}
}
