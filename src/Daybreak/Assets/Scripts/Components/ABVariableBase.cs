using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// Base of the A/B tuning variables (ABVariableInt/Float/Bool/String, all declared in ABVariables). Each has its
/// dashboard name ("Category.Name") and a default value; a debug or file override replaces the value while it is
/// enabled. Variables register themselves by name, so that find(name) gives the variable of a dashboard name.
/// </summary>
public abstract class ABVariableBase
{
	#region Members
	private static readonly Dictionary<string, ABVariableBase> s_variables = new Dictionary<string, ABVariableBase>(StringComparer.Ordinal);
	private static readonly List<ABVariableBase> s_all_variables = new List<ABVariableBase>(100);
	#endregion

	protected ABVariableBase(string name)
	{
		Name = name;
		s_variables[name] = this;
		s_all_variables.Add(this);
	}

	#region Properties
	/// <summary>
	/// The variable's name on the A/B test dashboard, "Category.Name".
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// Whether an override replaces the value.
	/// </summary>
	public bool OverrideEnabled { get; protected set; }

	/// <summary>
	/// The value the dashboard gives when no test assigns another: the default, boxed.
	/// </summary>
	public abstract object RawDefaultValue { get; }

	/// <summary>
	/// The value the game reads now, boxed.
	/// </summary>
	public abstract object RawValue { get; }
	#endregion

	#region Abstract
	/// <summary>
	/// Overrides the value with a raw (JSON) value converted to the variable's type; false when it does not convert.
	/// </summary>
	public abstract bool set_override_raw(object raw_value);

	public abstract void clear_override();

	/// <summary>
	/// Makes the next read of the value resolve it again.
	/// </summary>
	public abstract void mark_dirty();
	#endregion

	#region Static
	/// <summary>
	/// The variable of the given dashboard name, or null.
	/// </summary>
	public static ABVariableBase find(string name)
	{
		ensure_registered();

		ABVariableBase variable;
		if (name == null || !s_variables.TryGetValue(name, out variable))
		{
			return null;
		}

		return variable;
	}

	/// <summary>
	/// Every variable, in declaration order.
	/// </summary>
	public static IList<ABVariableBase> get_all()
	{
		ensure_registered();
		return s_all_variables.AsReadOnly();
	}

	private static void ensure_registered()
	{
		// The variables register when ABVariables is initialized.
		RuntimeHelpers.RunClassConstructor(typeof(ABVariables).TypeHandle);
	}
	#endregion
}
