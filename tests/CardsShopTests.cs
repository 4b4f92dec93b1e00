/*
 * Drives the game in separate runs of command scripts (wait, click Type.method with arguments,
 * input, screen, quit) through GameRun, then checks the text printed for each screen command and
 * the server state that game.server_state() gives afterwards. Each test first calls
 * returning_player, whose own run skips the tutorials. It then edits the first player in
 * ServerStandIn.json under the game's data path, so an edit is seen only by the runs that follow.
 * After a test's runs, player reads that first player again, and the rewards and costs are checked
 * there.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Cards and decks; chests; the shop with the game's currencies; store purchases; videos; the quest chest and the chest opening screen.</summary>
public class CardsShopTests
{
	/// <summary>
	/// A whole run of its own, ending in quit: returning_player reads the state file only after
	/// this run has ended.
	/// </summary>
	private const string SKIP_TUTORIALS = "wait 1\nclick TutorialManager.debug_toggle_all_tutorials true\nwait 5\nquit\n";
	/// <summary>
	/// The collection and the shop are opened by the navigation widget's index (2 and 1), each
	/// after wait 10; tests append their own commands, ending with quit.
	/// </summary>
	private const string COLLECTION = "wait 10\nclick WidgetNavigation#2.on_click\nwait 3\n";
	private const string SHOP = "wait 10\nclick WidgetNavigation#1.on_click\nwait 3\n";

	/// <summary>A returning player, their server state changed as a test's case needs (their game data is "player").</summary>
	private static JObject returning_player(GameRun game, Action<JObject> change = null)
	{
		game.run(SKIP_TUTORIALS);
		string path = Path.Combine(game.DataPath, "unity3d", "Tacticz", "ServerStandIn.json");
		JObject state = JObject.Parse(File.ReadAllText(path));
		// Without a change the file is left as it is, and the state is returned exactly as read.
		if (change != null)
		{
			// Only the first property under Players is handed to change, so with several players
			// only the first in file order is edited.
			change((JObject)((JProperty)state["Players"].First).Value);
			File.WriteAllText(path, state.ToString());
		}
		// The whole state, all players included, is returned so a caller can add to it and write
		// it back itself, as the deck copy test does.
		return state;
	}

	private static JObject player(GameRun game)
	{
		// The same first player that returning_player edits, read afresh after the runs.
		return (JObject)((JProperty)game.server_state()["Players"].First).Value;
	}

	[Fact]
	public void the_collection_shows_a_cards_details()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			string output = game.run(COLLECTION + "click WidgetCardSlotInventory.on_card_info_clicked\nwait 1\nscreen\nquit\n");
			Assert.Contains("screen: ScreenCardCollection", output);
			Assert.Contains("popups: PopupCardInfo", output);
			Assert.Contains("PopupCardInfo/m_label_hp: 20", output);
			Assert.Contains("WidgetCardUnit/m_label_name: DISPLAY_NAME_CARD_U1015", output);
			Assert.DoesNotContain("[Exception]", output);
		}
	}

	[Fact]
	public void another_deck_is_activated_and_a_card_swapped_into_it()
	{
		using (GameRun game = new GameRun())
		{
			// A card the player does not own at first, so it is outside both decks until the swap.
			returning_player(game, x => x["Cards"]["U1006"] = new JObject { ["Level"] = 1, ["Amount"] = 1 });
			game.run(COLLECTION + "click ScreenCardCollection.on_show_deck_button_click ButtonDeck2\nwait 2\nclick WidgetCardSlotNormal.on_use_button_click\nwait 1\nclick WidgetCardBase#2.OnClick\nwait 2\nquit\n");
			JObject state = player(game);
			// ActiveDeck counts from zero: ButtonDeck2 gives 1.
			Assert.Equal(1, (int)state["ActiveDeck"]);
			Assert.Contains("U1006", state["Decks"][1]["Cards"].ToObject<string[]>());
			Assert.DoesNotContain("U1006", state["Decks"][0]["Cards"].ToObject<string[]>());
			// A swap replaces a card, so the deck keeps its six cards.
			Assert.Equal(6, ((JArray)state["Decks"][1]["Cards"]).Count);
		}
	}

	[Fact]
	public void a_card_is_upgraded_for_its_copies_and_gold_and_gives_xp()
	{
		using (GameRun game = new GameRun())
		{
			// Two copies of a card the player already has, the copies this upgrade uses up (Amount
			// goes to 0).
			returning_player(game, x => x["Cards"]["U1001"]["Amount"] = 2);
			string output = game.run(COLLECTION + "click WidgetCardSlotInventory.on_card_info_clicked\nwait 1\nclick PopupCardInfo.on_upgrade_click\nwait 3\nscreen\nquit\n");
			Assert.Contains("screen: ScreenCardUpgrading", output);
			Assert.Contains("ScreenCardUpgrading/m_label_name: DISPLAY_NAME_STAT_HP", output);
			JObject state = player(game);
			Assert.Equal(2, (int)state["Cards"]["U1001"]["Level"]);
			Assert.Equal(0, (int)state["Cards"]["U1001"]["Amount"]);
			Assert.Equal(95, (int)state["Currencies"]["soft"]);
			Assert.Equal(4, (int)state["XP"]);
		}
	}

	[Fact]
	public void short_of_gold_an_upgrade_offers_gems_for_the_rest_and_then_upgrades_and_the_shops_gold_row_sells_gold_for_gems()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game, x => { x["Cards"]["U1001"]["Amount"] = 2; x["Currencies"]["soft"] = 2; });
			// The HUD's add-gold button scrolls the shop to its gold row (the seventh): 1000 gold for 60 gems, then too few gems for another.
			string buy_gold = "click WidgetProductPlayerResource.on_purchase_click\nwait 2\n";
			// Splitting on "screen: " leaves what came before the first screen command in element
			// 0, so output[1] is the upgrade's popup and output[2] is the screen after the two
			// gold purchases.
			string[] output = game.run(COLLECTION + "click WidgetCardSlotInventory.on_card_info_clicked\nwait 1\nclick PopupCardInfo.on_upgrade_click\nwait 2\nscreen\nclick PopupNotEnoughCurrency.on_soft_for_premium_click\nwait 3\n"
				+ "click HUDTop.on_add_currency_soft_click\nwait 5\n" + buy_gold + buy_gold + "screen\nquit\n").Split("screen: ");
			Assert.Contains("popups: PopupNotEnoughCurrency", output[1]);
			Assert.Contains("m_display_currency_soft/m_label_price: 1\n", output[1]);
			// A gems-short popup after a gold-short one shows no price.
			Assert.Contains("popups: PopupNotEnoughCurrency", output[2]);
			Assert.DoesNotMatch("(PopupNotEnoughCurrency|m_display_currency_soft)/m_label_price", output[2]);
			JObject state = player(game);
			Assert.Equal(2, (int)state["Cards"]["U1001"]["Level"]);
			// Exactly 1000 gold, the 1000 of one purchase, so none was left after the upgrade, and
			// the second purchase gave nothing.
			Assert.Equal(1000, (int)state["Currencies"]["soft"]);
			// The player starts with 100 gems (as the unpaid purchase test shows): 100 − 60 for
			// the gold row leaves 40, so the gold the upgrade lacked cost 1 gem.
			Assert.Equal(39, (int)state["Currencies"]["gems"]);
		}
	}

	[Fact]
	public void a_deck_is_copied_from_another_players_profile_into_the_deck_slot_chosen()
	{
		using (GameRun game = new GameRun())
		{
			JObject state = returning_player(game, x => x["Cards"]["U1006"] = new JObject { ["Level"] = 1, ["Amount"] = 1 });
			// A deep copy, so the rival's changes leave the first player's entry in the same state
			// unchanged.
			JObject rival = (JObject)((JProperty)state["Players"].First).Value.DeepClone();
			rival["GCID"] = "gcrival";
			rival["PlayerTag"] = "RIVAL";
			rival["Trophies"] = 500;
			rival["Decks"][0]["Cards"] = new JArray("U1006", "U1002", "U1003", "U1004", "S1002", "T1001");
			((JObject)state["Players"]).Add("gcrival", rival);
			// The test writes the file itself, because the rival is added outside the change
			// callback.
			File.WriteAllText(Path.Combine(game.DataPath, "unity3d", "Tacticz", "ServerStandIn.json"), state.ToString());
			// The rival is opened from the leaderboard, and ButtonDeck2 copies its first deck into
			// the player's second slot (Decks[1]).
			game.run("wait 10\nclick ScreenHome.on_leaderboards_click\nwait 2\nclick WidgetScrollableLeaderboardPlayer.on_click\nwait 2\nclick WidgetPlayerProfile.on_copy_deck_click\nwait 1\nclick UIButton#ButtonCopyDeck2.OnClick\nwait 3\nquit\n");
			// The copied deck keeps the rival's cards in their order.
			Assert.Equal(new[] { "U1006", "U1002", "U1003", "U1004", "S1002", "T1001" }, player(game)["Decks"][1]["Cards"].ToObject<string[]>());
		}
	}

	[Fact]
	public void a_ranked_chests_timer_starts_and_gems_open_it_at_once()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game, x => x["RankedChests"][0] = new JObject { ["ChestID"] = "c1", ["Category"] = "ranked", ["Type"] = "silver", ["Arena"] = 0, ["Index"] = "slot0", ["OpensAt"] = -1, ["BattleToken"] = "b1" });
			// One run starts the chest's timer, then opens it for gems through the same slot.
			string output = game.run("wait 10\nclick WidgetChestSlotRanked.on_click\nwait 1\nclick PopupChestRanked.on_unlock_timer_click\nwait 2\nscreen\nclick WidgetChestSlotRanked.on_click\nwait 1\nclick PopupChestRanked.on_unlock_premium_click\nwait 3\nscreen\nquit\n");
			Assert.Contains("PopupChestRanked/m_label_unlock_cost: 18", output);
			Assert.Contains("screen: ScreenChestOpen", output);
			JObject state = player(game);
			// 100 starting gems minus the unlock cost of 18 shown in the popup.
			Assert.Equal(82, (int)state["Currencies"]["gems"]);
			// The range is the gold the silver chest gave, as these bounds allow.
			Assert.InRange((int)state["Currencies"]["soft"], 115, 121);
			Assert.Equal(JTokenType.Null, state["RankedChests"][0].Type);
		}
	}

	[Fact]
	public void a_free_chest_opens_and_its_slot_waits_for_the_next()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			string output = game.run("wait 10\nclick WidgetChestSlotFree.on_click\nwait 3\nscreen\nquit\n");
			Assert.Contains("screen: ScreenChestOpen", output);
			JObject state = player(game);
			Assert.InRange((int)state["Currencies"]["soft"], 121, 124);
			Assert.Contains(state["FreeChests"], x => (double)x["OpensAt"] > (double)state["FreeChests"][1]["OpensAt"] + 14000);
			int cards = 0;
			foreach (JProperty card in state["Cards"])
				cards += (int)card.Value["Amount"];
			// The six card copies counted before, plus the three that the free chest gave.
			Assert.Equal(6 + 3, cards);
		}
	}

	[Fact]
	public void each_copy_of_a_shop_card_costs_more_than_the_last()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game, x => x["Currencies"]["soft"] = 10000);
			// Two single purchases of the same shop card.
			game.run(SHOP + "click WidgetProductCard.on_purchase_click\nwait 1\nclick PopupProductCard.on_purchase_single\nwait 2\nclick PopupProductCard.on_purchase_single\nwait 2\nquit\n");
			JObject state = player(game);
			// The first copy costs its rarity's base price, the second twice that (common 10, rare 100, epic 1000).
			Assert.Contains(10000 - (int)state["Currencies"]["soft"], new[] { 10 + 20, 100 + 200, 1000 + 2000 });
			// ShopCardsBought keeps one count per card, and after two purchases it is 2.
			Assert.Equal(2, (int)((JProperty)state["ShopCardsBought"].First).Value);
		}
	}

	[Fact]
	public void an_unpaid_store_purchase_fails_and_gives_nothing()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// Without store_pays the store does not pay: the purchase, its retry and the pack
			// purchase each fail.
			string output = game.run(SHOP + "click WidgetProductIAP@WidgetShopRowCurrencyPremium.on_purchase_click\nwait 5\nscreen\nclick PopupPurchaseFailed.on_retry_click\nwait 5\nscreen\n"
				+ "click PopupPurchaseFailed.dismiss\nwait 2\nclick WidgetProductPack.on_purchase_click\nwait 5\nscreen\nquit\n");
			// Splitting on "\nscreen: " gives four parts for three screen commands, and Skip(1)
			// drops the text before the first one.
			string[] screens = output.Split("\nscreen: ");
			Assert.Equal(4, screens.Length);
			Assert.All(screens.Skip(1), x => Assert.Contains("popups: PopupPurchaseFailed", x));
			Assert.Contains("purchase of com.tacticz.pack.starter cancelled (not paid)", output);
			// No failed purchase changes the 100 gems the player starts with.
			Assert.Equal(100, (int)player(game)["Currencies"]["gems"]);
		}
	}

	[Fact]
	public void a_paid_store_purchase_gives_its_gems_once_even_after_a_restore()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// The pack first: a purchase keeps its row in view, and the starter pack's row is the shop's first.
			string output = game.run(SHOP + "click WidgetProductPack.on_purchase_click\nwait 5\nscreen\nclick PopupPurchaseSuccessful.on_continue_click\nwait 2\n"
				+ "click WidgetProductIAP@WidgetShopRowCurrencyPremium.on_purchase_click\nwait 5\nscreen\nclick PopupPurchaseSuccessful.on_continue_click\nwait 2\n"
				+ "click HUDBottom.on_settings_click\nwait 1\nclick PopupSettings.on_restore_click\nwait 3\nquit\n", store_pays: true);
			Assert.Contains("popups: PopupPurchaseSuccessful", output);
			Assert.Contains("m_label_amount: +80", output);
			Assert.Contains("m_label_amount: +250", output);
			// 100 starting gems plus 80 and 250, the amounts shown as +80 and +250: the restore
			// added nothing more.
			Assert.Equal(100 + 80 + 250, (int)player(game)["Currencies"]["gems"]);
			Assert.Equal(new[] { "com.tacticz.pack.starter" }, player(game)["PacksBought"].ToObject<string[]>());
		}
	}

	[Fact]
	public void a_watched_shop_video_gives_its_gems_and_the_days_next_video_is_offered_in_the_same_start()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// Each watch waits 40 for the video and shows the screen twice, with the reward popup
			// and after confirming it; the script watches twice in one start.
			string video = "click WidgetProductVideoOffer.on_purchase_click\nwait 40\nscreen\nclick PopupOfferClaimReward.on_confirm_click\nwait 5\nscreen\n";
			string output = game.run(SHOP + video + video + "quit\n");
			Assert.Contains("popups: PopupOfferClaimReward", output);
			Assert.Contains("WidgetGems/m_label: 120", output);
			Assert.DoesNotContain("[Exception]", output);
			// The HUD label and the server both show 120 gems.
			Assert.Equal(120, (int)player(game)["Currencies"]["gems"]);
		}
	}

	[Fact]
	public void a_finished_quest_chest_opens_its_rewards_one_tap_at_a_time_then_closes()
	{
		using (GameRun game = new GameRun())
		{
			// Marks the quest chest's first objective as reached, so its chest can be opened.
			returning_player(game, x => x["QuestChest"]["Objectives"][0]["Current"] = 3);
			// Twelve taps, each followed by a screen command, so each reward shown is printed.
			string taps = string.Concat(System.Linq.Enumerable.Repeat("click ScreenChestOpen.on_background_click\nwait 3\nscreen\n", 12));
			string output = game.run("wait 10\nclick WidgetChestSlotQuest.on_click\nwait 3\n" + taps + "quit\n");
			Assert.Contains("ScreenChestOpen/m_label_name: DISPLAY_NAME_PLAYER_RESOURCE_CURRENCY_SOFT_PLURAL", output);
			Assert.Contains("ScreenChestOpen/m_label_name: DISPLAY_NAME_CARD_", output);
			// Cutting the output at its last "\npopups:" leaves the last screen's name at the end,
			// and that name must be ScreenHome, since the chest screen closed.
			Assert.EndsWith("screen: ScreenHome", output.Substring(0, output.LastIndexOf("\npopups:")));
			JObject state = player(game);
			Assert.Equal(JTokenType.Null, state["QuestChest"].Type);
			// The 100 starting gold plus what the chest gave, between 154 and 176.
			Assert.InRange((int)state["Currencies"]["soft"], 100 + 154, 100 + 176);
		}
	}
}
