/*
 * Moves a point along a list of Vector3 points over a duration, in linear, uniform-speed linear,
 * or midpoint-Bezier form. Callers feed elapsed time to update(), which turns accumulated time
 * into a 0..1 RawT, evaluates the path, and then sets IsComplete or wraps time according to the
 * WrapMode. set_points caches the total polyline length that the uniform mode uses.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathBaseSimple
{
	private PathType m_path_type = PathType.Linear;
	private WrapMode m_wrap_mode = WrapMode.Once;
	private float m_duration = 1.0f;

	/// <summary>
	/// This is the total length of all segments. It is recomputed only in set_points, so changing
	/// Points directly leaves it out of date.
	/// </summary>
	private float m_distance;
	private float m_current_time;
	/// <summary>
	/// When set, RawT runs backwards from 1 to 0; this is toggled by PingPong wrapping.
	/// </summary>
	private bool m_is_pinging;

	/// <summary>
	/// Points stays null until init or set_points is called, so evaluation returns Vector3.zero
	/// until then.
	/// </summary>
	public PathBaseSimple( PathType path_type, WrapMode wrap_mode=WrapMode.Once )
	{
		m_path_type = path_type;
		m_wrap_mode = wrap_mode;
	}

#region PROPERTIES
	public List<Vector3> Points{ get; set; }
	public float RawT{ get; private set; }
	public bool IsComplete{ get; private set; }
#endregion

#region API
	/// <summary>
	/// This resets the time but not the ping-pong direction.
	/// </summary>
	public Vector3 init( List<Vector3> points, float duration, PathType path_type, WrapMode wrap_mode=WrapMode.Once )
	{
		m_path_type = path_type;
		m_wrap_mode = wrap_mode;
		m_current_time = 0.0f;

		return( set_points( points, duration ) );
	}

	public Vector3 set_points( List<Vector3> points, float duration )
	{
		m_duration = duration;
		Points = points;

		m_distance = 0.0f;
		// For example, the points (0,0,0), (3,0,0) and (3,4,0) give a distance of 3 + 4 = 7.
		for( int i=0; i<(points.Count-1); ++i )
		{
			m_distance += Vector3.Distance( points[ i ], points[ i+1 ] );
		}

		return( update( 0.0f ) );
	}

	public Vector3 set_time( float time )
	{
		m_current_time = time;

		// A zero-length update re-evaluates at the new time and also runs the completion and wrap
		// check.
		return( update( 0.0f ) );
	}

	public Vector3 reset_to_beginning()
	{
		m_current_time = 0.0f;
		// This evaluates directly, so RawT and IsComplete keep their old values.
		return( evaluate( 0.0f ) );
	}

	public Vector3 update( float delta_time )
	{
		m_current_time += delta_time;
		// For example, a duration of 2 and 0.5 accumulated seconds give a RawT of 0.25; time past
		// the duration clamps to 1.
		RawT = Mathf.Clamp01( m_current_time / m_duration );

		if( m_is_pinging )
		{
			RawT = 1.0f - RawT;
		}

		Vector3 value = evaluate( RawT );

		check_for_complete();

		return( value );
	}
#endregion

#region EVALUATION
	private Vector3 evaluate( float raw_t )
	{
		if( Points == null || Points.Count == 0 ){ return( Vector3.zero ); }
		if( Points.Count == 1 ){ return( Points[ 0 ] ); }

		if( m_path_type == PathType.Bezier )
		{
			return( evaluate_bezier( raw_t ) );
		}
		else if( m_path_type == PathType.Linear )
		{
			return( evaluate_linear( raw_t ) );
		}
		else if( m_path_type == PathType.LinearUniform )
		{
			return( evaluate_linear_uniform( raw_t ) );
		}

		return( Points[ 0 ] );
	}

	private Vector3 evaluate_linear( float raw_t )
	{
		// With 3 points and raw_t 0.75, this scales to 1.5, giving stage 1 with t 0.5, which is
		// halfway from point 1 to point 2. Stage is capped at Count-2, so raw_t 1 gives stage 1
		// with t 1, which is the last point.
		raw_t *= (Points.Count-1);
		int stage = Mathf.Clamp( (int)Mathf.FloorToInt( raw_t ), 0, (Points.Count-2) );
		float t = raw_t - stage;

		Vector3 start = Points[ stage ];
		Vector3 end = Points[ stage + 1] ;

		return( Vector3.Lerp( start, end, t ) );
	}

	private Vector3 evaluate_linear_uniform( float raw_t )
	{
		if( m_distance == 0.0f ){ return( Points[ 0 ] ); }

		// IMPORTANT: This approach makes this technically linear, but has "uniform" speed along the path.
		float dist = raw_t * m_distance;
		float plotted_dist = 0.0f;

		for( int i=0; i<(Points.Count-1); ++i )
		{
			Vector3 start = Points[ i ];
			Vector3 end = Points[ i+1 ];
			float dist_segment = Vector3.Distance( start, end );

			// Using the distance 7 example, raw_t 0.5 gives dist 3.5, which falls in the second
			// segment 0.5 past (3,0,0).
			if( dist <= plotted_dist + dist_segment )
			{
				return( start + ((end - start).normalized * (dist - plotted_dist)) );
			}

			plotted_dist += dist_segment;
		}

		return( Points.last() );
	}

	private Vector3 evaluate_bezier( float raw_t )
	{		
		// The path is split into Count stages. The first and last are straight half-segments from
		// an end point to a midpoint, and each middle stage curves from midpoint to midpoint using
		// its point as the control. With 3 points, raw_t 0.5 gives stage 1, t 0.5.
		raw_t *= Points.Count;
		int stage = Mathf.Clamp( Mathf.FloorToInt( raw_t ), 0, (Points.Count-1) );
		float t = raw_t - stage;

		Vector3 start = Vector3.zero;
		Vector3 end = Vector3.zero;

		// First segment
		if( stage == 0 )
		{
			start = Points[ 0 ];
			end = (Points[ 1 ] + Points[ 0 ]) * 0.5f;
		
			return( Vector3.Lerp( start, end, t ) );
		}
		// Last segment
		else if( stage == (Points.Count-1) )
		{
			// At raw_t 1, stage clamps here with t 1, which lands exactly on the last point.
			int last_index = (Points.Count-1);

			start = (Points[ last_index-1 ] + Points[ last_index ]) * 0.5f;
			end = Points[ last_index ];

			return( Vector3.Lerp( start, end, t ) );
		}
		// Bezier segments
		else
		{
			start = (Points[ stage-1 ] + Points[ stage ]) * 0.5f;
			end = (Points[ stage+1 ] + Points[ stage ]) * 0.5f;
			Vector3 control = Points[ stage ];

			return( bezier_interpolate( start, end, control, t ) );
		}
	}

	private Vector3 bezier_interpolate( Vector3 start, Vector3 end, Vector3 control, float t )
	{
		float tt = 1-t;
		// This is the quadratic Bezier formula (1−t)²·start + 2(1−t)t·control + t²·end.
		return( (tt * tt * start) + (2.0f * tt * t * control) + (t * t * end) );
	}
#endregion

#region PRIVATE
	private void check_for_complete()
	{
		IsComplete = false;

		if( Points == null || Points.Count == 0 )
		{
			IsComplete = true;
			return;
		}

		// Clamp and Once both mark completion once time reaches the duration; time keeps
		// accumulating afterwards, with RawT held at 1.
		if( m_wrap_mode == WrapMode.Clamp || m_wrap_mode == WrapMode.ClampForever )
		{
			if( m_current_time >= m_duration )
			{
				IsComplete = true;
				evaluate( 1.0f );
			}
		}
		else if( m_wrap_mode == WrapMode.Default || m_wrap_mode == WrapMode.Once )
		{
			if( m_current_time >= m_duration )
			{
				IsComplete = true;
				evaluate( 0.0f );
			}
		}
		else if( m_wrap_mode == WrapMode.PingPong )
		{
			if( m_current_time >= m_duration )
			{
				// The direction is flipped and the overflow is carried over: a duration of 1 with
				// time 1.2 continues at 0.2 going backwards.
				m_is_pinging = !m_is_pinging;
				m_current_time -= m_duration;
				evaluate( 1.0f );
			}
			else if( m_current_time <= 0.0f )
			{
				m_is_pinging = false;
				evaluate( 0.0f );
			}
		}
		else if( m_wrap_mode == WrapMode.Loop )
		{
			if( m_current_time >= m_duration )
			{
				// Loop discards any overflow past the duration and restarts from exactly zero.
				m_current_time = 0.0f;
				evaluate( 1.0f );
			}
		}
	}
#endregion
}
