/*
 * Builds in code the object tree that Manager's serialized fields point at, then drives the game
 * with no player. The constructor creates each canvas and prefab and hands each named object to
 * the Manager field of the same name through reflection. It also wires every button to a Manager
 * method and runs Awake and then Start on all behaviours. Run splits one command line and routes
 * it to Frames, Click, Type, Touch or Key, each of which ends by running frames, and captures what
 * they print. Show walks the same tree and prints the visible screen as text, reading the buttons
 * and cursors tables filled during building.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Metrogue;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Does Unity's part for the game: builds the scene Manager's serialized fields expect, wires the
	/// buttons, runs frames, feeds commands and prints the screen as text.
	/// </summary>
	public class Host
	{
		/// <summary>
		/// Reflection flags for Manager's fields and the behaviours' Unity messages, which may be
		/// private, so non-public members are included.
		/// </summary>
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public readonly Manager manager;
		/// <summary>
		/// Set only by the quit command; Program stops reading input once it is true.
		/// </summary>
		public bool isQuit { get; private set; }
		/// <summary>
		/// Objects made with no parent, in creation order. All, Behaviours and Show start their
		/// walks here. The prefabs are made outside this list, so they are never updated or
		/// printed.
		/// </summary>
		readonly List<GameObject> roots = new List<GameObject>();
		// Manager method name -> the button that calls it and what pressing it does.
		readonly Dictionary<string, (Button button, Action press)> buttons = new Dictionary<string, (Button, Action)>();
		// A list's root -> its cursor (shown or not) and the transform whose y marks the selected row.
		readonly Dictionary<Transform, (GameObject cursor, RectTransform row)> cursors = new Dictionary<Transform, (GameObject, RectTransform)>();
		/// <summary>
		/// Keys queued by Key. Frame hands them to Input for exactly one frame and then empties the
		/// list.
		/// </summary>
		readonly List<KeyCode> keys = new List<KeyCode>();
		/// <summary>
		/// Kept for later lookups: Click finds colour buttons among colorListRoot's children, and
		/// Show turns colorCursor's position into a colour index.
		/// </summary>
		readonly RectTransform colorListRoot, colorCursor;

		/// <summary>
		/// prefsPath is applied before Manager exists, so anything Manager reads from prefs during
		/// Awake or Start comes from that file.
		/// </summary>
		public Host(string prefsPath = null)
		{
			if (prefsPath != null) { PlayerPrefs.path = prefsPath; }
			// Manager must exist first, because every later Set and F call writes into this one
			// instance.
			var managerObject = Root("Manager");
			manager = managerObject.AddComponent<Manager>();
			// Set needs Manager's exact field name: GetField returns null for an unknown name, and
			// SetValue on that null throws.
			Set("renderTextureSize", 960);
			Set("stringList", Entity_StringList.FromTsv(Resources.Load<TextAsset>("StringList").text));
			// Blank 64 by 64 sprites, one per monster and one per item kind, so the sprite arrays
			// have the lengths Manager indexes into.
			Set("monsterSprites", Sprites(MonsterData.MonsterCount));
			Set("itemSprites", Sprites((int)ItemKind.Count));
			F<AudioSource>("audioSource", managerObject.transform);
			// F returns the Camera, and ViewCamera, ColorCorrectionRamp and TileManager are then
			// added to that same camera object.
			var camera = F<Camera>("cameraView", Root("Camera").transform);
			Set("viewCamera", camera.gameObject.AddComponent<ViewCamera>());
			Set("colorCorrectRamp", camera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionRamp>());
			Set("tileManager", camera.gameObject.AddComponent<TileManager>());
			Set("viewCanvasScaler", Root("ViewCanvas").AddComponent<CanvasScaler>());

			// A null parent makes each canvas a scene root of its own, so it is walked by Frame
			// and Show.
			var boot = F<RectTransform>("CanvasBoot", null);
			Label("logo", boot, "Metrogue");
			F<Image>("imageBootFade", boot);

			var title = F<RectTransform>("CanvasTitle", null);
			Label("logo", title, "Metrogue");
			C("buttonGame", title, "OnClickGame");
			C("buttonOptions", title, "OnClickOption");
			C("buttonWebsite", title, "OnClickHomePage");
			C("buttonDebugReset", title, "OnClickDebugReset", "Debug reset");

			var slots = F<RectTransform>("CanvasSlotList", null);
			F<Text>("textTitleSlot", slots);
			// Panel sets the touch area's sizeDelta, which Pointer and drag use as the panel size.
			// Here y runs from 0 at the top to 800 at the bottom.
			Panel("slotInputPanel", slots, 800f);
			var slotRowRoot = F<RectTransform>("slotRowRoot", slots);
			// The slot cursor sits inside slotCursorRow. Show picks out the selected slot row by
			// comparing each row's y with slotCursorRow's y, and uses the cursor's own active
			// state to decide whether any row is selected.
			var slotCursorRow = Make("slotCursorRow", slotRowRoot);
			var slotCursor = F<Image>("slotCursor", slotCursorRow);
			cursors[slotRowRoot] = (slotCursor.gameObject, slotCursorRow);
			F<Image>("imageScrollBarSlot", slots);
			C("buttonCancelSlot", slots, "OnClickCancelOnSlotList");
			C("buttonStartSlot", slots, "OnClickStartOnSlotList");
			C("buttonCreateSlot", slots, "OnClickCreateOnSlotList");
			// Manager holds no field for it, so its label is the scene's own and it is always enabled.
			C("buttonEraseSlot", slots, "OnClickEraseOnSlotList", "Erase");
			// The dialog is a child of the slot list canvas, so Show prints it only while that
			// canvas is active.
			var dialog = F<RectTransform>("confirmDialog", slots);
			F<Text>("confirmText", dialog);
			C("buttonEraseDialog", dialog, "OnClickEraseOnConfirmDialog");
			C("buttonCancelDialog", dialog, "OnClickCancelOnConfirmDialog");

			var nameInput = F<RectTransform>("CanvasNameInput", null);
			F<Text>("textTitleNameInput", nameInput);
			F<Text>("textInfoNameInput", nameInput);
			F<Text>("textNameNameInput", nameInput);
			F<RawImage>("imageNamePrefix", nameInput);
			var input = F<InputField>("inputFieldName", nameInput);
			// InputField displays through its textComponent. Show reads that component's colour to
			// mark the name red.
			input.textComponent = Make("text", input.transform).gameObject.AddComponent<Text>();
			F<Text>("textInputNameCount", nameInput);
			F<Text>("textNoticeNameInput", nameInput);
			C("buttonRandom", nameInput, "OnClickRandom");
			F<Text>("textColorNameInput", nameInput);
			F<RawImage>("imageColorPrefix", nameInput);
			colorListRoot = F<RectTransform>("colorListRoot", nameInput);
			colorCursor = F<RectTransform>("colorCursor", nameInput);
			C("buttonStartNameInput", nameInput, "OnClickStart");
			C("buttonCancelNameInput", nameInput, "OnClickCancel");

			var option = F<RectTransform>("CanvasOption", null);
			F<Text>("textTitleOptions", option);
			Label("language", option, "Language");
			C("buttonJapanese", option, "OnClickJapaneseOnOption", "日本語");
			C("buttonEnglish", option, "OnClickEnglishOnOption", "English");
			F<Text>("textTutorial", option);
			C("buttonTutorialOn", option, "OnClickTutorialOnOption");
			C("buttonTutorialOff", option, "OnClickTutorialOffOption");
			C("buttonCancelOptions", option, "OnClickCancelOnOption");

			// Canvas1: the header bar and the field.
			var canvas1 = F<RectTransform>("Canvas1", null);
			// Each name that matches a Manager field is filled by F. A name with no matching field
			// still creates the object but leaves Manager untouched.
			foreach (var text in new[] { "textFloor", "textLevel", "textItem", "textFood", "textGold", "textHp", "textFps" }) { F<Text>(text, canvas1); }
			foreach (var bar in new[] { "imageHpBarDamage", "imageHpBar", "imageExpBar" }) { F<Image>(bar, canvas1); }
			var banner = F<RectTransform>("statusBannerRoot", canvas1);
			banner.gameObject.AddComponent<Image>();
			F<Text>("textStatusBanner1", banner);
			F<Text>("textStatusBanner2", banner);
			// Manager's rawImagesMain is an array, so the four images are built here and set as
			// one value rather than matched by name.
			Set("rawImagesMain", Enumerable.Range(0, 4).Select(i => Make("rawImageMain" + i, canvas1).gameObject.AddComponent<RawImage>()).ToArray());
			// Touch positions on the field are measured against this 480 by 480 panel.
			Panel("inputPanel", canvas1, 480f);

			// Canvas2: the log, the minimap, the field's buttons, the hints and the info window.
			var canvas2 = F<RectTransform>("Canvas2", null);
			var textBox = F<DownScrollTextBox>("textBox", canvas2);
			// The text box and the minimap need child components of their own, which are made here
			// and assigned directly.
			textBox.text = Make("text", textBox.transform).gameObject.AddComponent<Text>();
			var miniMap = F<MiniMapTexture>("miniMapTexture", canvas2);
			miniMap.rawImage = Make("rawImage", miniMap.transform).gameObject.AddComponent<RawImage>();
			miniMap.playerChip = Make("playerChip", miniMap.transform).gameObject.AddComponent<Image>();
			// F cannot put a CommandButton into Manager's Button field, so B sets that field to
			// the plain Button afterwards.
			B(C("buttonMenu", canvas2, "OnClickMenu", "Menu"));
			C("buttonMap", canvas2, "OnClickMap", "Map");
			// Info is held rather than clicked. OnPressInfo and OnReleaseInfo are registered
			// against the same button, so Click applies the hidden and disabled checks to them
			// too.
			var info = C("buttonInfo", canvas2, "OnClickInfo", "Info").button;
			buttons["OnPressInfo"] = (info, Call("OnPressInfo"));
			buttons["OnReleaseInfo"] = (info, Call("OnReleaseInfo"));
			C("buttonReset", canvas2, "OnClickReset", "Back");
			var prompt = F<PromptPanel>("promptPanel", canvas2);
			// Each hint is a label named by its own text, so Show prints the hint text whenever
			// its object is active.
			prompt.promptDragMove = Hint(prompt, "Drag to move");
			prompt.promptPageSlideL = Hint(prompt, "< Slide to turn the page");
			prompt.promptPageSlideR = Hint(prompt, "Slide to turn the page >");
			prompt.promptStairs = Hint(prompt, "Double tap to go down the stairs");
			prompt.promptExit = Hint(prompt, "Double tap to leave the dungeon");
			prompt.promptShop = Hint(prompt, "Open the menu to shop");
			prompt.promptMap = Hint(prompt, "Tap Map to change the map size");
			prompt.promptCamp = Hint(prompt, "Open the menu to use items");
			prompt.promptInfo = Hint(prompt, "Hold Info to see your equipment");
			var infoPanel = F<InfoPanel>("infoPanel", canvas2);
			infoPanel.equipRoot = Make("equipRoot", infoPanel.transform);
			// Rows fills every StatusRow field of the info panel by reflection.
			Rows(infoPanel);

			// Canvas3: the item menu; Manager's menuRoot is the menu panel's own object.
			var canvas3 = F<RectTransform>("Canvas3", null);
			var menu = F<MenuPanel>("menuPanel", canvas3);
			var m = menu.transform;
			var titles = F<RectTransform>("pageTitlesRoot", m);
			// Each tab is a Text with a Button on the same object. IsHidden checks that Text's
			// enabled flag, so a tab whose title is hidden cannot be clicked. The width is 14
			// units per character; for example, "Status" is 84 by 24.
			menu.textTitles = new[] { ("Shop", "OnClickShopTab"), ("Item", "OnClickItemTab"), ("Equip", "OnClickEquipTab"), ("Status", "OnClickStatusTab") }.Select(t =>
			{
				var tab = Label("tab" + t.Item1, titles, t.Item1);
				tab.rectTransform.sizeDelta = new Vector2(t.Item1.Length * 14f, 24f);
				Wire(tab.gameObject.AddComponent<Button>(), t.Item2);
				return tab;
			}).ToArray();
			// The menu's touch panel is 480 by 480, the same as the field's.
			Panel("menuInputPanel", m, 480f);
			var pageShop = F<RectTransform>("pageShop", m);
			// ListRoot records each list root with its cursor, so Show can mark the selected row
			// and apply the scroll mask.
			ListRoot("shopItemRoot", "shopItemCursor", pageShop);
			menu.imageScrollBarShop = Make("imageScrollBarShop", pageShop).gameObject.AddComponent<Image>();
			var pageItem = F<RectTransform>("pageItem", m);
			ListRoot("itemRoot", "itemCursor", pageItem);
			menu.imageScrollBarItem = Make("imageScrollBarItem", pageItem).gameObject.AddComponent<Image>();
			ListRoot("equipRoot", "equipCursor", F<RectTransform>("pageEquip", m));
			// The status page hangs below pageStatus, and Rows gives it one StatusRow per
			// StatusRow field.
			var status = Make("statusPage", F<RectTransform>("pageStatus", m)).gameObject.AddComponent<StatusPage>();
			menu.statusPage = status;
			status.textName = Label("textName", status.transform, "");
			Rows(status);
			var commandShop = F<RectTransform>("commandShop", m);
			menu.buttonBuy = C("buttonBuy", commandShop, "OnClickBuy");
			var commandItem = F<RectTransform>("commandItem", m);
			menu.buttonUse = C("buttonUse", commandItem, "OnClickUse");
			menu.buttonEquip = C("buttonEquip", commandItem, "OnClickEquip");
			menu.buttonItemEquipOut = C("buttonItemEquipOut", commandItem, "OnClickItemEquipOut");
			menu.buttonThrow = C("buttonThrow", commandItem, "OnClickThrow");
			menu.buttonDrop = C("buttonDrop", commandItem, "OnClickDrop");
			menu.buttonSell = C("buttonSell", commandItem, "OnClickSell");
			menu.buttonIdentify = C("buttonIdentify", commandItem, "OnClickIdentify");
			menu.buttonShopIdentify = C("buttonShopIdentify", commandItem, "OnClickShopIdentify");
			menu.buttonEquipEquipOut = C("buttonEquipEquipOut", F<RectTransform>("commandEquip", m), "OnClickEquipEquipOut");
			// Created only so that Manager's field of this name is filled.
			F<RectTransform>("commandStatus", m);

			// Prefabs: objects outside the scene that Manager clones.
			Set("itemRowPrefab", ItemRowPrefab());
			Set("itemRowMiniPrefab", ItemRowPrefab());
			// The slot row prefab is not a root, so it is never updated or shown itself.
			var slotRow = new GameObject("SlotRow").AddComponent<SlotRow>();
			slotRow.textNumber = Label("textNumber", slotRow.transform, "");
			slotRow.textName = Label("textName", slotRow.transform, "");
			slotRow.textFloor = Label("textFloor", slotRow.transform, "");
			slotRow.textLevel = Label("textLevel", slotRow.transform, "");
			slotRow.textTurn = Label("textTurn", slotRow.transform, "");
			Set("slotRowPrefab", slotRow.gameObject);
			var colorButton = new GameObject("ColorButton").AddComponent<ColorButton>();
			colorButton.gameObject.AddComponent<Button>();
			colorButton.imageColor = colorButton.gameObject.AddComponent<Image>();
			colorButton.rectTransform = (RectTransform)colorButton.transform;
			Set("colorButtonPrefab", colorButton.gameObject);

			// Every Awake runs before any Start. Behaviours is collected again for Start, so
			// objects activated during Awake are included. A behaviour lacking a message is
			// skipped, because Invoke finds no method and returns null.
			foreach (var behaviour in Behaviours()) { Invoke(behaviour, "Awake"); }
			foreach (var behaviour in Behaviours()) { Invoke(behaviour, "Start"); }
			// The colour buttons are found under colorListRoot only once Start has run. Each one's
			// Button is wired to its own OnClick here rather than through Wire, so none is in
			// buttons, and Click finds them by index instead.
			for (int i = 0; i < colorListRoot.childCount; i++)
			{
				var clone = colorListRoot.GetChild(i).GetComponent<ColorButton>();
				clone.GetComponent<Button>().onClick.AddListener(clone.OnClick);
			}
		}

		/// <summary>
		/// Runs one command line and returns what it printed (with the game's own Debug.Log and
		/// OpenURL lines).
		/// </summary>
		public string Run(string line)
		{
			// Console.Out is swapped for the length of the command, so everything printed
			// meanwhile, reported exceptions included, ends up in the returned string. The finally
			// block restores the writer even when Execute throws.
			var previous = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try { Execute(line.Trim()); }
			finally { Console.SetOut(previous); }
			return output.ToString();
		}

		void Execute(string line)
		{
			// Empty entries are dropped, so runs of spaces act as one separator. A line starting
			// with # is a comment and does nothing.
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) { return; }
			float N(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
			// need counts the arguments required after the command word. For example, "tap 10" has
			// two words with need 2, so words.Length <= need prints the usage line.
			int need = words[0] switch { "frames" or "click" or "key" => 1, "tap" or "double" or "hold" or "drag" => 2, _ => 0 };
			// Every argument after the command word (after the name, for click) must parse as a
			// float, except for type and key, which take free text. Commands that take no
			// arguments still reject extra words that are not numbers.
			bool numeric = words[0] != "type" && words[0] != "key";
			if (words.Length <= need || numeric && words.Skip(words[0] == "click" ? 2 : 1).Any(w => !float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
			{
				Console.WriteLine("usage: frames N | click NAME [ARG] | type TEXT | tap X Y | double X Y | hold X Y | drag DX DY | key escape | pause | show | quit");
				return;
			}
			switch (words[0])
			{
				// The cast truncates, so "frames 2.9" runs 2 frames, and a negative count runs
				// none.
				case "frames": Frames((int)N(1)); break;
				case "click": Click(words[1], words.Length > 2 ? (int)N(2) : 0); break;
				// The text is everything after the first five characters of the trimmed line, so
				// inner and extra spaces survive where Split dropped them. For example, "type  Bob
				// Lee" gives " Bob Lee".
				case "type": Type(line.Length > 5 ? line.Substring(5) : string.Empty); break;
				case "tap": Tap(N(1), N(2)); break;
				// Two taps with four frames between them; each tap itself holds for 3 frames and
				// releases for 1.
				case "double": Tap(N(1), N(2)); Frames(4); Tap(N(1), N(2)); break;
				case "hold": Touch(N(1), N(2), 0f, 0f, 40); break;
				// A drag starts at the panel's centre: x 0 is the horizontal centre, and y is half
				// the panel's height down from the top. With no active panel, Touch prints the
				// error.
				case "drag": Touch(0f, TouchPanel() == null ? 0f : Size(TouchPanel()).y / 2f, N(1), N(2), 1); break;
				// A key other than escape falls through to default and is reported as an unknown
				// command.
				case "key" when words.Length > 1 && words[1] == "escape": Key(KeyCode.Escape); break;
				// Invoke matches methods by argument types, so this finds the OnApplicationPause
				// overload that takes a bool.
				case "pause": Invoke(manager, "OnApplicationPause", true); break;
				case "show": Console.Write(Show()); break;
				// Prefs are saved before isQuit stops the input loop.
				case "quit": PlayerPrefs.Save(); isQuit = true; break;
				default: Console.WriteLine("unknown command: " + line); break;
			}
		}

		public void Frames(int count)
		{
			for (int i = 0; i < count; i++) { Frame(); }
		}

		/// <summary>
		/// One frame at 60 fps: this frame's keys, then FixedUpdate and Update on every enabled
		/// behaviour active in the hierarchy.
		/// </summary>
		public void Frame()
		{
			// Every frame has a fixed step of 1/60 s, whatever the real time is.
			Time.deltaTime = 1f / 60f;
			// Keys queued since the last frame are down for this frame only. The queue is cleared
			// so they do not repeat.
			Input.SetKeysDown(keys.ToArray());
			keys.Clear();
			// All FixedUpdate calls come before all Update calls. Behaviours is taken afresh in
			// between, so an object activated during FixedUpdate also gets Update.
			foreach (var behaviour in Behaviours()) { Invoke(behaviour, "FixedUpdate"); }
			foreach (var behaviour in Behaviours()) { Invoke(behaviour, "Update"); }
			Input.ClearKeys();
		}

		/// <summary>
		/// Presses the button wired to the Manager method (for OnClickColorButton, colour index arg),
		/// unless it is hidden or disabled, then runs a frame.
		/// </summary>
		public void Click(string method, int arg = 0)
		{
			(Button button, Action press) target;
			if (method == "OnClickColorButton")
			{
				// Colour buttons are matched by their index field, not their child position. An
				// index with no match is reported.
				var clone = Enumerable.Range(0, colorListRoot.childCount).Select(i => colorListRoot.GetChild(i).GetComponent<ColorButton>()).FirstOrDefault(c => c.index == arg);
				if (clone == null) { Console.WriteLine("no colour " + arg); return; }
				target = (clone.GetComponent<Button>(), clone.GetComponent<Button>().onClick.Invoke);
			}
			else if (!buttons.TryGetValue(method, out target)) { Console.WriteLine("no button for " + method); return; }
			// A hidden or disabled button is reported and nothing runs, not even a frame.
			if (IsHidden(target.button)) { Console.WriteLine(method + ": hidden"); return; }
			if (!target.button.interactable) { Console.WriteLine(method + ": disabled"); return; }
			// An exception from the handler is printed, and the frame still runs afterwards.
			try { target.press(); }
			catch (Exception e) { Report(e); }
			Frame();
		}

		/// <summary>
		/// The key is down for one frame; a second frame shows the page it leads to.
		/// </summary>
		public void Key(KeyCode key)
		{
			keys.Add(key);
			Frames(2);
		}

		public void Type(string text)
		{
			// The first active InputField in hierarchy order receives the text, so Type needs only
			// one field to be on screen at a time.
			var field = All().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<InputField>()).FirstOrDefault(f => f != null);
			if (field == null) { Console.WriteLine("no input field"); return; }
			field.text = text;
			Frame();
		}

		public void Tap(float x, float y)
		{
			// A tap holds the finger still for 3 frames, then releases it.
			Touch(x, y, 0f, 0f, 3);
		}

		/// <summary>
		/// A finger on the active touch panel at (x, y) (x from its centre, y down from its top): down,
		/// then either held still for holdFrames or moved by (dx, dy) in six steps, then up.
		/// </summary>
		public void Touch(float x, float y, float dx, float dy, int holdFrames)
		{
			var panel = TouchPanel();
			if (panel == null) { Console.WriteLine("no touch panel"); return; }
			// Pointer converts each position from panel coordinates into screen pixels.
			panel.OnPointerDown(Pointer(panel, x, y));
			Frames(holdFrames);
			// With no movement, steps is 0, so the finger goes down, waits holdFrames and lifts
			// where it started. Otherwise it moves in six equal steps with one frame each. For
			// example, dx 60 moves 10 units per step, and the finger lifts at (x + dx, y + dy).
			int steps = dx == 0f && dy == 0f ? 0 : 6;
			for (int i = 1; i <= steps; i++)
			{
				panel.OnDrag(Pointer(panel, x + dx * i / steps, y + dy * i / steps));
				Frame();
			}
			panel.OnPointerUp(Pointer(panel, x + dx, y + dy));
			Frame();
		}

		/// <summary>
		/// The touch panel a finger reaches now: the field's, the menu's or the slot list's.
		/// </summary>
		public InputPanel TouchPanel()
		{
			// The panels are checked in a fixed order and the first active one wins. The result is
			// null when none is active.
			return new[] { "inputPanel", "menuInputPanel", "slotInputPanel" }.Select(Get<InputPanel>).FirstOrDefault(p => p.gameObject.activeInHierarchy);
		}

		// The inverse of InputPanel's conversion: screen pixels from the panel's bottom-left, y up.
		static PointerEventData Pointer(InputPanel panel, float x, float y)
		{
			// For example, on the 480 by 480 field panel, (0, 0) becomes (240, 480), the top
			// centre.
			Vector2 size = Size(panel);
			return new PointerEventData(null) { position = new Vector2(x + size.x / 2f, size.y - y) };
		}

		/// <summary>
		/// sizeDelta stands for the panel's size, which Panel set directly.
		/// </summary>
		static Vector2 Size(InputPanel panel) => ((RectTransform)panel.transform).sizeDelta;

		/// <summary>
		/// The screen as text: every visible text in hierarchy order, buttons as [x] (can be pressed)
		/// or [ ], rows on one line with '>' at the selected one, the log, and the minimap.
		/// </summary>
		public string Show()
		{
			var sb = new StringBuilder();
			// Roots are printed in creation order, each in hierarchy order below it.
			foreach (var root in roots) { ShowObject(root, sb); }
			return sb.ToString();
		}

		void ShowObject(GameObject o, StringBuilder sb)
		{
			// An inactive object hides its whole subtree.
			if (!o.activeInHierarchy) { return; }
			var button = o.GetComponent<Button>();
			// Colour buttons are left out; the colour line printed at the cursor reports the
			// selected colour instead.
			if (o.GetComponent<ColorButton>() != null) { return; }
			if (button != null)
			{
				// A button prints all its texts on one line, and its children are not walked
				// further.
				if (!IsHidden(button)) { sb.Append(button.interactable ? "[x] " : "[ ] ").AppendLine(Texts(o)); }
				return;
			}
			var field = o.GetComponent<InputField>();
			if (field != null)
			{
				// The input field prints its current text in brackets, marked when its text is
				// red.
				sb.Append('[').Append(field.text).Append(']').AppendLine(field.textComponent.color == Color.red ? " (red)" : "");
				return;
			}
			if (o.GetComponent<ItemRow>() != null || o.GetComponent<SlotRow>() != null || o.GetComponent<StatusRow>() != null)
			{
				bool listed = cursors.TryGetValue(o.transform.parent, out var c);
				// A menu row scrolled out of the 408-unit view is masked.
				float top = -(((RectTransform)o.transform.parent).anchoredPosition.y + ((RectTransform)o.transform).anchoredPosition.y);
				if (listed && o.GetComponent<ItemRow>() != null && (top <= -54f || top >= 408f)) { return; }
				// A row is selected when the cursor is shown and the row's y is within 1 unit of
				// the cursor marker's y.
				bool selected = listed && c.cursor.activeInHierarchy && Math.Abs(c.row.anchoredPosition.y - ((RectTransform)o.transform).anchoredPosition.y) < 1f;
				string row = Texts(o);
				// Rows whose texts are all empty are not printed.
				if (row != string.Empty) { sb.Append(selected ? "> " : "  ").AppendLine(row); }
				return;
			}
			if (o.transform == colorCursor)
			{
				var p = colorCursor.anchoredPosition;
				// Colour buttons sit on a 60-unit grid, seven to a line. For example, the cursor
				// at (120, -60) gives 2 + 1 * 7 = 9. Nothing returns here, so the cursor's own
				// texts and children are still walked.
				sb.AppendLine("colour " + (Mathf.RoundToInt(p.x / 60f) + Mathf.RoundToInt(-p.y / 60f) * 7) + " of " + colorListRoot.childCount);
			}
			if (o == manager.textBox.gameObject)
			{
				// Only while the box is enabled: the last six entries of GetLogs, printed last one
				// first. Its children are skipped either way.
				if (manager.textBox.isEnable) { sb.AppendLine("log:"); foreach (var log in manager.textBox.GetLogs().Reverse().Take(6)) { sb.Append("  ").AppendLine(log); } }
				return;
			}
			if (o == manager.miniMapTexture.gameObject) { ShowMiniMap(sb); return; }
			var text = o.GetComponent<Text>();
			if (text != null && text.enabled && text.text != string.Empty) { sb.AppendLine(Shown(text)); }
			for (int i = 0; i < o.transform.childCount; i++) { ShowObject(o.transform.GetChild(i).gameObject, sb); }
		}

		/// <summary>
		/// One character a seen cell by its chip colour, '@' at the player's chip, cropped to what
		/// has been seen.
		/// </summary>
		void ShowMiniMap(StringBuilder sb)
		{
			var mini = manager.miniMapTexture;
			// Prints nothing when there is no texture, when the scale is zero or below, or when
			// the image is fully transparent.
			if (mini.texture == null || mini.scale <= 0 || mini.rawImage.color.a <= 0f) { return; }
			var chars = new Dictionary<Color, char>();
			// Map's private static chipColors is read by reflection. The i-th colour prints as the
			// i-th character of typeChars.
			var colors = (Color[])typeof(Map).GetField("chipColors", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			const string typeChars = "  #.+++<>OE$";
			// TryAdd keeps the first character when two entries share a colour. Transparent is
			// then forced to a space, and any other colour prints as '?'.
			for (int i = 0; i < colors.Length && i < typeChars.Length; i++) { chars.TryAdd(colors[i], typeChars[i]); }
			chars[Color.clear] = ' ';
			int w = mini.texture.width, h = mini.texture.height;
			var rows = new char[h][];
			for (int y = 0; y < h; y++)
			{
				rows[y] = new char[w];
				// Texture rows are read from the top down (h - 1 - y), so the first text line is
				// the texture's top row.
				for (int x = 0; x < w; x++) { rows[y][x] = chars.TryGetValue(mini.texture.GetPixel(x, h - 1 - y), out var ch) ? ch : '?'; }
			}
			if (mini.playerChipColor.a > 0f)
			{
				// The player's cell is its chip position minus the map's position, divided by the
				// scale and rounded. For example, a chip at (130, 40), a map at (10, 10) and scale
				// 10 give (12, 3). A cell outside the texture is not marked.
				var cell = (mini.playerChipPosition - mini.position) / mini.scale;
				int px = Mathf.RoundToInt(cell.x), py = Mathf.RoundToInt(cell.y);
				if (px >= 0 && py >= 0 && px < w && py < h) { rows[py][px] = '@'; }
			}
			var lines = rows.Select(r => new string(r)).ToList();
			// Blank rows are dropped and the shortest leading run of spaces is cut from every row,
			// which crops the map to what has been seen. For example, rows indented by 3 and 5
			// spaces both lose 3.
			var seen = lines.Where(l => l.Trim().Length > 0).ToList();
			if (seen.Count == 0) { return; }
			int left = seen.Min(l => l.Length - l.TrimStart().Length);
			sb.AppendLine("map:");
			foreach (var l in seen) { sb.Append("  ").AppendLine(l.Substring(left).TrimEnd()); }
		}

		// The non-empty visible texts under o, on one line.
		static string Texts(GameObject o)
		{
			var texts = new List<string>();
			// Walks the whole subtree in hierarchy order, skipping inactive objects, disabled
			// texts and empty strings.
			void Collect(GameObject g)
			{
				if (!g.activeInHierarchy) { return; }
				var t = g.GetComponent<Text>();
				if (t != null && t.enabled && t.text != string.Empty) { texts.Add(Shown(t)); }
				for (int i = 0; i < g.transform.childCount; i++) { Collect(g.transform.GetChild(i).gameObject); }
			}
			Collect(o);
			return string.Join(" ", texts);
		}

		// A text on one line, marked when red or reddish (a warning, a stat just fallen), green (a stat
		// just risen), yellow (a selected option) or grey (dimmed).
		static string Shown(Text t)
		{
			var c = t.color;
			// && binds tighter than ||, so red means exactly red, or r above g with g equal to b.
			// The checks run in order: red, then green above both other channels, then exact
			// yellow, then an equal-channel grey below 0.6. For example, (1, 0.5, 0.5) is red,
			// (0.5, 0.5, 0.5) is grey, and (0.7, 0.7, 0.7) is unmarked.
			string mark = c == Color.red || c.r > c.g && c.g == c.b ? " (red)" : c.g > c.r && c.g > c.b ? " (green)" : c == Color.yellow ? " *" : c.r == c.g && c.g == c.b && c.r < 0.6f ? " (grey)" : "";
			// Line breaks become " / " so that each text stays on one output line.
			return t.text.Replace("\n", " / ") + mark;
		}

		// A button can be pressed only when it is on screen, and its own graphic (a tab's title) is shown.
		static bool IsHidden(Button button)
		{
			var graphic = button.GetComponent<Graphic>();
			// A missing Graphic does not hide the button; only an inactive object or a disabled
			// graphic does.
			return !button.gameObject.activeInHierarchy || (graphic != null && !graphic.enabled);
		}

		IEnumerable<GameObject> All()
		{
			// A depth-first, pre-order walk without recursion. Roots go in reversed and children
			// are pushed last to first, so pop order matches hierarchy order. Inactive objects are
			// yielded too, and callers filter them.
			var stack = new Stack<GameObject>(Enumerable.Reverse(roots));
			while (stack.Count > 0)
			{
				var o = stack.Pop();
				yield return o;
				for (int i = o.transform.childCount - 1; i >= 0; i--) { stack.Push(o.transform.GetChild(i).gameObject); }
			}
		}

		List<MonoBehaviour> Behaviours()
		{
			// The list is built in full first, so behaviours may change the tree during the calls
			// that follow.
			return All().Where(o => o.activeInHierarchy).SelectMany(o => o.Components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
		}

		static object Invoke(object target, string method, params object[] args)
		{
			// The method is matched on the exact runtime types of args, and with no args only a
			// parameterless method matches. When nothing matches, info is null and the call
			// returns null.
			var info = target.GetType().GetMethod(method, Any, null, args.Select(a => a.GetType()).ToArray(), null);
			try { return info?.Invoke(target, args); }
			catch (TargetInvocationException e) { Report(e.InnerException); return null; }
		}

		// As Unity's console does: an exception in a handler or a frame is printed and play goes on.
		static void Report(Exception e) => Console.WriteLine(e.GetType().Name + ": " + e.Message);

		/// <summary>
		/// Reads Manager's field by name and casts it. An unknown name throws, because GetField
		/// returns null.
		/// </summary>
		T Get<T>(string field) => (T)typeof(Manager).GetField(field, Any).GetValue(manager);

		void Set(string field, object value) => typeof(Manager).GetField(field, Any).SetValue(manager, value);

		GameObject Root(string name)
		{
			var o = new GameObject(name);
			// Every root is recorded, which is what makes it visible to All, Frame and Show.
			roots.Add(o);
			return o;
		}

		static RectTransform Make(string name, Transform parent)
		{
			var o = new GameObject(name);
			o.transform.SetParent(parent);
			// The cast relies on the new object's transform being a RectTransform.
			return (RectTransform)o.transform;
		}

		/// <summary>
		/// A new object with a T under parent (a scene root when parent is null), given to Manager's
		/// field of the same name when there is one.
		/// </summary>
		T F<T>(string name, Transform parent) where T : Component
		{
			var o = parent == null ? Root(name) : Make(name, parent).gameObject;
			// A RectTransform is fetched rather than added, because the object already has one as
			// its transform.
			var component = typeof(T) == typeof(RectTransform) ? o.GetComponent<T>() : o.AddComponent<T>();
			var field = typeof(Manager).GetField(name, Any);
			// Manager's field is filled only when its type accepts the component. For example, a
			// CommandButton is not put into a Button field.
			if (field != null && field.FieldType.IsInstanceOfType(component)) { field.SetValue(manager, component); }
			return component;
		}

		static Text Label(string name, Transform parent, string text)
		{
			var label = Make(name, parent).gameObject.AddComponent<Text>();
			label.text = text;
			return label;
		}

		CommandButton C(string name, Transform parent, string method, string text = "")
		{
			var command = F<CommandButton>(name, parent);
			command.button = command.gameObject.AddComponent<Button>();
			// The label is empty unless text is given, in which case it is shown as the button's
			// name.
			command.label = Label("label", command.transform, text);
			Wire(command.button, method);
			return command;
		}

		// Manager's buttonMenu is a plain Button.
		void B(CommandButton command) => Set(command.name, command.button);

		/// <summary>
		/// Binds a Manager method as an Action. It throws when Manager has no matching
		/// parameterless void method.
		/// </summary>
		Action Call(string method) => (Action)Delegate.CreateDelegate(typeof(Action), manager, method);

		void Wire(Button button, string method)
		{
			button.onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), manager, method));
			// Keyed by method name, so a second button wired to the same method replaces the
			// entry, and Click presses the newer button.
			buttons[method] = (button, button.onClick.Invoke);
		}

		void Panel(string name, Transform parent, float height)
		{
			// The width is always 480, and only the height varies by panel.
			F<InputPanel>(name, parent).GetComponent<RectTransform>().sizeDelta = new Vector2(480f, height);
		}

		void ListRoot(string root, string cursor, Transform page)
		{
			var rows = F<RectTransform>(root, page);
			// The cursor image is a child of the rows root, and its own transform marks the
			// selected row. Get reads it back from Manager, so Manager must have a field with the
			// cursor's name.
			cursors[rows] = (F<Image>(cursor, rows).gameObject, (RectTransform)Get<Image>(cursor).transform);
		}

		/// <summary>
		/// The hint's object name is its text, and the RectTransform is what PromptPanel's hint
		/// fields hold.
		/// </summary>
		static RectTransform Hint(PromptPanel panel, string text) => Label(text, panel.transform, text).rectTransform;

		// Every StatusRow field of owner gets a row of its own name: name, value and a hidden arrow.
		static void Rows(Component owner)
		{
			// GetFields with no flags returns public fields only, so non-public StatusRow fields
			// stay unset.
			foreach (var field in owner.GetType().GetFields().Where(f => f.FieldType == typeof(StatusRow)))
			{
				var row = Make(field.Name, owner.transform).gameObject.AddComponent<StatusRow>();
				row.textName = Label("textName", row.transform, "");
				row.textValue = Label("textValue", row.transform, "");
				// The arrow starts hidden, so Shown never prints it until something enables that
				// label.
				row.textArrow = Label("textArrow", row.transform, "↑");
				row.textArrow.enabled = false;
				field.SetValue(owner, row);
			}
		}

		static GameObject ItemRowPrefab()
		{
			// Every text starts empty. The two images are children, so Texts and Show ignore them.
			var row = new GameObject("ItemRow").AddComponent<ItemRow>();
			row.textEquip = Label("textEquip", row.transform, "");
			row.imageTile = Make("imageTile", row.transform).gameObject.AddComponent<Image>();
			row.imageIcon = Make("imageIcon", row.transform).gameObject.AddComponent<Image>();
			row.textName = Label("textName", row.transform, "");
			row.textInfo = Label("textInfo", row.transform, "");
			return row.gameObject;
		}

		static Sprite[] Sprites(int count)
		{
			// Blank sprites with a centred pivot.
			return Enumerable.Range(0, count).Select(i => Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f))).ToArray();
		}
	}
}
