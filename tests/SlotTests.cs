/*
 * Tests saving to and continuing from slot 1 by driving the game through Host text commands and
 * then reading the PlayerPrefs key "game00" and the screen text from Host.Show. Each test owns a
 * temp prefs file, and a new Host on that file stands for a restart, so only saved state survives
 * it. SlotList and NewGame bring a host to the slot list or into a fresh game. SaveBy empties the
 * slot first, so anything it reads back was written by the given commands. The tests read the
 * static Manager.game and StringResource, so the class joins the non-parallel "StringResource"
 * collection.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using Metrogue;
using UnityEngine;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
	/// <summary>
	/// Saving and continuing, driven through the host; a restart is a new Host on the same prefs file.
	/// </summary>
	[Collection("StringResource")]
	public class SlotTests : IDisposable
	{
		/// <summary>
		/// Path.GetTempFileName creates an empty file with a unique name, and xUnit builds a new
		/// instance for each test, so tests never share prefs.
		/// </summary>
		readonly string prefs = Path.GetTempFileName();

		/// <summary>
		/// xUnit calls Dispose after each test.
		/// </summary>
		public void Dispose() => File.Delete(prefs);

		// A new host on this test's prefs file, on the slot list.
		Host SlotList()
		{
			var host = new Host(prefs);
			host.Frames(130);
			host.Run("click OnClickGame");
			return host;
		}

		// A new game "Hero" in slot 1, arrived on its first floor.
		Host NewGame()
		{
			var host = SlotList();
			// The tap at 0 160 selects slot 1, the same point the other tests hold or double-tap
			// to reach that slot.
			foreach (var line in new[] { "tap 0 160", "click OnClickCreateOnSlotList", "type Hero", "click OnClickStart", "frames 80" }) { host.Run(line); }
			return host;
		}

		/// <summary>
		/// Blank lines are dropped, so assertions only match visible rows.
		/// </summary>
		static string[] Lines(Host host) => host.Show().Split('\n', StringSplitOptions.RemoveEmptyEntries);

		// A drag that walks the player one cell onto a neighbour it can enter by the game's own
		// rule, Map.isMovable: a room, corridor, stairs, hole or shop cell.
		static string Step()
		{
			// First throws if no neighbour is movable; a step of (1, 0) becomes "drag 100 0".
			var v = Dir4Vector.vectors.First(d => Map.isMovable(Manager.game.map[Manager.game.player.mapPosition + d]));
			return "drag " + v.x * 100 + " " + v.y * 100;
		}

		// Clears slot 1, runs the commands and returns what they wrote there.
		static MyGameS SaveBy(Host host, params string[] lines)
		{
			// Emptying the slot first means a non-empty read can only come from a save made by
			// these commands.
			PlayerPrefs.SetString("game00", string.Empty);
			foreach (var line in lines) { host.Run(line); }
			return MyGame.Deserialize(PlayerPrefs.GetString("game00"));
		}

		static string Confirm() => string.Format(StringResource.GetString("SlotListConfirm"), 1);

		[Fact]
		public void AutosavesOnArrivalMenuCloseBackgroundAndBack()
		{
			var host = NewGame();
			// On the down stairs, the double tap takes the player down, and the arrival save
			// records floor -1, where the first floor is 0.
			Manager.game.player.mapPosition = Manager.game.map.DownStairsPosition;
			Assert.Equal(-1, SaveBy(host, "double 0 240", "frames 200").floorLevel);
			// A Normal mode in the save shows it was written after the menu closed.
			Assert.Equal(GameMode.Normal, SaveBy(host, "click OnClickMenu", "frames 30", "click OnClickMenu", "frames 30").gameMode);
			SaveBy(host, "pause");
			// The pause save must match the live game's serialization exactly.
			Assert.Equal(Manager.game.Serialize(), PlayerPrefs.GetString("game00"));
			Assert.Equal(-1, SaveBy(host, "key escape").floorLevel);
			// Back saves and leaves to the slot list, which shows the new floor.
			Assert.Contains(Lines(host), l => l.StartsWith("> 1 Hero " + MyGame.GetFloorTextJp(false, -1)));
		}

		[Fact]
		public void ContinuesTheSameGameAfterARestart()
		{
			var host = NewGame();
			host.Run(Step());
			host.Frames(30);
			// Keeps the block from the "log:" line up to the first bracketed button line, so only
			// the log is compared across the restart.
			string Screen(Host h) => string.Join("\n", Lines(h).SkipWhile(l => l != "log:").TakeWhile(l => !l.StartsWith("[")));
			string before = Screen(host);
			int turn = Manager.game.turnCount;
			// A positive turn count proves the drag moved the player.
			Assert.True(turn > 0);
			host.Run("key escape");

			host = SlotList();
			// The slot row lists the marker, slot number, name, floor text, level 1 and the turn
			// count that was saved.
			Assert.Contains("> 1 Hero " + MyGame.GetFloorTextJp(false, 0) + " " + StringResource.GetString("GameLevel") + " 1 " + StringResource.GetString("GameTurn") + " " + turn, Lines(host));
			host.Run("double 0 160");
			Assert.Equal(before, Screen(host));
			host.Run(Step());
			host.Frames(30);
			// The continued game keeps playing, not just displaying.
			Assert.True(Manager.game.turnCount > turn);
		}

		[Fact]
		public void HoldOrEraseAsksThenErasesOrKeeps()
		{
			// With no slot chosen, Erase asks nothing.
			var host = SlotList();
			host.Run("click OnClickEraseOnSlotList");
			Assert.DoesNotContain(string.Format(StringResource.GetString("SlotListConfirm"), 0), Lines(host));

			// Saving and leaving fills slot 1 in the shared prefs file, so the next host's list
			// shows it.
			NewGame().Run("key escape");
			host = SlotList();
			host.Run("hold 0 160");
			Assert.Contains(Confirm(), Lines(host));
			// Cancel closes the dialog and leaves the slot intact.
			host.Run("click OnClickCancelOnConfirmDialog");
			Assert.Contains(Lines(host), l => l.StartsWith("> 1 Hero"));
			Assert.DoesNotContain(Confirm(), Lines(host));
			// The slot is still selected, so Erase asks again, and confirming clears it.
			host.Run("click OnClickEraseOnSlotList");
			host.Run("click OnClickEraseOnConfirmDialog");
			Assert.Contains("> 1 ----", Lines(host));
			// A fresh host shows the erase reached the prefs file.
			Assert.Contains("> 1 ----", Lines(SlotList()));
		}

		[Fact]
		public void BackClosesTheMenuFirstThenSavesAndLeaves()
		{
			var host = NewGame();
			host.Run("click OnClickMenu");
			host.Frames(30);
			// The first back only closes the menu: the menu button stays and the mode returns to
			// Normal.
			host.Run("key escape");
			host.Frames(30);
			Assert.Contains("[x] Menu", Lines(host));
			Assert.Equal(GameMode.Normal, Manager.game.gameMode);
			// Reset saves the current game and returns to the slot list.
			SaveBy(host, "click OnClickReset");
			Assert.Equal(Manager.game.Serialize(), PlayerPrefs.GetString("game00"));
			Assert.Contains(Lines(host), l => l.StartsWith("> 1 Hero"));
		}

		// Walks public instance fields, list and array elements; names the first field that differs.
		static string Diff(object expected, object actual, string path)
		{
			// Two nulls count as equal; a null on one side names the path.
			if (expected == null || actual == null) { return expected == actual ? null : path; }
			Type t = expected.GetType();
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) { return expected.Equals(actual) ? null : path; }
			if (expected is IList e) {
				var a = (IList)actual;
				// A count mismatch names the list itself; otherwise the first differing element is
				// named with a path such as "logs[3]".
				return e.Count != a.Count ? path : Enumerable.Range(0, e.Count).Select(i => Diff(e[i], a[i], path + "[" + i + "]")).FirstOrDefault(d => d != null);
			}
			// Other types recurse on public instance fields only, so properties and non-public
			// fields are never compared.
			return t.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => Diff(f.GetValue(expected), f.GetValue(actual), path + "." + f.Name)).FirstOrDefault(d => d != null);
		}

		static MyGameS Snapshot()
		{
			var s = MyGameS.FromMyGame(Manager.game);
			// The logs are taken from the on-screen text box, so the comparison covers what the
			// player saw.
			s.logs = Manager.instance.textBox.GetLogs();
			return s;
		}

		[Fact]
		public void ContinuedGameEqualsTheSavedOneFieldByField()
		{
			var host = NewGame();
			var game = Manager.game;
			// A monster and an item are added so those lists are non-empty when saved.
			game.monsters.Add(game.CreateMonster(game.player.mapPosition + new IVector2(0, -2), 1));
			game.items.Add(game.CreateItem(game.player.mapPosition + new IVector2(-1, -1)));
			foreach (var line in new[] { "click OnClickMenu", "frames 30", "click OnClickMenu", "frames 30", "key escape" }) { host.Run(line); }
			var saved = Snapshot();
			// Every compared collection must have entries, or Diff would pass over empty lists.
			Assert.True(saved.monsters.Count > 0 && saved.items.Count > 0 && saved.shopItems.Count > 0 && saved.player.items.Count > 0 && saved.logs.Length > 0);

			SlotList().Run("click OnClickStartOnSlotList");
			// Continuing must build a new game object rather than reuse the live one.
			Assert.NotSame(game, Manager.game);
			var continued = Snapshot();
			// Only the frame count and the log's slide move in the frame the continue runs.
			var diffs = typeof(MyGameS).GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => Diff(f.GetValue(saved), f.GetValue(continued), f.Name));
			Assert.Equal(new[] { "logSlideY", "playFrame" }, diffs.Where(d => d != null));
		}

		[Fact]
		public void AnUnreadableSlotShowsEmpty()
		{
			NewGame().Run("key escape");
			string good = PlayerPrefs.GetString("game00");
			// game01 and game02 are slots 2 and 3: one holds text that is not a save, the other
			// the first half of a good one.
			PlayerPrefs.SetString("game01", "garbage!");
			PlayerPrefs.SetString("game02", good.Substring(0, good.Length / 2));
			// Save flushes to the prefs file, so the next host reads these values.
			PlayerPrefs.Save();
			var screen = Lines(SlotList());
			Assert.Contains(screen, l => l.StartsWith("> 1 Hero"));
			Assert.Contains("  2 ----", screen);
			Assert.Contains("  3 ----", screen);
		}
	}
}
