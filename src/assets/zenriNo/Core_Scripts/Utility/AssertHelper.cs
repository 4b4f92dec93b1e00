/*
 * Debug-only assertion entry points. Calls to them are compiled only when UNITY_EDITOR or DEBUG is
 * defined.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AssertHelper
{
	#region MEMBERS
	/// <summary>
	/// Shared static list of keys recorded by assert_unique_key during editor or debug runs.
	/// </summary>
	private static List<string> s_unique_keys = new List<string>();
	#endregion

	#region API
	// NOTE: Since [Conditional(“STRING”)] is an attribute, and not a preprocessor, these calls will not potentially slow down release code due to being function calls!

#region Assertion
#region Strings
	[System.Diagnostics.Conditional( "UNITY_EDITOR" )]
	[System.Diagnostics.Conditional( "DEBUG" )]
	public static void assert_unique_key( string key, UnityEngine.Object context )
	{
		// Stores the key without checking it; duplicates are added again.
		s_unique_keys.Add( key );
	}
#endregion

#region Dictionaries
	/// <summary>
	/// Because each method has two Conditional attributes, defining either symbol keeps the calls.
	/// When neither is defined, the argument expressions at call sites are also not evaluated.
	/// </summary>
	[System.Diagnostics.Conditional( "UNITY_EDITOR" )]
	[System.Diagnostics.Conditional( "DEBUG" )]
	public static void assert_dictionary<T,U>( T dictionary_key, Dictionary<T,U> dictionary, UnityEngine.Object context )
	{

	}

	[System.Diagnostics.Conditional( "UNITY_EDITOR" )]
	[System.Diagnostics.Conditional( "DEBUG" )]
	public static void assert_unique_array<T>( T[] array, UnityEngine.Object context )
	{

	}
#endregion

#region SAVE_KEYS
	/// <summary>
	/// This overload takes a unit object; the overload below takes a plain string id.
	/// </summary>
	[System.Diagnostics.Conditional( "UNITY_EDITOR" )]
	[System.Diagnostics.Conditional( "DEBUG" )]
	public static void assert_spawner( string save_key_base, UnitBase world_object, UnityEngine.Object context )
	{

	}

	[System.Diagnostics.Conditional( "UNITY_EDITOR" )]
	[System.Diagnostics.Conditional( "DEBUG" )]
	public static void assert_spawner( string save_key_base, string unique_id, UnityEngine.Object context )
	{

	}

	[System.Diagnostics.Conditional( "UNITY_EDITOR" )]
	[System.Diagnostics.Conditional( "DEBUG" )]
	public static void assert_world_object( UnitBase world_object, UnityEngine.Object context )
	{

	}
#endregion
#endregion
#endregion
}
