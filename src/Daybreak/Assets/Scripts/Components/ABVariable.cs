/// <summary>
/// An A/B tuning variable of type T. Value is the override while one is enabled, else the default; while the in-game
/// unit tests run it is always the default, so that tests do not depend on tuning. The resolved value is cached
/// until the variable is marked dirty (ABTestManager.mark_all_variables_dirty, or a change of its override).
/// </summary>
public abstract class ABVariable<T> : ABVariableBase
{
	#region Members
	private readonly T m_default_value;
	private T m_override_value;
	private T m_value;
	private bool m_is_dirty = true;
	#endregion

	protected ABVariable(string name, T default_value) : base(name)
	{
		m_default_value = default_value;
	}

	#region Properties
	public T DefaultValue { get { return m_default_value; } }

	public T Value
	{
		get
		{
			if (m_is_dirty)
			{
				m_value = OverrideEnabled && !UnitTest.UnitTestManager.IsRunning ? m_override_value : m_default_value;
				m_is_dirty = false;
			}

			return m_value;
		}
	}

	public override object RawDefaultValue { get { return m_default_value; } }
	public override object RawValue { get { return Value; } }
	#endregion

	#region Public
	public void set_override(T value)
	{
		m_override_value = value;
		OverrideEnabled = true;
		mark_dirty();
	}

	public override bool set_override_raw(object raw_value)
	{
		T value;
		if (!try_convert(raw_value, out value))
		{
			return false;
		}

		set_override(value);
		return true;
	}

	public override void clear_override()
	{
		m_override_value = default(T);
		OverrideEnabled = false;
		mark_dirty();
	}

	public override void mark_dirty()
	{
		m_is_dirty = true;
	}
	#endregion

	#region Abstract
	/// <summary>
	/// Converts a raw (JSON) value to T.
	/// </summary>
	protected abstract bool try_convert(object raw_value, out T value);
	#endregion
}
