/*
 * Pairs a resource type with a signed amount so that rewards and costs can be built, combined and
 * persisted. Instances come from explicit values, from a server dictionary whose type entry holds
 * a server ID, or from SaveSystem entries under a key the caller chooses. The arithmetic operators
 * return new objects and leave their operands untouched, while copy, load and round_to_multiple
 * change the instance in place.
 */
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Helper class for quickly tracking data about player resources.
/// </summary>
[Serializable]
public class PlayerResourceChangeData
{
	public PlayerResourceType PlayerResourceType
	{
		get { return m_type; }
		private set { m_type = value; }
	}
	public int Amount
	{
		get { return m_change_amount; }
		private set { m_change_amount = value; }
	}

	private const string KEY_TYPE = "type";
	private const string KEY_AMOUNT = "amount";

	[UnityEngine.SerializeField]
	private PlayerResourceType m_type = PlayerResourceType.Invalid;
	[UnityEngine.SerializeField]
	private int m_change_amount = 0;

	/// <summary>
	/// Starts from Invalid and 0, then load overwrites both; when nothing is saved the type falls
	/// back to Invalid and the amount stays 0.
	/// </summary>
	public PlayerResourceChangeData(string save_key)
	{
		load(save_key);
	}

	public PlayerResourceChangeData(PlayerResourceType resource_type, int change_amount)
	{
		PlayerResourceType = resource_type;
		Amount = change_amount;
	}

	/// <summary>
	/// A null dictionary or a missing type or amount key leaves Invalid and 0. The type value is
	/// resolved through PlayerResourceManager.Instance, so the manager must already exist; an
	/// unknown or non-string ID gives Invalid, but the amount is still set.
	/// </summary>
	public PlayerResourceChangeData(IDictionary data, string key_type = null)
	{
		if(data == null)
			return;

		if(string.IsNullOrEmpty(key_type))
			key_type = KEY_TYPE;

		if(!data.Contains(key_type))
			return;

		if(!data.Contains(KEY_AMOUNT))
			return;

		PlayerResourceType = PlayerResourceManager.Instance.get_player_resource_type_from_server_id(data[key_type] as string);
		Amount = Convert.ToInt32(data[KEY_AMOUNT]);
	}

	/// <summary>
	/// Every operator keeps the left operand's type and ignores the right operand's type, so adding
	/// a soft-currency change to a trophy change yields a soft-currency result.
	/// </summary>
	public static PlayerResourceChangeData operator +(PlayerResourceChangeData left_side, int right_side)
	{
		return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount + right_side);
	}
	public static PlayerResourceChangeData operator +(PlayerResourceChangeData left_side, PlayerResourceChangeData right_side)
	{
		return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount + right_side.Amount);
	}

	public static PlayerResourceChangeData operator -(PlayerResourceChangeData left_side, int right_side)
	{
		return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount - right_side);
	}
	public static PlayerResourceChangeData operator -(PlayerResourceChangeData left_side, PlayerResourceChangeData right_side)
	{
		return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount - right_side.Amount);
	}

	public static PlayerResourceChangeData operator *(PlayerResourceChangeData left_side, int right_side)
	{
		return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount * right_side);
	}
	public static PlayerResourceChangeData operator *(PlayerResourceChangeData left_side, PlayerResourceChangeData right_side)
	{
		return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount * right_side.Amount);
	}

	/// <summary>
	/// Integer division truncates toward zero, so 7 / 2 gives 3, and a zero divisor throws
	/// DivideByZeroException.
	/// </summary>
	public static PlayerResourceChangeData operator /(PlayerResourceChangeData left_side, int right_side)
	{
		return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount / right_side);
	}
	public static PlayerResourceChangeData operator /(PlayerResourceChangeData left_side, PlayerResourceChangeData right_side)
	{
		return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount / right_side.Amount);
	}

	public void save(string save_key)
	{
		SaveSystem.set_enum<PlayerResourceType>(get_type_save_key(save_key), PlayerResourceType);
		SaveSystem.set_int(get_change_amount_save_key(save_key), Amount);
	}
	public void load(string save_key)
	{
		PlayerResourceType = SaveSystem.get_enum<PlayerResourceType>(get_type_save_key(save_key), PlayerResourceType.Invalid);
		// Falls back to the current Amount when nothing is stored, which is 0 for a freshly
		// constructed instance.
		Amount = SaveSystem.get_int(get_change_amount_save_key(save_key), Amount);
	}
	public void copy(PlayerResourceChangeData other)
	{
		PlayerResourceType = other.PlayerResourceType;
		Amount = other.Amount;
	}

	/// <summary>
	/// For save_key "reward" the two entries are "reward::Type" and "reward::Amount".
	/// </summary>
	public string get_type_save_key(string save_key)
	{
		return save_key + "::Type";
	}
	public string get_change_amount_save_key(string save_key)
	{
		return save_key + "::Amount";
	}

	/// <summary>
	/// Stores the rounded value back into Amount before returning it.
	/// </summary>
	public int round_to_multiple(int multiple)
	{
		Amount = MathHelper.round_to_multiple(Amount, multiple);
		return Amount;
	}
}
