// Stand-in for the game server's content data: the cards and their upgrade costs, the player levels, the arenas, the chests, the shop, the
// achievements, the tutorials and what a new player starts with, read from the plain JSON files in Data/ beside the assembly.
using System;
using System.Collections.Generic;
using System.IO;

public class GameData
{
	private readonly string m_folder;

	public GameData(string folder)
	{
		m_folder = folder;
		Cards = read("cards.json");
		CardUpgrades = read("card_upgrades.json");
		Levels = read("levels.json");
		Arenas = read("arenas.json");
		Chests = read("chests.json");
		Shop = read("shop.json");
		Achievements = read("achievements.json");
		Tutorials = read("tutorials.json");
		NewPlayer = read("new_player.json");
		ExternalOffers = read("external_offers.json");
		Clans = read("clans.json");
	}

	/// <summary>The data folder beside the Servers assembly.</summary>
	public static string DefaultFolder
	{
		get { return Path.Combine(Path.GetDirectoryName(typeof(GameData).Assembly.Location) ?? AppContext.BaseDirectory, "Data"); }
	}

	/// <summary>{ "version", "card_list": { card id: the card's definition as the client reads it } }</summary>
	public Dictionary<string, object> Cards { get; private set; }
	/// <summary>Rarity to the upgrade of each level, first level first: { "soft": cost, "xp": reward }.</summary>
	public Dictionary<string, object> CardUpgrades { get; private set; }
	/// <summary>{ "levels": [ { "level", "xp" (to the next level, 0 at the last), "tower_hp", "coin_hp" } ] }</summary>
	public Dictionary<string, object> Levels { get; private set; }
	/// <summary>{ "max_time_per_request", "arenas": [ { "info", "loot", "cards" } ] }, lowest arena first.</summary>
	public Dictionary<string, object> Arenas { get; private set; }
	/// <summary>The chest definitions by arena, the slots, the ranked chest cycle and the quest chest.</summary>
	public Dictionary<string, object> Chests { get; private set; }
	/// <summary>The shop's products: daily cards, chests, gold, IAPs and packs.</summary>
	public Dictionary<string, object> Shop { get; private set; }
	/// <summary>{ "groups": [ ... ], "achievements": [ { "identifier", "stat", "target", "reward" } ] }</summary>
	public Dictionary<string, object> Achievements { get; private set; }
	/// <summary>{ "tutorial_scripts": [ ... ], "rewards": { ... } }</summary>
	public Dictionary<string, object> Tutorials { get; private set; }
	/// <summary>What a new player starts with.</summary>
	public Dictionary<string, object> NewPlayer { get; private set; }
	/// <summary>The videos' daily limits and unlock level.</summary>
	public Dictionary<string, object> ExternalOffers { get; private set; }
	/// <summary>The clans' limits.</summary>
	public Dictionary<string, object> Clans { get; private set; }

	/// <summary>A card's definition, or null.</summary>
	public Dictionary<string, object> get_card(string card_id)
	{
		Dictionary<string, object> card_list = PlainData.get_dictionary(Cards, "card_list");
		return card_id != null && card_list != null && card_list.TryGetValue(card_id, out object card) ? card as Dictionary<string, object> : null;
	}

	/// <summary>The upgrade from a level of a card of that rarity ({ "soft", "xp" }), or null at the last level.</summary>
	public Dictionary<string, object> get_card_upgrade(string rarity, int level)
	{
		List<object> upgrades = PlainData.get_list(CardUpgrades, rarity ?? string.Empty);
		return upgrades != null && level >= 1 && level <= upgrades.Count ? upgrades[level - 1] as Dictionary<string, object> : null;
	}

	/// <summary>A player level's entry, the last one for levels past it.</summary>
	public Dictionary<string, object> get_level(int level)
	{
		List<object> levels = PlainData.get_list(Levels, "levels");
		if (levels == null || levels.Count == 0)
			throw new InvalidDataException("levels.json holds no levels");
		int index = Math.Max(0, Math.Min(level, levels.Count) - 1);
		return (Dictionary<string, object>)levels[index];
	}

	public List<Dictionary<string, object>> get_arenas()
	{
		List<Dictionary<string, object>> arenas = new List<Dictionary<string, object>>();
		foreach (object arena in PlainData.get_list(Arenas, "arenas") ?? new List<object>())
		{
			if (arena is Dictionary<string, object> entry)
				arenas.Add(entry);
		}
		return arenas;
	}

	/// <summary>The info of the arena with that id, or null.</summary>
	public Dictionary<string, object> get_arena_info(int arena_id)
	{
		foreach (Dictionary<string, object> arena in get_arenas())
		{
			Dictionary<string, object> info = PlainData.get_dictionary(arena, "info");
			if (PlainData.get_int(info, "arena_id", -1) == arena_id)
				return info;
		}
		return null;
	}

	private Dictionary<string, object> read(string file_name)
	{
		string path = Path.Combine(m_folder, file_name);
		if (!File.Exists(path))
			throw new FileNotFoundException("The game server's data file is missing", path);
		if (!(ServerJson.read(File.ReadAllText(path)) is Dictionary<string, object> data))
			throw new InvalidDataException(path + " holds no JSON object");
		return data;
	}
}
