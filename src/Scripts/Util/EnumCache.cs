using System;
using System.Collections.Generic;

/// <summary>
/// The names of enum values, built once, so that code sending them to the server, to metrics or to save keys
/// does not call Enum.ToString() (and allocate) each time. Parsing goes the other way with DictHelper.transpose.
/// </summary>
public static class EnumCache
{
	#region Caches
	public static readonly Dictionary<BattleResult, string> BATTLE_RESULT = build<BattleResult>();
	public static readonly Dictionary<FeatureInfoType, string> FEATURE_INFO_TYPE = build<FeatureInfoType>();
	public static readonly Dictionary<ForcedMoveType, string> FORCED_MOVE_TYPE = build<ForcedMoveType>();
	public static readonly Dictionary<LoginStatus, string> LOGIN_STATUS = build<LoginStatus>();
	public static readonly Dictionary<NotificationType, string> NOTIFICATION_TYPE = build<NotificationType>();
	public static readonly Dictionary<ObjectiveType, string> OBJECTIVE_TYPE = build<ObjectiveType>();
	public static readonly Dictionary<PopupRateUsSource, string> POPUP_RATE_US_SOURCE = build<PopupRateUsSource>();
	public static readonly Dictionary<PriceStatus, string> PRICE_STATUS = build<PriceStatus>();
	public static readonly Dictionary<UnitType, string> UNIT_TYPE = build<UnitType>();
	#endregion

	#region Private
	private static Dictionary<T, string> build<T>() where T : struct, Enum
	{
		T[] values = (T[])Enum.GetValues(typeof(T));
		Dictionary<T, string> names = new Dictionary<T, string>(values.Length, new EnumEqualityComparer<T>());
		for (int i = 0; i < values.Length; ++i)
		{
			names[values[i]] = values[i].ToString();
		}
		return names;
	}
	#endregion
}
