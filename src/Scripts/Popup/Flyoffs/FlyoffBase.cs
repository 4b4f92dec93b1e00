/*
 * Flyoff choreography that announces itself through static show and dismiss events and hides its
 * GameObject once finishing succeeds. When it awakes, it registers its calculated duration with
 * FlyoffManager under its concrete type.
 */
using UnityEngine;

public class FlyoffBase : Choreography
{
	[SerializeField] private FlyoffDepth m_depth;
	#region properties
	public FlyoffDepth Depth { get { return m_depth; } }
	#endregion
	#region events
	public static event System.Action<FlyoffBase> on_show_event;
	public static event System.Action<FlyoffBase> on_dismiss_event;
	#endregion
	#region methods
	public override void play(Choreography.Options options)
	{
		base.play(options);
	}
	#endregion
	#region frame triggers
	protected override void on_show()
	{
		base.on_show();

		if(on_show_event != null)
		{
			on_show_event(this);
		}
	}
		
	protected override bool on_finished()
	{
		// When the base refuses to finish, the object stays active and no dismiss event fires.
		if(!base.on_finished())
		{
			return false;
		}

		gameObject.SetActive(false);

		if(on_dismiss_event != null)
		{
			on_dismiss_event(this);
		}

		return true;
	}
		
	protected virtual void register()
	{
		MonoBehaviourSingleton<FlyoffManager>.Instance.register_duration(GetType(), calculate_duration(null));
	}

	protected override void Awake()
	{
		base.Awake();
		register();
	}
	#endregion
}
