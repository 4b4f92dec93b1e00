// Stand-in for the battle server's record of one side of a battle (no game type): who plays it (the player, or the AI for the opponent),
// its board side, its cards (the hand, the draw pile that played and mulliganed cards go under, the tower card) and its mana, mana
// coin and tower card uses this turn.
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.Fields)]
public sealed class BattleSide
{
	#region Constants
	public const string BOARD_LEFT = "left";
	public const string BOARD_RIGHT = "right";
	#endregion

	#region Fields
	/// <summary>The side's battle id (the player's: the hash of their gc_id that the client connects with).</summary>
	public string ID;
	public BattleEntrant Entrant;
	public bool IsAI;
	/// <summary>"left" (back column 0, the tower at tile 7) or "right" (back column 6, the tower at tile 27).</summary>
	public string BoardSide;
	public List<BattleCard> Hand = new List<BattleCard>();
	/// <summary>The draw pile: the next card drawn is the first; played and mulliganed cards go to the end.</summary>
	public List<BattleCard> DrawPile = new List<BattleCard>();
	public BattleCard TowerCard;
	public int TowerUnitID;
	public int Mana;
	/// <summary>The mana the mana coin added this turn.</summary>
	public int ManaBonus;
	public bool HasManaCoin;
	/// <summary>The tower card's uses left this turn.</summary>
	public int TowerAttackCount;
	public bool Mulliganed;
	/// <summary>Debug: mana stays full whatever is played (debugManaToggle).</summary>
	public bool InfiniteMana;
	/// <summary>Debug: the server plays the side's turns (debugAutoplayToggle).</summary>
	public bool Autoplay;
	#endregion

	#region Properties
	public string Name
	{
		get { return Entrant.Name; }
	}

	public bool IsLeft
	{
		get { return BoardSide == BOARD_LEFT; }
	}

	/// <summary>The column the side's units enter from.</summary>
	public int BackColumn
	{
		get { return IsLeft ? 0 : BattleBoard.COLUMNS - 1; }
	}

	/// <summary>The direction from the side's back column towards the enemy's.</summary>
	public int Forward
	{
		get { return IsLeft ? 1 : -1; }
	}

	/// <summary>The tile of the side's tower.</summary>
	public int TowerPosition
	{
		get { return BattleBoard.index(BackColumn + Forward, BattleBoard.ROWS / 2); }
	}
	#endregion

	#region Public
	/// <summary>Draws cards from the draw pile until the hand holds that many (or the pile is empty).</summary>
	public void draw_to(int hand_size)
	{
		while (Hand.Count < hand_size && DrawPile.Count > 0)
		{
			Hand.Add(DrawPile[0]);
			DrawPile.RemoveAt(0);
		}
	}

	/// <summary>Takes a played card out of the hand: it goes under the draw pile, and the top card of the pile takes its place in the hand.</summary>
	public void cycle(BattleCard card)
	{
		int slot = Hand.IndexOf(card);
		if (slot < 0)
			return;
		DrawPile.Add(card);
		BattleCard drawn = DrawPile[0];
		DrawPile.RemoveAt(0);
		Hand[slot] = drawn;
	}

	/// <summary>The card of the hand with that id and level, or null.</summary>
	public BattleCard find_in_hand(string card_id, int level)
	{
		foreach (BattleCard card in Hand)
		{
			if (card.ID == card_id && card.Level == level)
				return card;
		}
		return null;
	}

	public BattleSide clone()
	{
		BattleSide copy = (BattleSide)MemberwiseClone();
		copy.Hand = new List<BattleCard>(Hand);
		copy.DrawPile = new List<BattleCard>(DrawPile);
		return copy;
	}
	#endregion
}
