// Stand-in for the battle server's AI opponent (no game type): it picks the next action of a side's turn by a few plain rules — attack
// what is in reach (the enemy tower first, then what it can kill, then the weakest), else play an affordable card (units on the deploy
// tile nearest the enemy tower, spells where they hit most, the tower card's buff on its strongest troop), else march a unit towards the
// nearest enemy, else end the turn. A tutorial's AI is a pushover: it never goes for the player's tower, only for their troops.
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class BattleAIMove
{
	public enum MoveKind
	{
		EndTurn,
		PlayCard,
		Move,
		Attack,
		ManaCoin
	}

	public MoveKind Kind;
	public BattleCard Card;
	public int Position = -1;
	public int UnitID = -1;
	public int UnitPosition = -1;
	public int TargetUnitID = -1;

	public static BattleAIMove end_turn()
	{
		return new BattleAIMove { Kind = MoveKind.EndTurn };
	}

	/// <summary>The move as the client would send it (the request that the server's reply echoes), without a socket event id.</summary>
	public Dictionary<string, object> to_request()
	{
		switch (Kind)
		{
			case MoveKind.PlayCard:
				return new Dictionary<string, object>
				{
					{ "base_id", Card.ID },
					{ "card_level", Card.Level },
					{ "positions", new List<object> { Position } }
				};
			case MoveKind.Move:
				return new Dictionary<string, object>
				{
					{ "unit_id", UnitID },
					{ "position", UnitPosition },
					{ "target_position", Position }
				};
			case MoveKind.Attack:
				return new Dictionary<string, object>
				{
					{ "performer", new Dictionary<string, object> { { "id", UnitID } } },
					{ "position", UnitPosition },
					{ "target", new Dictionary<string, object> { { "id", TargetUnitID } } },
					{ "target_position", Position }
				};
			case MoveKind.ManaCoin:
				return new Dictionary<string, object> { { "action", "playerManaCoinUse" } };
			default:
				return new Dictionary<string, object> { { "action", "turnEnd" } };
		}
	}
}

public static class BattleAI
{
	/// <summary>The side's next action this turn.</summary>
	public static BattleAIMove next_move(BattleGame game, BattleSide side)
	{
		bool passive = game.Match.IsTutorial && side.IsAI;
		return attack(game, side, passive)
			?? play_card(game, side, passive)
			?? use_mana_coin(game, side)
			?? advance(game, side, passive)
			?? BattleAIMove.end_turn();
	}

	private static BattleAIMove attack(BattleGame game, BattleSide side, bool passive)
	{
		BattleAIMove best = null;
		int best_score = int.MinValue;
		foreach (BattleUnit unit in game.units_of(side).Where(x => x.CanAttackNow))
		{
			List<int> direct = game.attack_positions(unit);
			foreach (BattleUnit enemy in game.enemies_of(side).Where(x => !passive || !x.IsTower))
			{
				bool in_reach = direct.Contains(enemy.Position) || game.move_attack_tile(unit, enemy) >= 0;
				if (!in_reach)
					continue;
				// The tower first; then a kill (the stronger the victim the better); then the weakest; a direct hit before a move.
				int score = enemy.IsTower ? 10000 : enemy.HP <= unit.AttackTotal ? 5000 + enemy.AttackTotal : 1000 - enemy.HP;
				if (direct.Contains(enemy.Position))
					score += 1;
				if (score > best_score)
				{
					best_score = score;
					best = new BattleAIMove
					{
						Kind = BattleAIMove.MoveKind.Attack,
						UnitID = unit.ID,
						UnitPosition = unit.Position,
						TargetUnitID = enemy.ID,
						Position = enemy.Position
					};
				}
			}
		}
		return best;
	}

	private static BattleAIMove play_card(BattleGame game, BattleSide side, bool passive)
	{
		BattleUnit enemy_tower = game.tower_of(game.opponent_of(side));
		List<BattleCard> cards = side.Hand.Where(x => x.ManaCost <= side.Mana).OrderByDescending(x => x.ManaCost).ToList();
		foreach (BattleCard card in cards)
		{
			if (card.IsUnit)
			{
				List<int> tiles = game.deploy_positions(side, card);
				if (tiles.Count == 0)
					continue;
				int goal = enemy_tower != null ? enemy_tower.Position : tiles[0];
				int tile = tiles.OrderBy(x => BattleBoard.distance(x, goal)).ThenBy(x => x).First();
				return new BattleAIMove { Kind = BattleAIMove.MoveKind.PlayCard, Card = card, Position = tile };
			}
			if (card.IsSpell)
			{
				int tile = best_spell_target(game, side, card);
				if (tile >= 0 && !(passive && game.unit_at(tile).IsTower))
					return new BattleAIMove { Kind = BattleAIMove.MoveKind.PlayCard, Card = card, Position = tile };
			}
		}

		// The tower card, on the strongest troop, with the mana left.
		BattleCard tower_card = side.TowerCard;
		if (tower_card != null && side.TowerAttackCount > 0 && tower_card.ManaCost <= side.Mana)
		{
			List<int> targets = game.target_positions(side, tower_card);
			if (targets.Count > 0)
			{
				int tile = targets.Select(x => game.unit_at(x)).Where(x => x != null)
					.OrderByDescending(x => game.matches(side, x, "OPPONENT_ANY") ? x.HP : x.AttackTotal).First().Position;
				return new BattleAIMove { Kind = BattleAIMove.MoveKind.PlayCard, Card = tower_card, Position = tile };
			}
		}
		return null;
	}

	/// <summary>The spell's target that hits the most (enemy troops by hit points taken, the tower counting double), or -1 for none worth it.</summary>
	private static int best_spell_target(BattleGame game, BattleSide side, BattleCard card)
	{
		int best = -1;
		int best_score = 0;
		int splash_range = 0;
		foreach (Dictionary<string, object> effect in card.Effects)
		{
			if (PlainData.get_string(effect, "type") == "splash")
				splash_range = Math.Max(splash_range, BattleCard.at_level(effect.TryGetValue("range", out object range) ? range : null, card.Level, 1));
		}
		foreach (int tile in game.target_positions(side, card))
		{
			BattleUnit target = game.unit_at(tile);
			if (target == null || target.OwnerID == side.ID)
				continue;
			int score = 0;
			foreach (BattleUnit enemy in game.enemies_of(side))
			{
				if (enemy != target && BattleBoard.distance(enemy.Position, tile) > splash_range)
					continue;
				score += enemy.IsTower ? 2 * card.effect_amount(card.Effects.FirstOrDefault(), "damage_amount", true) : Math.Min(enemy.HP, card.effect_amount(card.Effects.FirstOrDefault(), "damage_amount", false));
			}
			if (score > best_score)
			{
				best_score = score;
				best = tile;
			}
		}
		return best;
	}

	/// <summary>The mana coin, when one more mana makes a card of the hand affordable.</summary>
	private static BattleAIMove use_mana_coin(BattleGame game, BattleSide side)
	{
		if (!side.HasManaCoin)
			return null;
		bool worth_it = side.Hand.Any(x => x.ManaCost == side.Mana + 1 && (x.IsUnit ? game.deploy_positions(side, x).Count > 0 : best_spell_target(game, side, x) >= 0));
		return worth_it ? new BattleAIMove { Kind = BattleAIMove.MoveKind.ManaCoin } : null;
	}

	/// <summary>A unit that can get closer to the nearest enemy (the tower when no troop is nearer) moves as close as it can.</summary>
	private static BattleAIMove advance(BattleGame game, BattleSide side, bool passive)
	{
		List<BattleUnit> enemies = game.enemies_of(side).Where(x => !passive || !x.IsTower).ToList();
		if (enemies.Count == 0)
			return null;
		foreach (BattleUnit unit in game.units_of(side).Where(x => x.CanMoveNow))
		{
			BattleUnit goal = enemies.OrderBy(x => BattleBoard.distance(unit.Position, x.Position)).ThenBy(x => x.IsTower ? 0 : 1).First();
			int current = BattleBoard.distance(unit.Position, goal.Position);
			int best_tile = -1;
			int best_distance = current;
			foreach (KeyValuePair<int, List<int>> pair in game.reachable(unit).OrderBy(x => x.Key))
			{
				int distance = BattleBoard.distance(pair.Key, goal.Position);
				// No need to come closer than the unit's attack range.
				if (distance < best_distance && distance >= Math.Min(unit.AttackRange, current))
				{
					best_distance = distance;
					best_tile = pair.Key;
				}
			}
			if (best_tile >= 0)
				return new BattleAIMove { Kind = BattleAIMove.MoveKind.Move, UnitID = unit.ID, UnitPosition = unit.Position, Position = best_tile };
		}
		return null;
	}
}
