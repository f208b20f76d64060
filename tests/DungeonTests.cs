/*
 * Plays whole games through the Host harness, which advances frames and replays scripted input
 * (clicks, taps, drags, double taps, typed text), then checks the state of Manager.game and the
 * log and screen text. Each test builds a fresh game with Game(), which goes through the title and
 * name entry into a seeded run. The test then sets up a rare situation directly with Put,
 * AddMonster and AddItem, and drives turns with Step and DoubleTap, which wait in Settle until the
 * game is back in Normal mode. Every helper reaches the game through the static Manager.game. The
 * class sits in the "StringResource" xUnit collection, so it never runs in parallel with other
 * classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using Metrogue;
using Xunit;
using Path = System.IO.Path;
using Vector2 = UnityEngine.Vector2;

namespace Tests
{
	// The dungeon through the host: a rare state is set up on Manager.game, the rest is host commands.
	[Collection("StringResource")]
	public class DungeonTests : IDisposable
	{
		/// <summary>
		/// A temp file per test instance, because xUnit creates one instance per test. It is passed
		/// to every Host this test creates, and Dispose deletes it.
		/// </summary>
		readonly string prefs = Path.GetTempFileName();

		public void Dispose() => File.Delete(prefs);

		/// <summary>
		/// Read again on each use, so after a second Game() call the helpers see whatever game
		/// Manager.game then holds.
		/// </summary>
		static MyGame G => Manager.game;

		static string S(string key) => StringResource.GetString(key);

		/// <summary>
		/// Fills a localized template with args, so expected log lines use the same resource text
		/// the game is checked against.
		/// </summary>
		static string F(string key, params object[] args) => string.Format(S(key), args);

		static IVector2 V(int x, int y) => new IVector2(x, y);

		// A new game past its arrival, game.random seeded; floor != 0 goes on to that floor.
		Host Game(int floor = 0, int seed = 1, bool tutorial = true)
		{
			var host = new Host(prefs);
			host.Frames(130);
			// With the tutorial off, the options screen is opened, the tutorial is switched off,
			// and Escape leaves the screen before the game starts.
			if (!tutorial) {
				host.Run("click OnClickOption");
				host.Run("click OnClickTutorialOffOption");
				host.Run("key escape");
			}
			host.Run("click OnClickGame");
			// The name typed here is Hero, which the opening, clear and death lines below expect.
			host.Run("double 0 210");
			host.Run("type Hero");
			host.Run("click OnClickStart");
			host.Frames(65);
			// Replacing the game's random after arrival makes the rolls that use game.random from
			// here on repeat for a given seed, including those made by the ChangeFloor call below.
			G.random = new Random(seed);
			if (floor != 0) {
				G.ChangeFloor(floor);
				host.Frames(125);
			}
			return host;
		}

		/// <summary>
		/// A snapshot of the text box log; the tests read its newest lines with Last and TakeLast.
		/// </summary>
		static List<string> Log(Host host) => host.manager.textBox.GetLogs().ToList();

		// A slow drag of one cell toward d (too slow to flick), then the turn settles.
		static void Step(Host host, IVector2 d) => Settle(host, $"drag {d.x * 40} {d.y * 40}");

		// A double tap on the player: the action of its cell, or a rest.
		static void DoubleTap(Host host) => Settle(host, "double 0 240");

		/// <summary>
		/// Runs the command, then allows 20 frames for the action to start. After that it steps up
		/// to 300 more frames until gameMode is back to Normal, and it gives up silently if that
		/// never happens.
		/// </summary>
		static void Settle(Host host, string command)
		{
			host.Run(command);
			host.Frames(20);
			for (int i = 0; i < 300 && G.gameMode != GameMode.Normal; ++i) {
				host.Frame();
			}
		}

		// The player put on a cell beside p that it can enter by the game's own rule, Map.isMovable
		// (p reached by a step toward the returned direction).
		static IVector2 Beside(IVector2 p)
		{
			// Tries the directions in Dir4Vector.vectors order and takes the first whose cell
			// behind p is movable. Stepping from that cell by d lands on p. First throws if no
			// neighbour is movable.
			var d = Dir4Vector.vectors.First(v => Map.isMovable(G.map[p - v]));
			Put(p - d);
			return d;
		}

		// The player on p, the floor emptied of monsters and items.
		static void Put(IVector2 p)
		{
			G.player.mapPosition = p;
			// Clearing the floor leaves the monsters and items the test adds as the only ones, so
			// logs and pickups come only from them.
			G.monsters.Clear();
			G.items.Clear();
		}

		static Monster AddMonster(IVector2 p, int id, bool awake = false)
		{
			// The wake state CreateMonster chose is overwritten, so the caller decides whether the
			// monster sleeps.
			var m = G.CreateMonster(p, id);
			m.isAwake = awake;
			G.monsters.Add(m);
			return m;
		}

		// An item of id on the floor at p, or in the bag when p is null.
		static Item AddItem(string id, int count, IVector2? p = null)
		{
			// A bag item still needs a map position, so it gets 0,0.
			var item = G.CreateItem(p ?? V(0, 0), ItemData.getItemId(id), count);
			(p == null ? G.player.items : G.items).Add(item);
			return item;
		}

		// A closed door with a room cell at door - d and a corridor at door + d.
		static (IVector2, IVector2) Doorway() => G.doors.SelectMany(o => Dir4Vector.vectors.Select(v => (o.mapPosition, v)))
			.First(t => G.map[t.mapPosition - t.v] == (int)Map.Type.Room && G.map[t.mapPosition + t.v] == (int)Map.Type.Corridor);

		/// <summary>
		/// The lowest monster id whose data carries flag; First throws when no monster has it.
		/// </summary>
		static int Id(MonsterFlag flag) => Enumerable.Range(0, MonsterData.MonsterCount).First(i => MonsterData.get(i).isFlag(flag));

		// The first room at least w x h.
		static Room RoomOf(int w, int h) => G.map.rooms.First(r => r.dx >= w && r.dy >= h);

		[Fact]
		public void NewGameStartsOnTheGroundFloorWithTheKit()
		{
			var host = Game();
			Assert.Equal(0, G.floorLevel);
			var p = G.player;
			// Gold, food, hp, hpMax and level are compared as one tuple, so a mismatch shows all
			// five.
			Assert.Equal((300, 1000, 15, 15, 1), (p.gold, p.food, p.hp, p.hpMax, p.level));
			// The bag in order, with each item's count and equipped state: the weapon, armor and
			// shield start worn, the potions do not.
			Assert.Equal(new[] { "pHeal 3 False", "pUnPoison 3 False", "wClub 1 True", "arLeather 1 True", "shLeather 1 True" },
				p.items.Select(i => i.id + " " + i.count + " " + i.isEquip));
			var screen = host.Show();
			Assert.Contains(S("GameOpening0"), screen);
			Assert.Contains(F("GameOpening1", "Hero"), screen);
			Assert.Contains(S("GameOpening2"), screen);
		}

		[Fact]
		public void WalkingStepsCellByCellAndOpensDoors()
		{
			var host = Game(-1, 2);
			var (door, d) = Doorway();
			Put(door - d);
			host.Frames(30);
			int food = G.player.food, turn = G.turnCount;
			// The first step onto the closed door opens it and moves the player onto it in the
			// same step, and the door cell then reads as Corridor.
			Step(host, d);
			Assert.Equal(door, G.player.mapPosition);
			Assert.Equal(S("GameOpenDoor"), Log(host).Last());
			Assert.Equal((int)Map.Type.Corridor, G.map[door]);
			Step(host, d);
			Assert.Equal(door + d, G.player.mapPosition);
			// Each of the two steps cost one food and one turn, so food is 2 lower and turnCount 2
			// higher.
			Assert.Equal((food - 2, turn + 2), (G.player.food, G.turnCount));

			var room = G.map.getRoom(door - d);
			// The room's top-left cell; the test expects at least one of its four neighbours to be
			// Wall, and First throws if none is.
			var corner = V(room.lx, room.ty);
			Put(corner);
			host.Frames(30);
			var wall = Dir4Vector.vectors.First(v => G.map[corner + v] == (int)Map.Type.Wall);
			food = G.player.food;
			Step(host, wall);
			// Walking into the wall leaves the player in place and costs no food.
			Assert.Equal((corner, food), (G.player.mapPosition, G.player.food));

			host.Run("tap 100 240");
			Assert.Equal(32768, G.player.dir);
			host.Run("tap 0 100");
			Assert.Equal(16384, G.player.dir);
			// A double tap on a plain room cell rests. The player stays put, food drops by 1 and
			// the turn count reaches turn + 3: two steps plus this rest, so the wall bump and the
			// two single taps cost no turn.
			DoubleTap(host);
			Assert.Equal((corner, food - 1, turn + 3), (G.player.mapPosition, G.player.food, G.turnCount));
		}

		[Fact]
		public void FlickGlidesOn()
		{
			var host = Game(-1, 3);
			// A room at least 7 cells wide, so the glide along its top row has space.
			var room = RoomOf(7, 1);
			Put(V(room.lx, room.ty));
			host.Frames(30);
			// An 80-pixel drag with no frames between is fast, unlike Step's, so it counts as a
			// flick. After 60 frames the player must have glided at least 3 cells along the row.
			host.Run("drag 80 0");
			host.Frames(60);
			Assert.InRange(G.player.mapPosition.x, room.lx + 3, room.lx + room.dx);
		}

		[Fact]
		public void PickUpsTakeGoldFoodAndItemsUpToSeventy()
		{
			var host = Game(-1, 4);
			var room = RoomOf(4, 1);
			var c = V(room.lx, room.ty);
			var d = V(1, 0);
			Put(c);
			AddItem("gold", 50, c + d);
			AddItem("food", 30, c + d * 2);
			var potion = AddItem("pHeal", 2, c + d * 3);
			host.Frames(30);
			int gold = G.player.gold, food = G.player.food;
			// Three steps along the row cross the gold, the food and the potion in that order, and
			// each is picked up as it is entered.
			for (int i = 0; i < 3; ++i) {
				Step(host, d);
			}
			host.Frames(30);
			Assert.Equal(new[] { F("GamePlayerGetGold", 50), F("GamePlayerGetFood", 30), F("GameItemGet", potion.NameWithCount) },
				Log(host).TakeLast(3));
			// Food is +30 from the pickup and -3 for the three steps.
			Assert.Equal((gold + 50, food + 30 - 3), (G.player.gold, G.player.food));
			Assert.Contains(potion, G.player.items);
			Assert.Empty(G.items);

			// Single arrows fill the bag to maxItemCount, so no further item fits.
			while (G.player.items.Count < MyGame.maxItemCount) {
				AddItem("wArrow", 1);
			}
			var left = AddItem("pHeal", 1, c + d);
			AddItem("gold", 20, c + d * 2);
			// Walking back, the first step lands on the 20 gold at c + 2d and the second on the
			// potion at c + d. With a full bag the potion stays on the floor, but the gold is
			// still taken, so gold ends 50 + 20 = 70 above the start.
			Step(host, -d);
			Step(host, -d);
			host.Frames(30);
			Assert.Equal(c + d, G.player.mapPosition);
			Assert.Equal(new[] { left }, G.items);
			Assert.Equal((MyGame.maxItemCount, gold + 70), (G.player.items.Count, G.player.gold));
		}

		[Fact]
		public void FightingKillsGainsAndMonstersFightBackWithTheirFlags()
		{
			var host = Game(-1, 5);
			var room = RoomOf(4, 4);
			var c = V(room.lx, room.ty);
			var d = V(1, 0);
			Put(c);
			// Monster id 0 one cell ahead, asleep, with its hp forced to 3 so the first blow's
			// damage can be read back as 3 - rat.hp.
			var rat = AddMonster(c + d, 0);
			rat.hp = rat.hpMax = 3;
			// One point short of NeedExp(1), so the kill below must raise the player to level 2.
			G.player.exp = Player.NeedExp(1) - 1;
			host.Frames(30);
			Step(host, d);
			Assert.Contains(F("AttackMonsterDamage", rat.Name, 3 - rat.hp), Log(host));
			// Still poisoned, it is the player's blow that kills it and gives the experience.
			rat.hp = 1;
			rat.isPoisoned = true;
			// Up to ten more blows; the loop stops as soon as the rat is dead.
			for (int i = 0; i < 10 && !rat.isDead; ++i) {
				Step(host, d);
			}
			Assert.Contains(F("MonsterKilled", rat.Name), Log(host));
			Assert.Contains(S("GamePlayerLevelUp"), Log(host));
			// Level 2 lifts hpMax from the starting 15 to 16.
			Assert.Equal((2, 16), (G.player.level, G.player.hpMax));
			// The experience gained lies between the monster's exp and 1.5 times it, with integer
			// division. For example, exp 5 allows 5 to 7.
			Assert.InRange(G.player.totalExp, rat.monsterData.exp, rat.monsterData.exp * 3 / 2);
			host.Frames(60);
			// Sixty frames later the dead rat has been removed from the monster list.
			Assert.DoesNotContain(rat, G.monsters);

			// A sleeping monster in the player's room wakes, comes and attacks. Monster keeps its
			// attack names from when the class was first used, so they are read from it.
			var attackNames = (string[])typeof(Monster).GetProperty("attackNameList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// Monster id 2 lies asleep two cells beyond the rat's old cell, so it has to wake and
			// walk in before it can hit.
			var chaser = AddMonster(c + d * 3, 2);
			// A log line counts as this monster's physical hit when it contains both the monster's
			// name and the physical attack name.
			Func<string, bool> attacked = name => Log(host).Any(l => l.Contains(name) && l.Contains(attackNames[(int)AttackType.Physical]));
			for (int i = 0; i < 30 && !attacked(chaser.Name); ++i) {
				DoubleTap(host);
			}
			Assert.True(chaser.isAwake && attacked(chaser.Name));
			// After its attack the chaser ends at axis distance 1 from the player at c.
			Assert.Equal(1, (chaser.mapPosition - c).axisDistance);

			// Monsters around the player with their flags; the log keeps only its newest lines.
			var p = c + V(1, 1);
			Put(p);
			G.player.hp = G.player.hpMax = 999;
			var flags = new[] { MonsterFlag.PushAway, MonsterFlag.Steal, MonsterFlag.Poison, MonsterFlag.Confuse, MonsterFlag.BreathFire, MonsterFlag.Magic };
			var at = new[] { p - d, p + V(0, -1), p + V(0, 1), p + d, p + V(0, 2), p + d * 2 };
			// The first four monsters stand next to p, while the breath and magic users stand two
			// cells away, so their attacks must reach across a gap. With 999 hp the player
			// survives up to 200 rests.
			var names = flags.Select((f, k) => AddMonster(at[k], Id(f), true).Name).ToArray();
			var signs = new Func<string, bool>[] {
				l => l == F("AttackPlayerPushAway", names[0]),
				l => l == F("AttackPlayerStealWho", names[1]),
				l => l == S("AttackPlayerPoisoned"),
				l => l == S("AttackPlayerConfused"),
				l => l.Contains(names[4]) && l.Contains(attackNames[(int)AttackType.BreathFire]),
				l => l.Contains(names[5]) && l.Contains(attackNames[(int)AttackType.MagicBegin]),
			};
			// Each flag, once matched, stays true, because older lines drop out of the log. The
			// loop ends when all six have shown or after 200 rests.
			var seen = new bool[signs.Length];
			for (int i = 0; i < 200 && seen.Contains(false); ++i) {
				DoubleTap(host);
				seen = signs.Select((sign, k) => seen[k] || Log(host).Any(sign)).ToArray();
			}
			Assert.DoesNotContain(false, seen);
		}

		[Fact]
		public void AThiefKilledOnAnItemGivesBackWhatItStole()
		{
			var host = Game(-1, 5);
			var c = G.player.mapPosition;
			// The player stands beside c and the thief on c, so a step toward d attacks it.
			var d = Beside(c);
			var thief = AddMonster(c, Id(MonsterFlag.Steal));
			thief.hp = 1;
			// Food already lies on c, so the thief dies on a cell that holds an item. Its loot
			// must still appear at c.
			AddItem("food", 10, c);
			thief.stolenItem = AddItem("pQuick", 2);
			// Taking the potion back out of the bag leaves the thief as its only holder.
			G.player.items.Remove(thief.stolenItem);
			for (int i = 0; i < 10 && !thief.isDead; ++i) {
				Step(host, d);
			}
			Assert.Contains(G.items, i => i.id == "pQuick" && i.count == 2 && i.mapPosition == c);

			// One that dies of poison inside a wall gives it back under the player.
			var wall = Dir4Vector.vectors.Select(v => G.player.mapPosition + v).First(p => G.map[p] == (int)Map.Type.Wall);
			thief = AddMonster(wall, Enumerable.Range(0, MonsterData.MonsterCount).First(i => MonsterData.get(i).isFlag(MonsterFlag.Steal) && MonsterData.get(i).isFlag(MonsterFlag.Through)));
			thief.hp = 1;
			thief.isPoisoned = true;
			thief.stolenItem = AddItem("pPower", 1);
			G.player.items.Remove(thief.stolenItem);
			// Poisoned and at 1 hp, the thief dies while the player rests.
			for (int i = 0; i < 10 && !thief.isDead; ++i) {
				DoubleTap(host);
			}
			host.Frames(30);
			// The stolen pPower comes back under the player and is picked up into the bag.
			Assert.Contains(G.player.items, i => i.id == "pPower");
		}

		[Fact]
		public void StairsLeadDownAndUpAndTheHoleWantsTheAmulet()
		{
			var host = Game();
			// Stepping onto the down stairs only announces them; the double tap descends.
			Step(host, Beside(G.map.DownStairsPosition));
			Assert.Equal(S("GameDownStairs"), Log(host).Last());
			DoubleTap(host);
			Assert.Equal(-1, G.floorLevel);
			// The arrival line puts the floor name from GetFloorTextJp between ～ marks.
			Assert.Equal("～ " + MyGame.GetFloorTextJp(false, -1) + " ～", Log(host).Last());
			Assert.Contains("B1F", host.Show());

			Step(host, Beside(G.map.UpStairsPosition));
			Assert.Equal(S("GameUpStairs"), Log(host).Last());
			DoubleTap(host);
			Assert.Equal(0, G.floorLevel);
			Assert.Equal("～ " + MyGame.GetFloorTextJp(false, 0) + " ～", Log(host).Last());

			// On floor 0 the up stairs lead out of the dungeon. Without the amulet the double tap
			// only logs three exit lines and the game is not cleared.
			Step(host, Beside(G.map.UpStairsPosition));
			Assert.Equal(S("GameExit"), Log(host).Last());
			DoubleTap(host);
			Assert.Equal(new[] { "  " + S("GameExit2"), " " + S("GameExit1"), S("GameExit0") }, Log(host).TakeLast(3));
			Assert.False(G.isGameClear);

			AddItem("aExit", 1);
			// The score is read before the clearing double tap, so the clear message is expected
			// to show that value.
			int score = G.GetFinalScore();
			DoubleTap(host);
			Assert.True(G.isGameClear);
			// Clearing swaps in a map of one room, 30 cells wide, and its up-stairs cell becomes
			// an Exit.
			Assert.Equal((1, 30), (G.map.rooms.Count, G.map.Width));
			Assert.Equal((int)Map.Type.Exit, G.map[G.map.UpStairsPosition]);
			Assert.Equal(new[] { "  " + S("GameClear2"), F("GameClear1", "Hero"), F("GameClear0", score) }, Log(host).TakeLast(3));
			Assert.Contains("Park", host.Show());
		}

		[Fact]
		public void MapButtonCyclesTheMinimapOfSeenCells()
		{
			var host = Game(-1, 6);
			var mini = host.manager.miniMapTexture;
			// The minimap starts at scale 4. Each OnClickMap click cycles it through 8, 13, hidden
			// (0) and back to 4.
			Assert.Equal(4, mini.scale);
			foreach (int scale in new[] { 8, 13, 0, 4 }) {
				host.Run("click OnClickMap");
				// At 0 the map section is missing from the screen dump, so mini.scale is compared
				// only for the non-zero steps.
				Assert.Equal(scale != 0, host.Show().Contains("map:"));
				Assert.True(scale == 0 || scale == mini.scale);
			}

			var screen = host.Show();
			// The text minimap's rows are the lines after "map:" that start with two spaces, with
			// that indent removed.
			var rows = screen.Substring(screen.IndexOf("map:\n") + 5).Split('\n').TakeWhile(l => l.StartsWith("  ")).Select(l => l.Substring(2)).ToList();
			int w = G.map.Width;
			// Seen cells are those that are visible and whose type value is Wall or above.
			var seen = Enumerable.Range(0, w * G.map.Height).Select(i => V(i % w, i / w)).Where(p => G.map.isVisible(p) && G.map[p] >= (int)Map.Type.Wall).ToList();
			int left = seen.Min(p => p.x), top = seen.Min(p => p.y);
			// The dump is cropped to the bounding box of the seen cells. Its row count is the box
			// height, each seen cell is one non-space character, and the player's cell, offset by
			// left and top, shows '@'.
			Assert.Equal(seen.Max(p => p.y) - top + 1, rows.Count);
			Assert.Equal(seen.Count, rows.Sum(r => r.Count(ch => ch != ' ')));
			var player = G.player.mapPosition;
			Assert.Equal('@', rows[player.y - top][player.x - left]);
		}

		[Fact]
		public void FieldReachesTheTileManagerAroundThePlayer()
		{
			var host = Game(-1, 7);
			var (door, d) = Doorway();
			var c = door - d;
			var room = G.map.getRoom(c);
			Put(c);
			// An awake monster one cell further into the room from c, on the side away from the
			// door.
			var near = AddMonster(c - d, 0, true);
			// A sleeping monster at the corner of another room that is not yet visible; it must
			// not be drawn. First throws if no such room exists.
			var far = AddMonster(G.map.rooms.Select(r => V(r.lx, r.ty)).First(p => !G.map.isVisible(p) && G.map.getRoom(p) != room), 1);
			// (d.y, d.x) and its negation are c's two neighbours across the door direction, and
			// the item goes on whichever of them is a room cell.
			var item = AddItem("pHeal", 1, new[] { V(d.y, d.x), V(-d.y, -d.x) }.Select(v => c + v).First(p => G.map[p] == (int)Map.Type.Room));
			host.Frames(30);
			int hp = near.hp;
			// A drag away from the door walks into the awake monster and attacks it, and the
			// damage number checked below comes from this blow.
			host.Run($"drag {-d.x * 40} {-d.y * 40}");
			host.Frames(20);
			// tileManager is private, so it is reached by reflection.
			var tiles = (TileManager)typeof(Manager).GetField("tileManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.manager);
			// Tiles are shifted so that the view position lands at 240,240. For example,
			// viewPosition (640, 320) gives an offset of (-400, -80).
			var offset = new Vector2(240, 240) - (Vector2)G.viewPosition;
			Assert.Equal(offset, tiles.offset);
			// A tile counts as drawing r when it sits at r's corner moved by the offset and is no
			// taller than r.
			Func<Rectangle, bool> at = r => tiles.tiles.Any(t => t.rect.x == r.x + offset.x && t.rect.y == r.y + offset.y && t.rect.height <= r.height);
			// Cells are 64 pixels square, so the room cell c is drawn at c times 64.
			Assert.True(at(new Rectangle(c.x * 64, c.y * 64, 64, 64)));
			Assert.True(at(G.doors.Single(o => o.mapPosition == door).dispRectangle));
			Assert.True(at(G.player.dispRectangle));
			Assert.Contains(tiles.tiles, t => t.sprite == near.monsterData.texture);
			Assert.DoesNotContain(tiles.tiles, t => t.sprite == far.monsterData.texture);
			Assert.Contains(tiles.tiles, t => t.sprite == item.kindInfo.texture);
			// The number shown for the hit is the hp the monster lost.
			Assert.Contains(tiles.texts, t => t.text == (hp - near.hp).ToString());
		}

		[Fact]
		public void TutorialPromptsShowOnTheirTilesAndOnlyWithTutorial()
		{
			var host = Game();
			// The move prompt is absent right after arrival and shows only after 180 more frames.
			Assert.DoesNotContain("Drag to move", host.Show());
			host.Frames(180);
			Assert.Contains("Drag to move", host.Show());
			Step(host, Beside(G.map.DownStairsPosition));
			// Each prompt belongs to the cell the player stands on: leaving a cell removes its
			// prompt and entering another shows that cell's prompt.
			Assert.DoesNotContain("Drag to move", host.Show());
			Assert.Contains("Double tap to go down the stairs", host.Show());
			Step(host, Beside(G.map.ShopPosition));
			Assert.Contains("Open the menu to shop", host.Show());
			Assert.DoesNotContain("Double tap to go down the stairs", host.Show());
			Step(host, Beside(G.map.UpStairsPosition));
			Assert.Contains("Double tap to leave the dungeon", host.Show());

			// The second game starts without a prefs file, and its tutorial is switched off
			// through the options screen.
			File.Delete(prefs);
			host = Game(tutorial: false);
			host.Frames(180);
			Step(host, Beside(G.map.UpStairsPosition));
			Assert.DoesNotContain("Double tap to leave the dungeon", host.Show());
			Assert.DoesNotContain("Drag to move", host.Show());
		}

		[Fact]
		public void EveryFloorJoinsItsRoomsAndSpawnsWhatItsDepthHolds()
		{
			// The game stays on floor 0 at first; the loop then visits floors -1 down to
			// -maxFloor, building each with ChangeFloor.
			var host = Game(0, 8);
			for (int floor = -1; floor >= -MyGame.maxFloor; --floor) {
				G.ChangeFloor(floor);
				host.Frames(61);
				var map = G.map;
				// A breadth-first flood fill from the player over the four neighbours that
				// Map.isMovablePlayer accepts, called with false as given.
				var seen = new HashSet<IVector2> { G.player.mapPosition };
				var queue = new Queue<IVector2>(seen);
				while (queue.Count > 0) {
					var c = queue.Dequeue();
					foreach (var n in Dir4Vector.vectors.Select(v => c + v).Where(n => Map.isMovablePlayer(map[n], false) && seen.Add(n))) {
						queue.Enqueue(n);
					}
				}
				// Every room's top-left cell, the up stairs and the shop must be reachable, and so
				// must the down stairs on every floor except the deepest.
				Assert.All(map.rooms, r => Assert.Contains(V(r.lx, r.ty), seen));
				Assert.Contains(map.UpStairsPosition, seen);
				Assert.Contains(map.ShopPosition, seen);
				Assert.True(floor == -MyGame.maxFloor || seen.Contains(map.DownStairsPosition));

				// Monsters of the floor, or of three floors deeper in a monster house (below floor 5).
				int f = -floor, house = Math.Min(f + 3, MyGame.maxFloor);
				Func<MonsterData, int, bool> on = (m, k) => m.startFloor <= k && k <= m.endFloor;
				Assert.True(G.monsters.Count >= 5);
				Assert.All(G.monsters, m => Assert.True(on(m.monsterData, f) || f > 5 && on(m.monsterData, house), m.Name + " on " + floor));
				// No item comes from deeper than the floor, and no amulet is ever spawned on a
				// floor.
				Assert.All(G.items, i => Assert.True(ItemData.get(i.itemId).floor <= f && i.itemKind != ItemKind.Amulet, i.id + " on " + floor));
			}
			G.ChangeFloor(0);
			host.Frames(61);
			// Back on floor 0 the floor holds no monsters and no items.
			Assert.Empty(G.monsters);
			Assert.Empty(G.items);
		}

		[Fact]
		public void PlayerDiesAtZeroHpAndTheAmuletBringsHimBackOnce()
		{
			var host = Game(-1, 9);
			Put(G.player.mapPosition);
			var amulet = AddItem("aResurrect", 1);
			// Each try sets hp to 1 with poison and then rests, up to 20 times, until the player
			// is dead.
			Action die = () => {
				for (int i = 0; i < 20 && !G.player.isDead; ++i) {
					G.player.hp = 1;
					G.player.isPoisoned = true;
					DoubleTap(host);
				}
			};
			die();
			Assert.True(G.player.isDead);
			Assert.Equal(F("GamePlayerDead0", "Hero") + " " + S("GamePlayerDead1"), Log(host).Last());
			// After 180 frames the amulet has brought the player back at 1 hp and is gone from the
			// bag.
			host.Frames(180);
			Assert.Equal(1, G.player.hp);
			Assert.DoesNotContain(amulet, G.player.items);
			Assert.Equal(new[] { "  " + S("GameResurrect1"), F("GameResurrect0", amulet.Name) }, Log(host).TakeLast(2));

			// The second death has no amulet left, so it is final.
			die();
			var p = G.player.mapPosition;
			host.Frames(180);
			// The tombstone stands at the centre of the player's 64-pixel cell. For example, p =
			// (3, 5) gives (224, 352).
			Assert.Contains(G.effects, e => e.kind == Effect.Kind.Tombstone && e.position == new FVector2(p.x * 64 + 32, p.y * 64 + 32));
			Assert.Equal((0, AppBarMode.GameOver), (G.player.hp, G.appBarMode));
			// After game over a drag no longer moves the player, and the log ends with the closing
			// line.
			host.Run("drag 100 0");
			host.Frames(180);
			Assert.Equal(p, G.player.mapPosition);
			Assert.Equal("                    - THE END -", Log(host).Last());
		}
	}
}
