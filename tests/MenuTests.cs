/*
 * Exercises the in-game menus through Host: the item list with use, identify, equip and throw; the
 * shop's buy, sell and identify; the info window and the status page. Start creates a game in slot
 * 1 and fixes the random and the player's cell. Give puts prepared items straight into the bag.
 * Open and Tap then drive the menu with frame counts and row taps, and each test checks the
 * rendered lines, the log and the game objects together. Row numbers depend on the starting bag
 * and on the items given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Metrogue;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The item menu, the shop and the info window, driven through the host; rare states (an item in
	/// the bag, standing on the shop) are set on Manager.game before the commands that use them.
	/// </summary>
	[Collection("StringResource")]
	public class MenuTests : IDisposable
	{
		/// <summary>
		/// GetTempFileName creates an empty file, which the host then uses for its prefs; Dispose
		/// removes it.
		/// </summary>
		readonly string prefs = System.IO.Path.GetTempFileName();

		public void Dispose() => File.Delete(prefs);

		// A new game in slot 1 on the ground floor, with a seeded random.
		Host Start(out MyGame game)
		{
			var host = new Host(prefs);
			host.Frames(130);
			// Selects slot 1 with a tap at y 160, then creates a game named Hero and runs 60
			// frames into it.
			foreach (var line in new[] { "click OnClickGame", "tap 0 160", "click OnClickCreateOnSlotList", "type Hero", "click OnClickStart", "frames 60" }) { host.Run(line); }
			game = Manager.game;
			// A seeded random keeps later rolls, such as the healing amount, repeatable.
			game.random = new Random(0);
			// The start cell is random and may be the shop, which would open the shop page first.
			var room = game.map.getRoom(game.player.mapPosition);
			// Walks the start room row by row from its top-left corner until a plain Room cell;
			// with dx 5, i = 7 gives (lx + 2, ty + 1). The current cell is checked first, so a
			// start already on a Room cell is kept.
			for (int i = 0; game.map[game.player.mapPosition] != (int)Map.Type.Room; ++i) {
				game.player.mapPosition = new IVector2(room.lx + i % room.dx, room.ty + i / room.dx);
			}
			return host;
		}

		static Item Give(MyGame game, string id, int count = 1, int revision = 0, bool identified = true, bool equip = false)
		{
			// The game makes the item from its id; the fields are then set and the item goes into
			// the bag directly, with no pickup turn.
			var item = game.CreateItem(new IVector2(0, 0), ItemData.getItemId(id), count);
			item.revision = revision;
			item.isIdentified = identified;
			item.isEquip = equip;
			game.player.items.Add(item);
			return item;
		}

		// Opens the menu and waits for it to settle.
		static void Open(Host host, string line = "click OnClickMenu")
		{
			host.Run(line);
			host.Frames(30);
		}

		// Selects row i of the shown list (not scrolled).
		static void Tap(Host host, int i) => host.Run("tap 0 " + (83 + 54 * i));

		static string S(string key) => StringResource.GetString(key);

		static string[] Lines(Host host) => host.Show().Split('\n', StringSplitOptions.RemoveEmptyEntries);

		/// <summary>
		/// Joins the text box's logs into one string, so Contains can find a message anywhere in
		/// it.
		/// </summary>
		static string Log(Host host) => string.Join("\n", host.manager.textBox.GetLogs());

		[Fact]
		public void ItemMenuUsesIdentifiesEquipsTurnsPagesAndSavesOnClose()
		{
			var host = Start(out var game);
			// Low hp makes the potion's effect visible: with the seeded random, hp ends between 10
			// and 15.
			game.player.hp = 5;
			Give(game, "oJudge", equip: true);
			Give(game, "shWood", revision: 2, identified: false);
			Open(host);
			var screen = Lines(host);
			// The starting bag, plus the equipped ring ("E") and the unidentified shield
			// ("shield?"). With no row selected, Use is disabled.
			foreach (var row in new[] { "of healing [3]", "of antidote [3]", "E club", "E leather armor", "E leather shield", "E of judgement", "shield?" }) { Assert.Contains("  " + row, screen); }
			Assert.Contains("[ ] " + S("GameButtonUse"), screen);

			Tap(host, 0);
			// Using row 0 drinks one potion of healing: the count falls from 3 to 2 and the row
			// stays selected.
			host.Run("click OnClickUse");
			Assert.Contains("> of healing [2]", Lines(host));
			Assert.InRange(game.player.hp, 10, 15);
			Assert.Contains(string.Format(S("GameItemDrink"), "potion of healing"), Log(host));

			// Row 6 is the unidentified shield; identifying it shows its +2.
			Tap(host, 6);
			Assert.Contains("[x] " + S("GameButtonIdentify"), Lines(host));
			host.Run("click OnClickIdentify");
			Assert.Contains("> wooden shield+2", Lines(host));
			// Row 6 lies at y 83 + 54 × 6 = 407, the same row Tap selects.
			host.Run("double 0 " + (83 + 54 * 6));
			// Equipping the new shield takes the E off the leather shield.
			screen = Lines(host);
			Assert.Contains("> E wooden shield+2", screen);
			Assert.Contains("  leather shield", screen);

			// Dragging left turns to the Equip page once its 150 frames pass; the Status tab then
			// shows the hero's name.
			host.Run("drag -300 0");
			host.Frames(150);
			screen = Lines(host);
			Assert.Contains("[x] Equip", screen);
			Assert.Contains("  E wooden shield+2", screen);
			host.Run("click OnClickStatusTab");
			host.Frames(150);
			Assert.Contains("Hero", Lines(host));

			// Closing the menu writes a save, reported in the output of the frames that follow,
			// and the tabs are gone.
			host.Run("click OnClickMenu");
			Assert.Contains("Debug.Log: Save game00", host.Run("frames 30"));
			Assert.DoesNotContain(Lines(host), l => l.StartsWith("[x] Status"));
		}

		[Fact]
		public void AScrollThatEndsTheTurnIsTheItemTakenFromTheBag()
		{
			var host = Start(out var game);
			game.player.items.RemoveAll(i => i.itemKind == ItemKind.Potion);
			Give(game, "pUnPoison");
			var scroll = Give(game, "sMap");
			var heal = Give(game, "pHeal", 3);
			Give(game, "oPotion", revision: 3, equip: true);
			game.player.isPoisoned = true;
			Open(host);
			// The turn the scroll ends lets the ring drink the antidote above it.
			Tap(host, 4);
			host.Run("click OnClickUse");
			// The antidote leaving the bag during the turn moves the later rows up. The healing
			// potions must still hold all 3, and the scroll must be the item removed.
			Assert.False(game.player.isPoisoned);
			Assert.DoesNotContain(scroll, game.player.items);
			Assert.Equal(3, heal.count);
			Assert.Contains(heal, game.player.items);
		}

		[Fact]
		public void AThrowIsNotLostToMenuOrBackWhileTheMenuCloses()
		{
			var host = Start(out var game);
			// Runs once with the menu button and once with escape, each with a fresh javelin
			// thrown from row 5.
			foreach (var line in new[] { "click OnClickMenu", "key escape" }) {
				Give(game, "wJavelin");
				int turn = game.turnCount;
				Open(host);
				Tap(host, 5);
				host.Run("click OnClickThrow");
				// The closing command comes 5 frames after the throw, while the throw is still
				// under way.
				host.Frames(5);
				host.Run(line);
				// Escape leads to the slot list, so the game is started again from there and the
				// new Manager.game is checked.
				if (line == "key escape") {
					host.Run("click OnClickStartOnSlotList");
					game = Manager.game;
				}
				host.Frames(200);
				// After 200 frames the turn has advanced and no throw is pending; the message
				// names the run that failed.
				Assert.True(game.turnCount > turn && game.throwItem == null, line);
			}
		}

		[Fact]
		public void ShopRefusesTheUnseenThenBuysSellsAndIdentifies()
		{
			var host = Start(out var game);
			game.player.mapPosition = game.map.ShopPosition;
			// While invisible, the player gets no shop page from the double tap at y 240 on the
			// shop cell.
			game.player.isInvisible = true;
			Open(host, "double 0 240");
			Assert.DoesNotContain(Lines(host), l => l.StartsWith("[x] Shop"));
			game.player.isInvisible = false;
			game.player.gold = 200;
			// Stock is replaced with food and a club; the club is listed at 40G.
			game.shopItems = new List<Item> { new Item("food", 100, 0), new Item("wClub", 1, 0) };
			Give(game, "shWood", identified: false);
			Open(host, "double 0 240");
			var screen = Lines(host);
			Assert.Contains("[x] Shop", screen);
			Assert.Contains("  * club 40G", screen);

			Tap(host, 1);
			// Buying row 1 takes 40 of the 200 gold and adds a second club.
			host.Run("click OnClickBuy");
			Assert.Equal(160, game.player.gold);
			Assert.Equal(2, game.player.items.Count(i => i.id == "wClub"));

			host.Run("click OnClickItemTab");
			host.Frames(150);
			Tap(host, 5);
			screen = Lines(host);
			Assert.Contains("> shield?", screen);
			// The fall from 160 to 110 shows the identify fee, shopIdentifyGold, is 50.
			Assert.Contains("[x] " + S("GameIdentify") + MyGame.shopIdentifyGold + "G", screen);
			host.Run("click OnClickShopIdentify");
			Assert.Equal(110, game.player.gold);
			Assert.Contains("> wooden shield 37G", Lines(host));
			// Selling the shield at its shown 37G brings gold from 110 to 147, and the sale is
			// logged.
			host.Run("click OnClickSell");
			Assert.Equal(147, game.player.gold);
			Assert.DoesNotContain(game.player.items, i => i.id == "shWood");
			Assert.Contains(string.Format(S("GameSell"), "wooden shield", 37), Log(host));
		}

		[Fact]
		public void InfoWindowShowsEquipAndStatsAndStatusPageShowsTheScoreAfterTheClear()
		{
			var host = Start(out var game);
			// Holding Info replaces the log with the equipment and stats: AP 3 with the club.
			host.Run("click OnPressInfo");
			host.Frames(30);
			var screen = Lines(host);
			Assert.DoesNotContain("log:", screen);
			Assert.Contains("  club", screen);
			Assert.Contains("  " + S("GameAP") + " 3", screen);
			Assert.Contains("  " + S("GameLP") + " " + game.player.LuckPoint, screen);
			// Releasing Info brings the log back and hides the stats.
			host.Run("click OnReleaseInfo");
			host.Frames(30);
			screen = Lines(host);
			Assert.Contains("log:", screen);
			Assert.DoesNotContain("  " + S("GameAP") + " 3", screen);

			// Taking the club off shows the fall in red for a while, in the menu's info window.
			Open(host);
			// Row 2 is the club; taking it off drops AP from 3 to 1, shown in red until the 120
			// frames pass.
			Tap(host, 2);
			host.Run("click OnClickItemEquipOut");
			Assert.Contains("  " + S("GameAP") + " 1 (red)", Lines(host));
			host.Frames(120);
			Assert.Contains("  " + S("GameAP") + " 1", Lines(host));

			host.Run("click OnClickStatusTab");
			host.Frames(150);
			screen = Lines(host);
			// Status rows for a fresh game: level 1, 0 of 5 experience, 15 of 15 hp and 300 gold.
			// No score line is shown yet.
			foreach (var row in new[] { ("GameFloor", game.floorTextJp), ("GameLevel", "1"), ("GameExp", "0/5"), ("GameHp", "15/15"), ("GameFood", game.player.food.ToString()), ("GameGold", "300"), ("GameTurn", game.turnCount.ToString()) })
			{
				Assert.Contains("  " + S(row.Item1) + " " + row.Item2, screen);
			}
			Assert.DoesNotContain(screen, l => l.Contains(S("GameScore")));
			host.Run("click OnClickMenu");
			host.Frames(30);
			// Once the game is marked cleared, the reopened status page also shows GetFinalScore.
			game.isGameClear = true;
			Open(host);
			host.Run("click OnClickStatusTab");
			host.Frames(150);
			Assert.Contains("  " + S("GameScore") + " " + game.GetFinalScore(), Lines(host));
		}

		[Fact]
		public void EquippingReplacesWithinItsSlotAndCursedItemsStay()
		{
			var host = Start(out var game);
			game.player.items.RemoveAll(i => i.itemKind == ItemKind.Potion);
			// With the potions gone, rows 0 to 2 hold the starting equipment, so the given items
			// follow at rows 3 to 6.
			var club = game.player.items.Single(i => i.id == "wClub");
			var bow = Give(game, "wBow");
			var strong = Give(game, "oStrong");
			var endure = Give(game, "oEndure", revision: -1);
			var judge = Give(game, "oJudge");
			Open(host);
			// Equipping the bow takes the club off, and two rings are worn at once.
			foreach (int row in new[] { 3, 4, 5 }) { Tap(host, row); host.Run("click OnClickEquip"); }
			Assert.True(bow.isEquip && !club.isEquip && strong.isEquip && endure.isEquip);
			// A third ring replaces strong, not the cursed endure ring at revision -1.
			Tap(host, 6);
			host.Run("click OnClickEquip");
			Assert.True(judge.isEquip && endure.isEquip && !strong.isEquip);

			// The cursed ring at row 5 can be neither taken off nor dropped, and the log says why.
			Tap(host, 5);
			host.Run("click OnClickItemEquipOut");
			host.Run("click OnClickDrop");
			Assert.True(endure.isEquip && game.player.items.Contains(endure));
			Assert.Contains(S("GameNotUnEquipCursed"), Log(host));
			// With judge cursed too, both worn rings are cursed, so strong cannot go on.
			judge.revision = -1;
			Tap(host, 4);
			host.Run("click OnClickEquip");
			Assert.False(strong.isEquip);
			Assert.Contains(S("GameNotChangeCursed"), Log(host));

			// With no gold luck is 80, which helps: a roll of 0.79 counts as 0.73 and lifts both curses.
			Give(game, "sDispel");
			game.player.gold = 0;
			game.random = new Roll();
			// Closed and opened again, the menu lists the scroll.
			Open(host);
			Open(host);
			// Row 7 is the dispel scroll, which raises both rings from -1 to 1.
			Tap(host, 7);
			host.Run("click OnClickUse");
			Assert.Equal((1, 1), (endure.revision, judge.revision));
		}

		class Roll : Random
		{
			/// <summary>
			/// Every draw that goes through Sample returns 0.79.
			/// </summary>
			protected override double Sample() => 0.79;
		}

		[Fact]
		public void ButtonsAreEnabledOnlyWhereTheyApply()
		{
			var host = Start(out var game);
			Give(game, "wBow");
			Give(game, "wArrow", 10);
			Give(game, "shWood", identified: false);
			Open(host);
			// Row 6 is the arrows: Use stays disabled until the bow at row 5 is equipped.
			Tap(host, 6);
			Assert.Contains("[ ] " + S("GameButtonUse"), Lines(host));
			Tap(host, 5);
			host.Run("click OnClickEquip");
			Tap(host, 6);
			Assert.Contains("[x] " + S("GameButtonUse"), Lines(host));
			host.Run("click OnClickMenu");
			host.Frames(30);

			game.player.mapPosition = game.map.ShopPosition;
			// Gold is set one short of the identify fee.
			game.player.gold = MyGame.shopIdentifyGold - 1;
			Open(host, "double 0 240");
			host.Run("click OnClickItemTab");
			host.Frames(150);
			// Sorted on opening: club, bow (equipped), arrows, armour, shield, potions, the unidentified.
			string sell = S("GameButtonSell"), identify = S("GameIdentify") + MyGame.shopIdentifyGold + "G";
			Tap(host, 1);
			// Row 1 is the equipped bow, which cannot be sold; row 2, the arrows, can.
			Assert.Contains("[ ] " + sell, Lines(host));
			Tap(host, 2);
			Assert.Contains("[x] " + sell, Lines(host));
			// Row 7, the unidentified shield, can be neither sold nor identified while gold is
			// short.
			Tap(host, 7);
			var screen = Lines(host);
			Assert.Contains("[ ] " + sell, screen);
			Assert.Contains("[ ] " + identify, screen);
			game.player.gold = MyGame.shopIdentifyGold;
			// A single frame refreshes the button once the gold reaches the fee.
			host.Frame();
			Assert.Contains("[x] " + identify, Lines(host));
		}

		[Fact]
		public void LimitedStockRunsOutAndFoodTurnsIntoFoodPoints()
		{
			var host = Start(out var game);
			game.player.mapPosition = game.map.ShopPosition;
			// Food at 100, and healing potions at 60 each with only two in stock.
			game.shopItems = new List<Item> { new Item("food", 100, 0), new Item("pHeal", 2, 0) { stockCount = 2 } };
			int food = game.player.food, count = game.player.items.Count;
			Open(host, "double 0 240");
			Tap(host, 0);
			host.Run("click OnClickBuy");
			// Bought food adds 100 food points and no item to the bag.
			Assert.Equal(food + 100, game.player.food);
			Assert.Equal(count, game.player.items.Count);

			Tap(host, 1);
			host.Run("click OnClickBuy");
			// After one purchase, one potion is left in stock.
			Assert.Contains("> 1 of healing [2] 60G", Lines(host));
			host.Run("click OnClickBuy");
			// The second purchase empties the stock, so the potion leaves the list.
			Assert.Equal(new[] { "food" }, game.shopItems.Select(i => i.id));
			Assert.DoesNotContain(Lines(host), l => l.Contains("of healing [2] 60G"));
			// Gold is the 300 at the start, less 100 for the food and 2 × 60 for the potions.
			Assert.Equal(300 - 100 - 120, game.player.gold);
		}
	}
}
