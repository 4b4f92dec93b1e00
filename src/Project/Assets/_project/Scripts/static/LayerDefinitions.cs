/*
 * Resolves named layer indexes through LayerMask.NameToLayer and caches them in static fields,
 * with -1 meaning not yet looked up. NameToLayer also returns -1 for an unknown layer name, so an
 * undefined layer is looked up again on every access and always reads -1.
 */
using UnityEngine;

public static class LayerDefinitions
{
	private static int s_layer_arena = -1;
	private static int s_layer_ignore_main = -1;
	private static int s_layer_ui = -1;
	private static int s_layer_ui_3d = -1;
	private static int s_layer_units = -1;
	
	public static int Arena
	{
		get
		{
			if (s_layer_arena == -1)
			{
				s_layer_arena = LayerMask.NameToLayer("Arena");
			}
			
			return s_layer_arena;
		}
	}
	
	public static int IgnoreMain
	{
		get
		{
			if (s_layer_ignore_main == -1)
			{
				s_layer_ignore_main = LayerMask.NameToLayer("IgnoreMain");
			}
			
			return s_layer_ignore_main;
		}
	}
	
	public static int UI
	{
		get
		{
			if (s_layer_ui == -1)
			{
				s_layer_ui = LayerMask.NameToLayer("UI");
			}
			return s_layer_ui;
		}
	}

	public static int UI3D
	{
		get
		{
			if (s_layer_ui_3d == -1)
			{
				s_layer_ui_3d = LayerMask.NameToLayer("UI3D");
			}
			return s_layer_ui_3d;
		}
	}
	
	public static int Units
	{
		get
		{
			if (s_layer_units == -1)
			{
				s_layer_units = LayerMask.NameToLayer("Units");
			}
			
			return s_layer_units;
		}
	}
}
