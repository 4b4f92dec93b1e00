/*
 * Static extension helpers that cover Unix-epoch conversion, list shuffling, pause-aware delayed
 * callbacks, UI-space screen positions, and totalling and merging of resource changes. Other
 * helpers floor check-in dates and fill position and path lists from loosely typed data through
 * IntVector2.create. The pause-aware helpers read Main.IsWorldPaused every frame, so time spent
 * paused does not count toward their delays.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public static class GameHelperTacticz
{
	private const float RAY_CAST_DISTANCE = 100f;

	public static int to_epoch(this DateTime date_time)
	{
		// Whole seconds since EPOCH. The int cast drops the fraction.
		return (int)(date_time - EPOCH).TotalSeconds;
	}
	
	public static DateTime unix_timestamp_to_date_time(int unix_timestamp)
	{
		return EPOCH.AddSeconds(unix_timestamp);
	}
	
	public static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static DateTime utc_date_time_to_local(DateTime date)
	{
		// Reinterprets the ticks as UTC whatever the input Kind is, then converts to local time.
		return new DateTime(date.Ticks, DateTimeKind.Utc).ToLocalTime();
	}

	public static T[] get_sorted_components_in_direct_children<T>(this GameObject obj, bool include_inactive = false) where T : Component
	{
		return GameHelper.get_components_in_direct_children<T>(obj.transform, include_inactive);
	}

	/// <summary>
	/// Fisher–Yates shuffle. Each slot n, from the last down to 1, swaps with a random k in [0, n].
	/// The int overload of Random.Range excludes its max, hence n+1. Lists with 0 or 1 items are
	/// left as they are.
	/// </summary>
	public static void shuffle<T>(this IList<T> list)
	{
		int n = list.Count;
		while (n > 1)
		{
			n--;
			int k = Random.Range(0, n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	public static void wait_while_paused(this MonoBehaviour script, Action action, float additional_delay = 0f, bool end_of_frame = false)
	{
		if (script == null)
		{
			return;
		}
		// The coroutine runs on the given script, so Unity stops it, and the action never runs, if
		// that object is disabled or destroyed first.
		script.StartCoroutine(wait_while_paused_coroutine(action, additional_delay, end_of_frame));
	}
	
	private static IEnumerator wait_while_paused_coroutine(Action action, float additional_delay, bool end_of_frame)
	{
		float remaining_delay = additional_delay;
		
		// Only unpaused frames use up the delay, and the loop also waits while paused after the
		// delay is used up, so the action never starts during a pause. For example, 0.5 s at 60
		// fps takes about 30 unpaused frames.
		while (remaining_delay > 0f || Main.IsWorldPaused)
		{
			if (!Main.IsWorldPaused)
			{
				remaining_delay -= Time.deltaTime;
			}
			
			yield return null;
		}
		
		if (end_of_frame)
		{
			yield return GameHelper.WAIT_FOR_END_OF_FRAME;
		}
		
		action();
	}

	public static Vector2 screen_position(this Transform transform)
	{
		return transform.screen_position(Vector3.zero);
	}
	
	public static Vector2 screen_position(this Transform transform, Vector3 offset)
	{
		Vector3 world_point = transform.position + offset;
		// Chooses the camera by the object's layer, projects the point to screen space, then maps
		// it back into Camera2D world space, so results from any layer share UI 2D coordinates.
		Camera relevant_camera = Main.Camera ?? Camera.main;
		
		if (transform.gameObject.layer == LayerDefinitions.UI)
		{
			relevant_camera = UIManager.Camera2D;
		}
		else if (transform.gameObject.layer == LayerDefinitions.UI3D)
		{
			relevant_camera = UIManager.Camera3D;
		}
		
		Vector3 point = relevant_camera.WorldToScreenPoint(world_point);
		return (Vector2)UIManager.Camera2D.ScreenToWorldPoint(point);
	}

	/// <summary>
	/// Sums Amount over entries of the given type. A null list gives 0.
	/// </summary>
	public static int total_change_amount(this IList<PlayerResourceChangeData> data, PlayerResourceType resource_type)
	{
		if (data == null)
		{
			return 0;
		}
		
		int total = 0;
		for (int i = 0, count = data.Count; i < count; ++i)
		{
			if (data[i].PlayerResourceType == resource_type)
			{
				total += data[i].Amount;
			}
		}
		return total;
	}

	/// <summary>
	/// Folds each later entry of the same type into the first one with + and nulls it, then removes
	/// every null, including nulls that were already there. For example, [Gold 5, Gems 2, Gold 3]
	/// becomes [Gold 8, Gems 2], with first-occurrence order kept.
	/// </summary>
	public static void consolidate(this List<PlayerResourceChangeData> data)
	{
		for (int i = 0; i < data.Count; ++i)
		{
			if (data[i] == null)
			{
				continue;
			}
			
			for (int j = i + 1; j < data.Count; ++j)
			{
				if (data[j] == null)
				{
					continue;
				}

				if (data[j].PlayerResourceType == data[i].PlayerResourceType)
				{
					data[i] += data[j];
					data[j] = null;
				}
			}
		}
		
		data.RemoveAll(x => x == null);
	}

#region Date Time Helpers

	private const int DATE_REFRESH_HOUR = 11;

	public static DateTime convert_to_check_in_date(DateTime date)
	{
		// A default DateTime is returned unchanged as an unset value. Other dates go to
		// MathHelper.floor_to_time with DATE_REFRESH_HOUR, 0 minutes and 0 seconds.
		return date == default(DateTime)? date : MathHelper.floor_to_time(date, GameHelperTacticz.DATE_REFRESH_HOUR, 0, 0);
	}
	
	public static DateTime floor_to_day(this DateTime date)
	{
		// Keeps the input Kind.
		return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, 0, date.Kind);
	}
	
	public static DateTime trim_milliseconds(this DateTime date)
	{
		// No Kind is passed, so the result's Kind is Unspecified.
		return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, 0);
	}

#endregion Date Time Helpers

#region Non-Live Data Parsers

	public static void update_position_list(this List<IntVector2> positions, IList position_data, bool clear = true)
	{
		if (positions == null)
		{
			return; 
		}
		
		// Clearing happens before input checks, so null or empty data with clear set still leaves
		// the list empty.
		if (clear)
		{
			positions.Clear();
		}
		
		if (position_data == null || position_data.Count == 0)
		{
			return;
		}
		
		for (int i = 0; i < position_data.Count; ++i)
		{
			IntVector2 v = IntVector2.create(position_data[i]);
			
			// Stops at the first bad entry and keeps the entries added before it. Later entries
			// are not read.
			if (v == null || !v.IsValid)
			{
				return;
			}
			
			positions.Add(v);
		}
	}
	
	
	public static void update_path_list(this List<List<IntVector2>> paths, IList paths_data, bool clear = true)
	{
		if (paths == null)
		{
			return; 
		}
		
		if (clear)
		{
			paths.Clear();
		}
		
		if (paths_data == null || paths_data.Count == 0)
		{
			return;
		}
		
		for (int i = 0; i < paths_data.Count; ++i)
		{
			// Each path is a string-keyed dictionary. Copying it into a SortedDictionary orders
			// its points by key string, so a key "10" comes before "2".
			SortedDictionary<string, object> path_data = new SortedDictionary<string, object>(paths_data[i] as IDictionary<string,object>);
			List<IntVector2> vs = new List<IntVector2>(path_data.Count);
			
			if (path_data == null || path_data.Count == 0)
			{
				continue;
			}
			
			foreach (var kv in path_data)
			{
				IntVector2 v = IntVector2.create(kv.Value);
				
				if (v == null || !v.IsValid)
				{
					// One invalid point ends the whole parse. The current path is discarded and
					// later paths are not read.
					return;
				}
				
				vs.Add(v);
			}
			
			paths.Add(vs);
		}
	}

	public static void update_position_list(this List<MoveAttackPosition> positions, IList position_data, bool clear = true)
	{
		if (positions == null)
		{
			return; 
		}
		
		if (clear)
		{
			positions.Clear();
		}
		
		if (position_data == null || position_data.Count == 0)
		{
			return;
		}
		
		for (int i = 0; i < position_data.Count; ++i)
		{
			MoveAttackPosition mp = MoveAttackPosition.create(position_data[i] as IDictionary);
			
			if (mp == null)
			{
				// As with coordinates, the first entry that MoveAttackPosition.create cannot build
				// ends parsing.
				return;
			}
			
			positions.Add(mp);
		}
	}

#endregion Non-Live Data Parsers

#region String Helpers

	/// <summary>
	/// Returns true for null, for the empty string, and for strings made only of whitespace
	/// characters.
	/// </summary>
	public static bool is_null_or_white_space(this string s)
	{
		if (s == null)
		{
			return true;
		}
		
		for (int i = 0; i < s.Length; i++)
		{
			if (!Char.IsWhiteSpace(s[i]))
			{
				return false;
			}
		}
		
		return true;
	}

#endregion String Helpers
}
