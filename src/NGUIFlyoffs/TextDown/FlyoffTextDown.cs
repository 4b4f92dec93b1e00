using UnityEngine;

public class FlyoffTextDown : FlyoffTextUp {
	/// <summary>
	/// Mirrors FlyoffTextUp.play but tests the opposite side. An end exactly level with the origin
	/// uses the shifted path in both classes.
	/// </summary>
	public override void play(Choreography.Options options) {
		// paths need to be calculated so they can be accessed
		if (m_path_default == null) {
			build_paths();
		}

		// override the data
		// change the end point depending on whether the text is going to fly them up or bring them back down
		// if the end is above origin + offset, use shifted paths that push the text back down
		if (options.BezierOptions.End != null && (options.BezierOptions.End as Transform).position.y >= options.ChoreographyOrigin.transform.position.y + options.ChoreographyOriginOffset.y) {
			m_bezier.Points = m_path_shifted;
		}
		else {
			m_bezier.Points = m_path_default;
		}

		base.play(options);
	}
}
