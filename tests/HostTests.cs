/*
 * Drives the title flow through Host: the boot splash, the options page and its saved choices, the
 * website button, the save-slot list and the name page up to the first game screen. Each test
 * builds a Host on its own prefs file, advances it with Frames and Run commands, and reads the
 * rendered screen back as lines. In those lines "[x]" marks an enabled button, "[ ]" a disabled
 * one and a trailing " *" the selected choice. A second Host on the same prefs file is how the
 * tests check that a choice survives a restart.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using Metrogue;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The first screens, driven through the host as the example program drives them. The host
	/// sets process-wide state (PlayerPrefs, the string table, the console), so these share the
	/// non-parallel collection.
	/// </summary>
	[Collection("StringResource")]
	public class HostTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets a prefs file name of its
		/// own; nothing here creates the file.
		/// </summary>
		readonly string prefs = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "host-" + Guid.NewGuid() + ".txt");

		/// <summary>
		/// File.Delete does not throw when the host never wrote the file.
		/// </summary>
		public void Dispose() => File.Delete(prefs);

		// A new host on this test's prefs file, past the boot splash.
		Host Title()
		{
			var host = new Host(prefs);
			// 130 frames clear the splash: it is still up after 60 and the title shows by 130, as
			// BootSplashThenTitle checks.
			host.Frames(130);
			return host;
		}

		/// <summary>
		/// S reads the table in whatever language is current.
		/// </summary>
		static string S(string key) => StringResource.GetString(key);
		/// <summary>
		/// US reads the "US" table directly, for screens shown after English has been chosen.
		/// </summary>
		static string US(string key) => StringResource.GetString("US", key);

		/// <summary>
		/// Empty lines are dropped, so asserts match whole non-blank lines of the rendered screen.
		/// </summary>
		static string[] Lines(Host host) => host.Show().Split('\n', StringSplitOptions.RemoveEmptyEntries);

		[Fact]
		public void BootSplashThenTitle()
		{
			var host = new Host(prefs);
			host.Frames(60);
			Assert.Equal(new[] { "Metrogue" }, Lines(host));
			host.Frames(70);
			var screen = Lines(host);
			Assert.Contains("[x] " + S("Game"), screen);
			Assert.Contains("[x] " + S("Options"), screen);
			Assert.Contains("[x] " + S("Website"), screen);
		}

		[Fact]
		public void OptionsPersistAndDebugResetClearsThem()
		{
			var host = Title();
			host.Run("click OnClickOption");
			host.Run("click OnClickEnglishOnOption");
			host.Run("click OnClickTutorialOffOption");
			var screen = Lines(host);
			Assert.Contains(US("OptionsTitle"), screen);
			Assert.Contains("[x] English *", screen);
			Assert.Contains("[x] " + US("OptionOff") + " *", screen);
			// Escape leaves the options with the choices kept, and the title now reads from the US
			// table.
			host.Run("key escape");
			Assert.Contains("[x] " + US("Game"), Lines(host));

			// A new host on the same prefs file still shows both choices, so they were saved.
			host = Title();
			host.Run("click OnClickOption");
			screen = Lines(host);
			Assert.Contains("[x] English *", screen);
			Assert.Contains("[x] " + US("OptionOff") + " *", screen);
			host.Run("click OnClickJapaneseOnOption");
			host.Run("click OnClickTutorialOnOption");
			screen = Lines(host);
			Assert.Contains("[x] 日本語 *", screen);
			Assert.Contains("[x] " + S("OptionOn") + " *", screen);
			// These later choices are cancelled and the debug reset runs, so the next start must
			// come up in Japanese with the tutorial on.
			host.Run("click OnClickEnglishOnOption");
			host.Run("click OnClickTutorialOffOption");
			host.Run("click OnClickCancelOnOption");
			host.Run("click OnClickDebugReset");
			host.Run("quit");

			host = Title();
			Assert.True(StringResource.isJapanese && Manager.isTutorial);
			Assert.Contains("[x] " + S("Game"), Lines(host));
		}

		[Fact]
		public void WebsiteOpensTheAddress()
		{
			// Run returns the host's output text for the command, here the line that requests the
			// URL.
			Assert.StartsWith("OpenURL: http", Title().Run("click OnClickHomePage"));
		}

		[Fact]
		public void SlotListSelectsPersistsAndLeaves()
		{
			var host = Title();
			host.Run("click OnClickGame");
			// Ten slots are listed, all empty ("----").
			Assert.Equal(10, Lines(host).Count(l => l.EndsWith(" ----")));
			Assert.Contains("  2 ----", Lines(host));
			// A tap at y 260 selects slot 2, marked by "> ", and Create becomes enabled.
			host.Run("tap 0 260");
			Assert.Contains("> 2 ----", Lines(host));
			Assert.Contains("[x] " + S("Create"), Lines(host));
			host.Run("quit");

			// The selected slot survives a restart on the same prefs.
			host = Title();
			host.Run("click OnClickGame");
			Assert.Contains("> 2 ----", Lines(host));
			// Cancel and escape both return to the title.
			host.Run("click OnClickCancelOnSlotList");
			Assert.Contains("[x] " + S("Game"), Lines(host));
			host.Run("click OnClickGame");
			host.Run("key escape");
			Assert.Contains("[x] " + S("Game"), Lines(host));

			host.Run("click OnClickGame");
			// A double tap at y 460 opens the name page for slot 4; cancelling returns to the list
			// with slot 4 selected.
			host.Run("double 0 460");
			Assert.Contains(S("NameInputPageTitle"), Lines(host));
			host.Run("click OnClickCancel");
			Assert.Contains("> 4 ----", Lines(host));
			host.Run("click OnClickCreateOnSlotList");
			Assert.Contains(S("NameInputPageTitle"), Lines(host));
		}

		[Fact]
		public void NamePageChecksTheNameAndStartsAGame()
		{
			var host = Title();
			host.Run("click OnClickGame");
			// The name starts as the anonymous default, with its length shown and colour 0 of 21.
			host.Run("double 0 210");
			var screen = Lines(host);
			Assert.Contains("[" + S("NameInputAnonymous") + "]", screen);
			Assert.Contains(S("NameInputAnonymous").Length.ToString(), screen);
			Assert.Contains("colour 0 of 21", screen);

			// An empty name disables Start, and a click on it is reported as disabled.
			host.Run("type");
			Assert.Contains("[ ] " + S("Start"), Lines(host));
			Assert.Contains("OnClickStart: disabled", host.Run("click OnClickStart"));

			// 16 characters turn the count and the name red, and Start keeps the page open; random
			// names stay within 1 to 15 characters.
			host.Run("type ABCDEFGHIJKLMNOP");
			Assert.Contains("16 (red)", Lines(host));
			Assert.Contains("[ABCDEFGHIJKLMNOP] (red)", Lines(host));
			host.Run("click OnClickStart");
			Assert.Contains(S("NameInputPageTitle"), Lines(host));

			host.Run("click OnClickRandom");
			// The name is the only bracketed line that is not a button.
			var name = Lines(host).Single(l => l.StartsWith("[") && l.EndsWith("]") && !l.StartsWith("[x]") && !l.StartsWith("[ ]"));
			Assert.InRange(name.Length - 2, 1, 15);
			host.Run("click OnClickColorButton 9");
			Assert.Contains("colour 9 of 21", Lines(host));

			// Cancel goes back to the slot list, and Create there reopens the name page.
			host.Run("click OnClickCancel");
			Assert.Contains(S("SlotListTitle"), Lines(host));
			host.Run("click OnClickCreateOnSlotList");
			host.Run("type Hero");
			host.Run("click OnClickStart");
			// 60 frames after Start, the game screen shows the log, the menu button, the hero's
			// name and the map with the '@' player.
			host.Frames(60);
			screen = Lines(host);
			Assert.Contains("log:", screen);
			Assert.Contains("[x] Menu", screen);
			Assert.Contains(screen, l => l.Contains("Hero"));
			Assert.Contains("map:", screen);
			Assert.Contains(screen, l => l.Contains('@'));
		}
	}
}
