using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BezierPath : MonoBehaviour
{
	#region INTERNAL_CLASSES
	public class Options
	{
		#region MEMBERS
		public object Start;
		public object End;

		public Vector3 JitterStart = Vector3.zero;
		public Vector3 JitterWaypoints = Vector3.zero;
		public Vector3 JitterEnd = Vector3.zero;

		public float? T_Start;
		public float? T_End;

		public float Duration;

		public bool IsEndMoving;
		public bool FaceNextPoint;
		public bool LookAtPath;
		#endregion

		#region EVENTS
		public event Action OnPlayEvent;
		public event Action OnFinishedEvent;
		#endregion

		#region API
		public Options() { }
		public Options( Options other ){ copy( other ); }

		public void copy( Options other )
		{
			if( other == this ){ return; }

			this.OnPlayEvent = other.OnPlayEvent;
			this.OnFinishedEvent = other.OnFinishedEvent;

			this.Start = other.Start;
			this.End = other.End;

			this.JitterStart = other.JitterStart;
			this.JitterWaypoints = other.JitterWaypoints;
			this.JitterEnd = other.JitterEnd;
		
			this.T_Start = other.T_Start;
			this.T_End = other.T_End;

			this.Duration = other.Duration;

			this.IsEndMoving = other.IsEndMoving;
			this.FaceNextPoint = other.FaceNextPoint;
			this.LookAtPath = other.LookAtPath;
		}

		public void reset()
		{
			this.OnPlayEvent = null;
			this.OnFinishedEvent = null;

			this.Start = null;
			this.End = null;

			this.JitterStart = Vector3.zero;
			this.JitterWaypoints = Vector3.zero;
			this.JitterEnd = Vector3.zero;

			this.T_Start = null;
			this.T_End = null;

			this.Duration = 0.0f;

			this.IsEndMoving = false;
			this.FaceNextPoint = false;
			this.LookAtPath = false;
		}

		internal void execute_on_play_event()
		{
			if( this.OnPlayEvent != null ){ this.OnPlayEvent(); }
		}

		internal void execute_on_finished_event()
		{
			if( this.OnFinishedEvent != null ){ this.OnFinishedEvent(); }
		}
		#endregion
	}
	#endregion

	#region CONSTANTS
	private const string CONTROL_POINT = "ControlPoint";
	#endregion

	#region EXPOSED_MEMBERS
	[SerializeField][Range(0.0f,1.0f)] private float m_t;

	[SerializeField][Range(3.0f,40.0f)] private int m_num_points = 3;
	[SerializeField][HideInInspector] private Vector3[] m_points;
	[SerializeField][HideInInspector] private List<Transform> m_transforms;

	[SerializeField] private Vector3 m_jitter_start = Vector3.zero;
	[SerializeField] private Vector3 m_jitter_waypoints = Vector3.zero;
	[SerializeField] private Vector3 m_jitter_end = Vector3.zero;

	[SerializeField] private Transform m_target;

	[SerializeField] private bool m_look_at_path = false;

	[SerializeField] private float m_duration;
	#endregion

	#region MEMBERS
	private Options m_options = new Options();

	private Transform m_transform;
	#endregion

	#region PROPERTIES
	public bool Playing{ get; private set; }
	
	#region Duration
	public float Duration{ get{ return (m_options.Duration > 0.0f) ? m_options.Duration : m_duration; } }
	#endregion

	#region Points
	public Vector3[] Points
	{
		get{ return m_points; }

		set
		{
			m_points = value;
			m_num_points = m_points.Length;

			refresh_transforms();
		}
	}
	#region Target
	public Transform Target
	{
		get{ return m_target; }
		set{ m_target = value; }
	}
	#endregion
	#endregion
	#endregion

	#region API
	#region Validation
	#region Jitter
	public void validate_jitter()
	{
		#if UNITY_EDITOR

		MathHelper.abs( ref m_jitter_start );
		MathHelper.abs( ref m_jitter_waypoints );

		#endif
	}
	#endregion

	#region Transforms
	public void validate_transforms( bool use_transforms=true )
	{
		#if !UNITY_EDITOR

		use_transforms = true;

		#endif

		if( use_transforms && m_points != null && m_transforms != null && m_num_points == m_transforms.Count ){ return; }

		m_transforms = new List<Transform>();
		m_transforms.AddRange( GetComponentsInChildren<Transform>( true ) );
		m_transforms.Remove( m_transform );

		for( int i=0; i<m_transforms.Count; ++i )
		{
			if( m_transforms[ i ].name.IndexOf( CONTROL_POINT ) != 0 || m_transforms[ i ].GetComponent<BezierControlPoint>() == null )
			{
				DestroyImmediate( m_transforms[ i ].gameObject );
			}
		}

		m_transforms.RemoveAll( delegate( Transform x ){ return x == null; } );
		m_transforms.Sort( delegate ( Transform x, Transform y ){ return x.name.CompareTo( y.name ); } );
		for( int i=m_num_points; i<m_transforms.Count; ++i )
		{
			DestroyImmediate( m_transforms[ i ].gameObject );
		}
		m_transforms.RemoveAll( delegate( Transform x ){ return x == null; } );

		for( int i=0; i<m_num_points; ++i )
		{
			if( i >= m_transforms.Count )
			{
				GameObject point = new GameObject( CONTROL_POINT + i.ToString( "00" ) );
				Transform point_transform = point.transform;
				point_transform.parent = m_transform;
				GameHelper.reset_locals( point_transform );

				BezierControlPoint control_point = point.AddComponent<BezierControlPoint>();
				control_point.BezierPath = this;

				m_transforms.Add( point_transform );
			}
		}
	}
	#endregion
	#endregion

	#region Runtime
	#region Evaluate Prime
	public Vector3 get_position( float t )
	{
		Vector3 position = Vector3.zero;
		Vector3 direction = Vector3.zero;
		
		evaluate( t, out position, out direction );
		return position;
	}
	#endregion

	#region Refresh
	public void refresh_points()
	{
		m_points = new Vector3[ m_num_points ];

		for( int i=0; i<m_num_points; ++i )
		{
			m_transforms[ i ].localScale = Vector3.one;
			m_transforms[ i ].localRotation = Quaternion.identity;
			m_points[ i ] = m_transforms[ i ].localPosition;
		}
	}

	public void refresh_transforms()
	{
		validate_transforms( true );

		for( int i=0; i<m_num_points; ++i )
		{
			m_transforms[ i ].localScale = Vector3.one;
			m_transforms[ i ].localRotation = Quaternion.identity;
			m_transforms[ i ].transform.localPosition = m_points[ i ];
		}
	}
	#endregion

	#region Play
	public void reset_to_beginning( Options bezier_params )
	{
		if( m_transform == null )
		{
			m_transform = transform;
		}

		m_options.copy( bezier_params );

		refresh_start();
		refresh_end();
		evaluate( 0.0f );
	}

	public void play( Options bezier_params )
	{
		gameObject.SetActive( true );
		StopAllCoroutines();

		reset_to_beginning( bezier_params );

		StartCoroutine( play_coroutine() );
	}

	private void apply_waypoint_jitter()
	{
		if( m_jitter_waypoints == Vector3.zero && m_options.JitterWaypoints == Vector3.zero ){ return; }

		for( int i=1; i<(m_num_points-1); ++i )
		{
			m_points[ i ] = m_transforms[ i ].transform.localPosition;

			if( m_options.JitterWaypoints != Vector3.zero )
			{
				MathHelper.jitter( ref m_points[ i ], m_options.JitterWaypoints );
			}
			else if( m_jitter_waypoints != Vector3.zero )
			{
				MathHelper.jitter( ref m_points[ i ], m_jitter_waypoints );
			}
		}
	}

	private void refresh_start()
	{
		if( m_options.Start != null )
		{
			if( m_options.Start is Transform )
			{
				m_points[ 0 ] = m_transform.InverseTransformPoint( (m_options.Start as Transform).position );
			}
			else if( m_options.Start is Vector3? )
			{
				m_points[ 0 ] = m_transform.InverseTransformPoint( (Vector3)(m_options.Start as Vector3?) );
			}
		}

		if( Playing )
		{
			if( m_options.JitterStart != Vector3.zero )
			{
				MathHelper.jitter( ref m_points[ 0 ], m_options.JitterStart );
			}
			else if( m_jitter_start != Vector3.zero )
			{
				MathHelper.jitter( ref m_points[ 0 ], m_jitter_start );
			}
		}
	}

	private void refresh_end()
	{
		if( m_options.End == null ){ return; }

		if( m_options.End is Transform )
		{
			m_points[ (m_points.Length-1) ] = m_transform.InverseTransformPoint( (m_options.End as Transform).position );
		}
		else if( m_options.End is Vector3? )
		{
			m_points[ (m_points.Length-1) ] = m_transform.InverseTransformPoint( (Vector3)(m_options.End as Vector3?) );
		}

		if( Playing )
		{
			if( m_options.JitterEnd != Vector3.zero )
			{
				MathHelper.jitter( ref m_points[ (m_points.Length-1) ], m_options.JitterEnd );
			}
			else if( m_jitter_end != Vector3.zero )
			{
				MathHelper.jitter( ref m_points[ (m_points.Length-1) ], m_jitter_end );
			}
		}
	}
	#endregion

	#region Evalulate
	#region General
	private IEnumerator play_coroutine()
	{
		Playing = true;

		m_options.execute_on_play_event();

		refresh_start();
		apply_waypoint_jitter();

		float dt = 1.0f / ((Duration > 0.0f) ? Duration : 1.0f);

		float t = (m_options.T_Start.HasValue) ? m_options.T_Start.Value : 0.0f;
		float t_end = m_options.T_End.HasValue ? m_options.T_End.Value : 1.75f;

		do
		{
			evaluate( t );
			t += Time.deltaTime * dt;

			yield return null;
		}
		while( t < t_end );
		evaluate( t_end );

		Playing = false;

		gameObject.SetActive( false );

		m_options.execute_on_finished_event();
		m_options.reset();
	}


	private void evaluate( float t )
	{
		if( m_target == null ){ return; }

		Vector3 position = Vector3.zero;
		Vector3 direction = Vector3.zero;

		evaluate( t, out position, out direction );

		m_target.localPosition = position;

		if( m_look_at_path || (m_options.LookAtPath == true) )
		{
			m_target.rotation = Quaternion.LookRotation( direction );
		}
		else if( m_options.FaceNextPoint == true )
		{
			Vector3 scale = m_target.localScale;
			m_target.localScale = new Vector3( ((Mathf.Abs( scale.x ) * direction.x) < position.x) ? -1.0f : 1.0f, scale.y, scale.z );
		}
	}

	private void evaluate( float raw_t, out Vector3 position, out Vector3 direction )
	{
		int stage = Mathf.Clamp(( int )Mathf.FloorToInt( raw_t * m_points.Length ), 0, (m_points.Length-1));

		if( m_options.IsEndMoving )
		{
			if( stage > 0 && stage == (m_num_points-2) ){ refresh_end(); }
		}

		MathHelperTacticz.bezier_evaluate( m_points, raw_t, out position, out direction );
	}
	#endregion
	#endregion

	#region Unity
	private void Awake()
	{
		m_transform = transform;
	}
	#endregion
	#endregion
	#endregion
}
