// Stand-in for the battle server's record of one unit on the board (no game type): a troop spawned by a unit card, or a side's tower
// (made from its tower card), with its hit points, attack, moves and attacks left this turn and the buffs on it.
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.Fields)]
public sealed class BattleUnit
{
	#region Constants
	/// <summary>Unit types as the client's UnitType numbers them.</summary>
	public const int UNIT_TYPE_TROOP = 2;
	public const int UNIT_TYPE_TOWER = 3;
	#endregion

	#region Fields
	public int ID;
	public BattleCard Card;
	public string OwnerID;
	public int Position;
	public int HP;
	public int MaxHP;
	public int AttackDamage;
	/// <summary>Attack added by buffs (tower cards, spells).</summary>
	public int AttackBonus;
	public int AttackRange;
	public int MoveRange;
	public int MoveCount;
	public int MoveCountOrig;
	public int AttackCount;
	public int AttackCountOrig;
	public bool IsTower;
	public bool IsMoveEnabled = true;
	public bool IsAttackEnabled = true;
	/// <summary>The status effects on the unit, as the unit payload carries them ({ "type": "modifyProperty", "properties": { ... } }).</summary>
	public List<Dictionary<string, object>> Effects = new List<Dictionary<string, object>>();
	#endregion

	#region Properties
	public int AttackTotal
	{
		get { return System.Math.Max(0, AttackDamage + AttackBonus); }
	}

	public bool IsDead
	{
		get { return HP <= 0; }
	}

	public bool CanMoveNow
	{
		get { return !IsTower && IsMoveEnabled && MoveCount > 0 && MoveRange > 0; }
	}

	public bool CanAttackNow
	{
		get { return !IsTower && IsAttackEnabled && AttackCount > 0 && AttackRange > 0 && Card.CanAttack; }
	}
	#endregion

	#region Public
	/// <summary>A troop of a unit card.</summary>
	public static BattleUnit create_troop(int id, BattleCard card, string owner_id, int position)
	{
		return new BattleUnit
		{
			ID = id,
			Card = card,
			OwnerID = owner_id,
			Position = position,
			HP = card.HP,
			MaxHP = card.HP,
			AttackDamage = card.AttackDamage,
			AttackRange = card.AttackRange,
			MoveRange = card.MoveRange,
			MoveCount = card.MoveCount,
			MoveCountOrig = card.MoveCount,
			AttackCount = card.CanAttack ? 1 : 0,
			AttackCountOrig = card.CanAttack ? 1 : 0
		};
	}

	/// <summary>A side's tower, of its tower card: it neither moves nor attacks (the tower card acts through it).</summary>
	public static BattleUnit create_tower(int id, BattleCard tower_card, string owner_id, int position, int hp)
	{
		return new BattleUnit
		{
			ID = id,
			Card = tower_card,
			OwnerID = owner_id,
			Position = position,
			HP = hp,
			MaxHP = hp,
			AttackRange = -1,
			IsTower = true,
			IsMoveEnabled = false,
			IsAttackEnabled = false
		};
	}

	/// <summary>A new turn of the unit's side: its moves and attacks come back.</summary>
	public void refresh()
	{
		MoveCount = MoveCountOrig;
		AttackCount = AttackCountOrig;
	}

	public BattleUnit clone()
	{
		BattleUnit copy = (BattleUnit)MemberwiseClone();
		copy.Effects = new List<Dictionary<string, object>>();
		foreach (Dictionary<string, object> effect in Effects)
			copy.Effects.Add((Dictionary<string, object>)ServerJson.copy(effect));
		return copy;
	}
	#endregion
}
