// Stand-in for the battle server's view of a card (no game type): one card of Data/cards.json at one level, its stats read from the
// per-level arrays of its definition (the last entry stands for the levels past it). The saved state keeps its id and level.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonConverter(typeof(BattleCard.StateConverter))]
public sealed class BattleCard
{
	#region Constants
	public const string TYPE_UNIT = "unit";
	public const string TYPE_SPELL = "spell";
	public const string TYPE_TOWER = "tower";
	#endregion

	#region Constructors
	public BattleCard(string id, int level, Dictionary<string, object> definition)
	{
		ID = id;
		Definition = definition ?? new Dictionary<string, object>();
		int max_level = PlainData.get_int(Definition, "max_card_levels", 1);
		Level = Math.Max(1, Math.Min(level, Math.Max(1, max_level)));
	}
	#endregion

	#region Properties
	public string ID { get; private set; }
	public int Level { get; private set; }
	public Dictionary<string, object> Definition { get; private set; }

	/// <summary>The card and level as the battle payloads name them ("U1002_L1").</summary>
	public string LevelID
	{
		get { return ID + "_L" + Level.ToString(CultureInfo.InvariantCulture); }
	}

	public string Name
	{
		get { return PlainData.get_string(Definition, "name", ID); }
	}

	/// <summary>"unit", "spell" or "tower".</summary>
	public string CardType
	{
		get { return PlainData.get_string(Definition, "card_type", TYPE_UNIT); }
	}

	public bool IsUnit
	{
		get { return CardType == TYPE_UNIT; }
	}

	public bool IsSpell
	{
		get { return CardType == TYPE_SPELL; }
	}

	public bool IsTower
	{
		get { return CardType == TYPE_TOWER; }
	}

	public int ManaCost
	{
		get { return stat("mana_cost", 0); }
	}

	public int HP
	{
		get { return Math.Max(1, stat("hp_base", 1)); }
	}

	public int AttackDamage
	{
		get { return at_level(PlainData.get_dictionary(Definition, "attack_damage") is Dictionary<string, object> damage && damage.TryGetValue("all", out object all) ? all : null, Level, 0); }
	}

	public int AttackRange
	{
		get { return stat("attack_range", 1); }
	}

	public int MoveRange
	{
		get { return stat("move_range", 0); }
	}

	public int MoveCount
	{
		get { return CanMove ? stat("move_count", 1) : 0; }
	}

	/// <summary>A unit's attacks each turn; a tower card's uses each turn.</summary>
	public int AttackCount
	{
		get { return stat("attack_count", 1); }
	}

	public bool CanAttack
	{
		get { return PlainData.get_bool(Definition, "can_attack", true); }
	}

	public bool CanMove
	{
		get { return PlainData.get_bool(Definition, "can_move", true); }
	}

	/// <summary>Whose units a moving unit passes through: "self" (its side's), "all" or "none".</summary>
	public string Passable
	{
		get { return PlainData.get_string(Definition, "passable", "self"); }
	}

	/// <summary>Where a unit card is deployed: "backrow" (its side's back column, and deploy_range columns in front of it) or "any".</summary>
	public string DeployLocation
	{
		get { return PlainData.get_string(Definition, "deploy_location", "backrow"); }
	}

	public int DeployRange
	{
		get { return Math.Max(0, stat("deploy_range", 0)); }
	}

	/// <summary>A tower card's tower hit points.</summary>
	public int TowerHealth
	{
		get { return Math.Max(1, stat("tower_health", 1)); }
	}

	/// <summary>Whom the card is aimed at: SELF_/OPPONENT_/ANY_ with TROOP, TOWER or ANY ("OPPONENT_ANY", "SELF_TROOP").</summary>
	public string TargetType
	{
		get { return PlainData.get_string(Definition, "target_type", "OPPONENT_ANY"); }
	}

	public string CardResourceName
	{
		get { return PlainData.get_string(Definition, "card_resource_name", string.Empty); }
	}

	public string UnitResourceName
	{
		get { return PlainData.get_string(Definition, "unit_resource_name", string.Empty); }
	}

	/// <summary>The card's effects (spells and tower cards): { "type": "damage" | "splash" | "heal" | "modifyProperty", ... }.</summary>
	public List<Dictionary<string, object>> Effects
	{
		get
		{
			List<Dictionary<string, object>> effects = new List<Dictionary<string, object>>();
			foreach (object effect in PlainData.get_list(Definition, "effects") ?? new List<object>())
			{
				if (effect is Dictionary<string, object> entry)
					effects.Add(entry);
			}
			return effects;
		}
	}
	#endregion

	#region Public
	/// <summary>A stat of the definition at the card's level.</summary>
	public int stat(string key, int default_value)
	{
		return Definition.TryGetValue(key, out object value) ? at_level(value, Level, default_value) : default_value;
	}

	/// <summary>A value given per level (an array, the last entry for the levels past it) or once (a number) at a level.</summary>
	public static int at_level(object value, int level, int default_value)
	{
		if (value is List<object> list)
		{
			if (list.Count == 0)
				return default_value;
			value = list[Math.Max(0, Math.Min(level, list.Count) - 1)];
		}
		return PlainData.try_get_int(value, out int result) ? result : default_value;
	}

	/// <summary>An effect's amount at the card's level for a target (its "troop" or "tower" entry, or one amount for both).</summary>
	public int effect_amount(Dictionary<string, object> effect, string key, bool tower)
	{
		if (effect == null || !effect.TryGetValue(key, out object amounts))
			return 0;
		if (amounts is Dictionary<string, object> by_target)
		{
			object value;
			if (!by_target.TryGetValue(tower ? "tower" : "troop", out value) && !by_target.TryGetValue("all", out value))
				return 0;
			return at_level(value, Level, 0);
		}
		return at_level(amounts, Level, 0);
	}
	#endregion

	#region Types
	/// <summary>A card in the saved state: { "id", "level" }, its definition read again from the card data.</summary>
	private sealed class StateConverter : JsonConverter<BattleCard>
	{
		public override void WriteJson(JsonWriter writer, BattleCard value, JsonSerializer serializer)
		{
			new JObject { ["id"] = value.ID, ["level"] = value.Level }.WriteTo(writer);
		}

		public override BattleCard ReadJson(JsonReader reader, Type objectType, BattleCard existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			JObject card = JObject.Load(reader);
			return new BattleCard((string)card["id"], (int)card["level"], GameServer.Instance.Data.get_card((string)card["id"]));
		}
	}
	#endregion
}
