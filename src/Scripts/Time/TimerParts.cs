/*
 * Plain value holder for a day, hour, minute and second breakdown, where the Hidden sentinel marks
 * a part that is not shown.
 */
using System;

public struct TimerParts
{
	public const int Hidden = Int32.MinValue;
	
	/// <summary>
	/// Every part is set to Hidden.
	/// </summary>
	public static readonly TimerParts Empty = new TimerParts
	{
		Days = Int32.MinValue,
		Hours = Int32.MinValue,
		Minutes = Int32.MinValue,
		Seconds = Int32.MinValue,
	};
	
	public int Days;
	public int Hours;
	public int Minutes;
	public int Seconds;

	public static bool equals(TimerParts a, TimerParts b)
	{
		// Compares all four parts field by field.
		bool result = (
			a.Days == b.Days &&
			a.Hours == b.Hours &&
			a.Minutes == b.Minutes &&
			a.Seconds == b.Seconds
		);
		return result;
	}
}
