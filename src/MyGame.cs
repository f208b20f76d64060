/*
 * Runs one dungeon run. MyGame holds all of the run's mutable state, builds each floor's rooms,
 * corridors, stairs, shop, chests and monsters, and advances play one frame at a time through
 * Update and Draw. Update is a state machine over gameMode: each timed animation mode counts
 * gameModeFrame up to a fixed frame and then switches mode, while Normal mode drains touch events
 * into the player. Each finished player action ends in DonePlayerTurn, which runs the per-turn
 * upkeep in TurnAction and then lets the monsters decide and act. Floor changes go through
 * ChangeFloor and the StairsIn mode, which regenerates the map with CreateMap. Save snapshots the
 * state through MyGameS, and Deploy must run after a restored game has been built.
 */
using System;
using System.Collections.Generic;
using Utility;
using UnityEngine;

namespace Metrogue
{
	public class MyGame
	{
		/// <summary>
		/// Probabilities from 0 to 1. Of these, hungryItemDropRatio is the per-turn chance that a
		/// hungry player drops an item.
		/// </summary>
		public const double itemDropRatio = 0.15;
		public const double spItemDropRatio = 0.25;
		public const double poisonedRatio = 0.1;
		public const double confusedRatio = 0.1;
		public const double illusionRatio = 0.1;
		public const double paralyzedRatio = 0.05;
		public const double drainRatio = 0.01;
		public const double awakeRatio = 0.5;
		public const double fallDownRatio = 0.01;
		public const double pushAwayRatio = 0.5;
		public const double breathRatio = 0.2;
		public const double magicRatio = 0.3;
		public const double stealRatio = 0.1;
		public const double dispelRatio = 0.8;
		public const double identifyRatio = 0.8;
		public const double hungryItemDropRatio = 0.01;
		public const double monsterPoisonedRecoveryRatio = 0.03;
		public const double monsterSleepRecoveryRatio = 0.05;
		public const double monsterConfusedRecoveryRatio = 0.02;
		public const int shopIdentifyGold = 50;
		public const int evilItemSellGold = 1;
		public const int maxItemCount = 70;
		public const int shopInterval = 1;
		/// <summary>
		/// 回復リングの効果に必要な満腹度/HP。
		/// </summary>
		public const int healRingFoodPerHp = 3;
		/// <summary>
		/// maxFloor does more than cap the floor number. It is the map side (30×30) on every floor
		/// except floor 0 before the game is cleared, where the side is 10. It is also the cap on
		/// corridor paths per map attempt, the number of illusion monsters and items, and the frame
		/// at which a rod takes effect.
		/// </summary>
		public const int maxFloor = 30;
		/// <summary>
		/// With isUnderground true, floors go down as negative levels: a new game starts in the
		/// room with the up stairs, floor 0 gets a Hole in place of up stairs, and floor -maxFloor
		/// has no down stairs. With it false, up and down swap roles.
		/// </summary>
		public static bool isUnderground = true;
		public static readonly int headeHeight = 60;
		public const int tempUpTurn = 50;

		/// <summary>
		/// Generation parameters for one map, built by CreateMapOrder and consumed by TryCreateMap.
		/// </summary>
		private class MapOrder
		{
			public int absFloorLevel;
			public IVector2 mapSize;
			public int roomCount;
			public int minRoomSize;
			public int maxRoomSize;
			public int monsterRate;
			public int monsterHouseRate;
			public int trapRate;
			public InitialPlayer initialPlayer;
		}
		
		/// <summary>
		/// Where TryCreateMap puts the player: Start picks a cell in the room holding the entry
		/// stairs, Random picks any Room cell, and UpStair or DownStair picks the stairs cell
		/// itself.
		/// </summary>
		private enum InitialPlayer
		{
			Start,
			Random,
			UpStair,
			DownStair,
		}

		/// <summary>
		/// Bit flags for on-screen hints. IsPrompt reports a hint as shown while its bit is set in
		/// promptStartFlags and not yet set in promptEndFlags.
		/// </summary>
		[Flags]
		public enum Prompt
		{
			DragMove = 1 << 0,
			Stairs = 1 << 1,
			Exit = 1 << 2,
			Shop = 1 << 3,
			PageSlide = 1 << 4,
			Map = 1 << 5,
			Camp = 1 << 6,
			Info = 1 << 7,
			Direction = 1 << 8,
		}

		public string gameName;
		public int turnCount;
		public int floorLevel;

		//画面関連
		public InfoWindow infoWindow;
		//インフォの窓の開く割合。
		public float infoY;
		public bool infoEquipOn = false;
		public int infoEquipFrame = 0;

		/// <summary>
		/// Set when the rest button is pressed. The next Normal-mode Update spends a turn with it
		/// and clears it.
		/// </summary>
		public bool isRestClicked = false;

		public GameMode gameMode;
		/// <summary>
		/// ItemMenuCloseの後のモード
		/// </summary>
		public GameMode nextGameMode;
		/// <summary>
		/// Frames spent in the current gameMode. Each timed mode counts it up to its own limit (25,
		/// 40 or 60), and the code here resets it to 0 whenever it enters one of those modes.
		/// </summary>
		public int gameModeFrame;

		/// <summary>
		/// The floor that the StairsIn transition moves to. floorLevel takes this value only when
		/// StairsIn reaches frame 60.
		/// </summary>
		public int newFloorLevel;

		/// <summary>
		/// Set when the exit transition finishes. After that, turns no longer count, TurnAction
		/// does nothing, and floor 0 is rebuilt as one open room.
		/// </summary>
		public bool isGameClear = false;
		public bool isOpenMenu = false;
		public bool isCloseMenu = false;
		public bool isUpdateInfoWindow = false;

		public AppBarMode appBarMode;

		public float logSlideY;

		public string[] initialLogs = new string[0];

		//ゲーム開始からのフレーム数
		public int playFrame;

		//ゲームデータ
		public Map map;
		public List<Door> doors;
		public Player player;
		/// <summary>
		/// The monster shaken during Attack mode. Throw mode sets it when a thrown item reaches a
		/// monster.
		/// </summary>
		public Monster targetMonster;
		public List<Monster> monsters;
		//空腹度
		public float hungryRate;
		//睡眠度
		public float sleepRate;

		public int rasterMask = 0;
		//幻影度
		public bool illusionEnable = false;
		/// <summary>
		/// Fake monsters and items shown while the player is under illusion. They are never in
		/// monsters or items, so getMonster, getItem and turn logic ignore them.
		/// </summary>
		public List<Monster> illusionMonsters;
		public List<Item> illusionItems;

		/// <summary>
		/// Camera centre in world units. targetViewPosition is the point it eases toward each
		/// frame.
		/// </summary>
		public FVector2 viewPosition;
		public FVector2 targetViewPosition;
		public Rectangle viewport;
		public MiniMap miniMap = MiniMap.Mini;

		/// <summary>
		/// Stairs, Exit, Shop and PageSlide hints start enabled. DragMove is enabled 180 frames
		/// into play, and Map is enabled on arriving at any floor other than 0.
		/// </summary>
		public int promptStartFlags = (int)(Prompt.Stairs | Prompt.Exit | Prompt.Shop | Prompt.PageSlide);
		public int promptEndFlags;
		/// <summary>
		/// Monsters that TurnAction spawned in corridors on the current floor. Each new map resets
		/// this to 0, and spawning stops once it reaches 5.
		/// </summary>
		public int wanderingMonsterCount;
		public List<Item> items;
		public List<Item> shopItems;
		public List<Effect> effects;
		/// <summary>
		/// One generator is shared by map building and by turn-by-turn play, so layouts and combat
		/// rolls draw from the same sequence.
		/// </summary>
		public System.Random random = new System.Random();
		
		/// <summary>
		/// State for Throw mode: the flying item and its per-frame velocity, in the same units as
		/// localPosition, where a cell is 64 wide.
		/// </summary>
		public Item throwItem;
		public FVector2 throwVelocity;
		public bool throwByHand;
		/// <summary>
		/// The rod id string checked in Rod mode. It is set back to null when the rod resolves.
		/// </summary>
		public string rodItemId;
		/// <summary>
		/// Target cells for MonsterSummon and ItemDraw. The action fails when the target is the
		/// player's own cell.
		/// </summary>
		public IVector2 summonPosition;
		public IVector2 drawPosition;
		
		public void Save ()
		{
			// PlayerPrefs is keyed by gameName, so a game saved under the same name overwrites
			// this one. PlayerPrefs.Save flushes the value at once.
			PlayerPrefs.SetString(gameName, Serialize());
			PlayerPrefs.Save();
			Debug.Log("Save " + gameName);
		}

		public string Serialize()
		{
			// The snapshot shares this object's lists and entities. The log lines are added from
			// the text box, because MyGame itself keeps no copy of them.
			MyGameS myGameS = MyGameS.FromMyGame(this);
			myGameS.logs = textBox.GetLogs();
			return Binarizer.Serialize(myGameS);
		}

		public static MyGameS Deserialize(string text)
		{
			// This only decodes the data. ToMyGame and then Deploy turn the result into a running
			// game.
			return Binarizer.Deserialize<MyGameS>(text);
		}

		/// <summary>
		/// ゲーム初期化後に実行する。
		/// </summary>
		public void Deploy()
		{
			// Sizes the minimap texture to the restored map. CreateMap does this for new maps, but
			// a loaded game never goes through CreateMap.
			miniMapTexture.Initialize(map.Width, map.Height);

			// ゲームを再開したときの、ログを再構築する。
			foreach (string log in initialLogs) {
				textBox.Add(log);
			}

			// Menu open and close requests saved with the game are dropped.
			isOpenMenu = false;
			isCloseMenu = false;

			// A save taken while the item menu was open or opening resumes in Normal mode. A save
			// taken while it was closing jumps to the mode queued in nextGameMode, as if the close
			// animation had finished.
			if (gameMode == GameMode.ItemMenu) {
				gameMode = GameMode.Normal;
				gameModeFrame = 0;
			}
			else if (gameMode == GameMode.ItemMenuOpen) {
				gameMode = GameMode.Normal;
				gameModeFrame = 0;
			}
			else if (gameMode == GameMode.ItemMenuClose) {
				gameMode = nextGameMode;
				gameModeFrame = 0;
			}
		}

		/// <summary>
		/// The log box, touch queue and minimap texture live on Manager.instance, so MyGame cannot
		/// run unless that singleton is in place.
		/// </summary>
		private DownScrollTextBox textBox
		{
			get
			{
				return Manager.instance.textBox;
			}
		}

		private Queue<TouchEvent> touchEventQueue
		{
			get
			{
				return Manager.instance.inputPanel.touchEventQueue;
			}
		}

		private MiniMapTexture miniMapTexture
		{
			get
			{
				return Manager.instance.miniMapTexture;
			}
		}

		public string floorText
		{
			get
			{
				return GetFloorText(isGameClear, floorLevel);
			}
		}
		/// <summary>
		/// Short floor label: positive levels read like 3F and negative levels like B3F, while
		/// floor 0 and the cleared state get fixed labels.
		/// </summary>
		public static string GetFloorText(bool isGameClear, int floorLevel)
		{
			if (isGameClear) {
				return "Park";
			}
			else if (floorLevel == 0) {
				return "地下";
			}
			else if (floorLevel > 0) {
				return floorLevel + "F";
			}
			else {
				return "B" + (-floorLevel) + "F";
			}
		}

		public string floorTextJp
		{
			get
			{
				return GetFloorTextJp(isGameClear, floorLevel);
			}
		}
		/// <summary>
		/// Localized version of GetFloorText, taking its text from StringResource. The &gt;= 0
		/// branch only ever sees positive levels, because 0 is handled first.
		/// </summary>
		public static string GetFloorTextJp(bool isGameClear, int floorLevel)
		{
			if (isGameClear) {
				return StringResource.GetString("GameFloorSquare");
			}
			else if (floorLevel == 0) {
				return StringResource.GetString("GameFloorGround");
			}
			else if (floorLevel >= 0) {
				return string.Format(StringResource.GetString("GameFloorNumber"), floorLevel);
			}
			else {
				return string.Format(StringResource.GetString("GameFloorBasement"), -floorLevel);
			}
		}

		/// <summary>
		/// Nothing in this class clears a bit, so once a hint has been ended it stays ended.
		/// </summary>
		public bool IsPrompt(Prompt flag)
		{
			return ((promptStartFlags & (int)flag) != 0 && (promptEndFlags & (int)flag) == 0);
		}

		public void SetStartPrompt(Prompt flag)
		{
			promptStartFlags = (promptStartFlags | (int)flag);
		}

		public void SetEndPrompt(Prompt flag)
		{
			promptEndFlags = (promptEndFlags | (int)flag);
		}

		public int getRandomGold(float k)
		{
			// The base is (|floorLevel| + 1) × 5, and the amount is drawn from [0.5, 1.5) of base
			// × k, truncated. On floor -3 with k = 1, the base is 20 and the amount is 10 to 29.
			int data = (Mathf.Abs(floorLevel) + 1) * 5;
			return random.Next((int)(data * k * 0.5f), (int)(data * k * 1.5f));
		}

		public int getRandomFood(float k)
		{
			// Same formula and range as getRandomGold.
			int data = (Mathf.Abs(floorLevel) + 1) * 5;
			return random.Next((int)(data * k * 0.5f), (int)(data * k * 1.5f));
		}

		public FVector2 screenToWorld(Vector2 screenPosition)
		{
			// Converts a touch position to world space by adding the camera position and shifting
			// y by -240.
			return screenPosition + viewPosition + new FVector2(0, -240);
		}

		public void AddLog(string text)
		{
			textBox.Add(text);
		}

		public void Initialize(string gameName, string playerName, Color playerColor)
		{
			this.gameName = gameName;
			// ChangeFloor only records newFloorLevel here. The StairsIn mode it sets is replaced
			// by StairsOut below, once the first map exists.
			ChangeFloor(floorLevel);
			player = new Player();
			player.name = playerName;
			player.SetInitialParam();
			player.radius = 26f;
			player.leftBottomText = "我";
			player.targetColor = player.color = playerColor;

			//ゲーム開始時にこれだけ初期化。
			CreateMap(CreateMapOrder(floorLevel));
			gameMode = GameMode.StairsOut;
			gameModeFrame = 0;
		}

		public void ChangeFloor(int newLevel)
		{
			// Starts the 60-frame StairsIn transition. Update builds the new floor when the
			// transition ends.
			newFloorLevel = newLevel;
			gameMode = GameMode.StairsIn;
			gameModeFrame = 0;
		}

		public void ExitDungeon()
		{
			Item item = player.SearchItem(ItemData.getItemId("aExit"));
			// Without the exit amulet, only the three refusal lines are logged. With it, ExitIn
			// runs, and Update marks the game cleared after 60 frames.
			if (item == null) {
				AddLog("  " + StringResource.GetString("GameExit2"));
				AddLog(" " + StringResource.GetString("GameExit1"));
				AddLog(StringResource.GetString("GameExit0"));
			}
			else {
				gameMode = GameMode.ExitIn;
				gameModeFrame = 0;
			}
		}

		MapOrder CreateMapOrder(int floorLevel)
		{
			int absFloorLevel = Mathf.Abs(floorLevel);
			// After a clear, floor 0 becomes one open room. A 28×28 room must start at lx = ty = 1
			// to pass TryCreateMap's size check, so the room and its wall ring fill the 30×30 map
			// exactly.
			if (floorLevel == 0 && isGameClear) {
				int roomCount = 1;
				int mapSide = maxFloor;
				return new MapOrder() {
					absFloorLevel = absFloorLevel,
					mapSize = new IVector2(mapSide, mapSide),
					roomCount = roomCount,
					minRoomSize = mapSide - 2,
					maxRoomSize = mapSide - 2,
					monsterRate = 50,
					monsterHouseRate = 5,
					trapRate = 0,
					initialPlayer = InitialPlayer.Start,
				};
			}
			else {
				// The average room count starts at 4 and grows by one per 5 levels, capped at 10.
				// The actual count is average - 1 or the average. On floor -12 the average is 6,
				// so there are 5 or 6 rooms, with sides from 4 to max(6, 10 - 12/5) = 8.
				int averageRoomCount = Mathf.Min(4 + (absFloorLevel / 5), 10);
				int roomCount = random.Next(averageRoomCount - 1, averageRoomCount + 1);
				int mapSide = floorLevel == 0 ? 10: maxFloor;
				return new MapOrder() {
					absFloorLevel = absFloorLevel,
					mapSize = new IVector2(mapSide, mapSide),
					roomCount = roomCount,
					minRoomSize = 4,
					maxRoomSize = Mathf.Max(6, 10 - absFloorLevel / 5),
					monsterRate = 50,
					monsterHouseRate = 5,
					trapRate = 0,
					initialPlayer = InitialPlayer.Start,
				};
			}
		}

		void CreateMap(MapOrder mapOrder)
		{
			// Retries until TryCreateMap returns true. A failure only happens in the corridor
			// stage, before items and monsters are placed, and the next attempt starts from a
			// fresh Map.
			while (!TryCreateMap(mapOrder)) {
			}
			miniMapTexture.Initialize(map.Width, map.Height);
		}

		bool TryCreateMap(MapOrder mapOrder)
		{
			// Every cell starts as Nothing, and rooms, walls and corridors are carved from that.
			map = new Map(mapOrder.mapSize.x, mapOrder.mapSize.y);
			for (int y = 0; y < map.Height; ++y) {
				for (int x = 0; x < map.Width; ++x) {
					map[x, y] = (byte)Map.Type.Nothing;
				}
			}

			List<Room> rooms = new List<Room>();
			// Each room gets up to 100 placement tries. When a room cannot be placed, no further
			// rooms are tried, so a map can end up with fewer rooms than roomCount.
			for (int i = 0; i < mapOrder.roomCount; ++i) {
				int trialCount = 100;
				int lx, ty, dx, dy;
				while (true) {
					// lx and ty start at 1 so the wall ring at -1 stays inside the map. The size
					// check below keeps the right wall column and bottom wall row inside as well.
					lx = random.Next(1, map.Width - mapOrder.minRoomSize);
					ty = random.Next(1, map.Height - mapOrder.minRoomSize);
					dx = random.Next(mapOrder.minRoomSize, mapOrder.maxRoomSize + 1);
					dy = random.Next(mapOrder.minRoomSize, mapOrder.maxRoomSize + 1);
					if (lx + dx + 1 > map.Width || ty + dy + 1 > map.Height) {
						continue;
					}
					// The candidate, including its wall ring, must not touch any Room or Wall
					// cell, so two rooms never share a wall.
					bool isOvarlapRoom = false;
					for (int j = -1; j <= dy; ++j) {
						for (int k = -1; k <= dx; ++k) {
							if (map[lx + k, ty + j] == (byte)Map.Type.Room || map[lx + k, ty + j] == (byte)Map.Type.Wall) {
								isOvarlapRoom = true;
								break;
							}
						}
						if (isOvarlapRoom) {
							break;
						}
					}
					if (!isOvarlapRoom) {
						break;
					}
					// Only overlap rejections count toward the 100 tries. Size rejections go
					// through continue and are not counted.
					if (--trialCount == 0) {
						break;
					}
				}
				if (trialCount == 0) {
					break;
				}
				// The whole block is painted as Wall first, and then its inside is overwritten as
				// Room, leaving a one-cell wall ring.
				for (int j = -1; j <= dy; ++j) {
					for (int k = -1; k <= dx; ++k) {
						map[lx + k, ty + j] = (byte)Map.Type.Wall;
					}
				}
				for (int j = 0; j < dy; ++j) {
					for (int k = 0; k < dx; ++k) {
						map[lx + k, ty + j] = (byte)Map.Type.Room;
					}
				}
				var r = new Room(lx, ty, dx, dy);
				// groupId starts as the room's index and tracks which rooms are joined by
				// corridors. Joining two rooms relabels every room of one group with the other
				// group's id.
				r.groupId = rooms.Count;
				rooms.Add(r);
			}

			List<Path> paths = new List<Path>();
			// Records which path dug each corridor cell, so a corridor can tell whether it has hit
			// itself or an older path.
			int[,] mapToPathIndex = new int[mapOrder.mapSize.x, mapOrder.mapSize.y];
			doors = new List<Door>();
			// Corridors are dug only when there are two or more rooms. A map with a single room
			// has no paths or doors.
			if (rooms.Count > 1) {
				while (true) {
					var path = new Path();
					// The first roomCount × 2 paths start from each room in turn (paths.Count %
					// rooms.Count). After that, the start room is random.
					int room0Index = paths.Count >= mapOrder.roomCount * 2 ? random.Next(rooms.Count): paths.Count % rooms.Count;
					var room0 = rooms[room0Index];
					path.room0Index = room0Index;
					path.room1Index = room0Index;
					// The door cell lies on one side of the start room: one coordinate is random
					// inside the room, and the other is set to -1 or to the room size, which is
					// the wall cell just outside.
					int dx = random.Next(room0.dx);
					int dy = random.Next(room0.dy);
					var dir4 = (Dir4)random.Next((int)Dir4.Max);
					DoorType doorType = DoorType.Vertical;
					switch (dir4) {
						case Dir4.Left:
							dx = -1;
							doorType = DoorType.Horizontal;
							break;
						case Dir4.Right:
							dx = room0.dx;
							doorType = DoorType.Horizontal;
							break;
						case Dir4.Up:
							dy = -1;
							doorType = DoorType.Vertical;
							break;
						case Dir4.Down:
							dy = room0.dy;
							doorType = DoorType.Vertical;
							break;
					}
					IVector2 mapPosition = new IVector2(room0.lx + dx, room0.ty + dy);
					int mapValue = map[mapPosition];
					// Only a plain Wall cell can become a door, so a side cell that is already a
					// door is skipped. A cell whose next cell outward is Outside is skipped as
					// well.
					if (mapValue != (byte)Map.Type.Wall) {
						continue;
					}
					if (map[mapPosition + Dir4Vector.get(dir4)] == (int)Map.Type.Outside) {
						continue;
					}
					map[mapPosition] = doorType == DoorType.Vertical ? (byte)Map.Type.WallVertical : (byte)Map.Type.WallHorizontal;
					var door = new Door(doorType);
					door.mapPosition = mapPosition;
					doors.Add(door);
					// Digs one cell per step in direction dir4 until the corridor reaches a room
					// wall, meets another corridor, or stops at random.
					for (IVector2 current = mapPosition; ; ) {
						IVector2 next = current + Dir4Vector.get(dir4);
						int nextMapValue = map[next];
						if (nextMapValue == (int)Map.Type.Nothing) {
							current = next;
							map[current] = (byte)Map.Type.Corridor;
							mapToPathIndex[current.x, current.y] = paths.Count;
							// A 1-in-150 chance per dug cell leaves a dead end. The path is still
							// added, with room1Index equal to room0Index.
							if (random.Next(150) == 0) {
								break;
							}
						}
						else if (nextMapValue == (int)Map.Type.Wall) {
							int room1Index;
							// Finds the room whose side wall, corners excluded, contains next. A
							// corner cell matches no room.
							for (room1Index = 0; room1Index < rooms.Count; ++room1Index) {
								var room = rooms[room1Index];
								if (
									(next.x == room.lx - 1 && next.y >= room.ty && next.y < room.ty + room.dy)
									|| (next.x == room.lx + room.dx && next.y >= room.ty && next.y < room.ty + room.dy)
									|| (next.y == room.ty - 1 && next.x >= room.lx && next.x < room.lx + room.dx)
									|| (next.y == room.ty + room.dy && next.x >= room.lx && next.x < room.lx + room.dx)
								) {
									break;
								}
							}
							// Every room in the target room's group takes the start room's
							// groupId. A second door is then cut where the corridor meets the
							// wall.
							if (room1Index < rooms.Count) {
								path.room1Index = room1Index;
								int newGroupId = rooms[room1Index].groupId;
								foreach (var movedRoom in rooms) {
									if (movedRoom.groupId == newGroupId) {
										movedRoom.groupId = room0.groupId;
									}
								}
								doorType = dir4 == Dir4.Left || dir4 == Dir4.Right ? DoorType.Horizontal : DoorType.Vertical;
								map[next] = doorType == DoorType.Vertical ? (byte)Map.Type.WallVertical : (byte)Map.Type.WallHorizontal;
								door = new Door(doorType);
								door.mapPosition = next;
								doors.Add(door);
								break;
							}
							// At a corner, or at Outside below, the corridor turns: dir4 moves one
							// step up or down the four direction values and wraps with & 3, since
							// + and - bind before &.
							dir4 = (Dir4)((int)dir4 + random.Next(2) * 2 - 1 & 3);
						}
						else if (nextMapValue == (int)Map.Type.Corridor) {
							int oldIndex = mapToPathIndex[next.x, next.y];
							// Running into its own corridor ends this path without connecting
							// anything.
							if (oldIndex == paths.Count) {
								break;
							}
							// Meeting an older corridor links this path to that path's start room
							// and merges that room's group into the start room's group.
							path.room1Index = paths[oldIndex].room0Index;
							int oldGroupId = rooms[path.room1Index].groupId;
							foreach (var movedRoom in rooms) {
								if (movedRoom.groupId == oldGroupId) {
									movedRoom.groupId = room0.groupId;
								}
							}
							break;
						}
						else if (nextMapValue == (int)Map.Type.Outside) {
							dir4 = (Dir4)((int)dir4 + random.Next(2) * 2 - 1 & 3);
						}
						else {
							// Any other tile, such as an existing door, ends the path.
							break;
						}
						// Each step has a 1-in-10 chance to change dir4 by -1, 0 or +1. If the
						// cell in that direction is not Nothing, dir4 shifts by two values
						// instead, again wrapped with & 3.
						if (random.Next(10) == 0) {
							dir4 = (Dir4)((int)dir4 + random.Next(3) - 1 & 3);
							if (map[current + Dir4Vector.get(dir4)] != (int)Map.Type.Nothing) {
								dir4 = (Dir4)((int)dir4 + 2 & 3);
							}
						}
					}
					paths.Add(path);
					// Connectivity is checked only once there are at least half as many paths as
					// rooms. The loop ends when every room carries rooms[0]'s groupId.
					if (paths.Count * 2 >= mapOrder.roomCount) {
						bool isConnected = true;
						foreach (var r in rooms) {
							if (r.groupId != rooms[0].groupId) {
								isConnected = false;
								break;
							}
						}
						if (isConnected) {
							break;
						}
					}
					// More than maxFloor paths without full connection fails this attempt, and
					// CreateMap starts over.
					if (paths.Count > maxFloor) {
						//無限ループ回避のためのガード。
						Debug.Log("illegal map");
						return false;
					}
				}
			}

			if (isGameClear) {
				doors = new List<Door>();
			}

			map.rooms = rooms;
			map.paths = paths;

			if (isGameClear) {
				while (true) {
					// After a clear, a random room cell becomes the Exit tile and its position is
					// stored in UpStairsPosition; the player is placed there further down.
					Room r = rooms[random.Next(rooms.Count)];
					map.UpStairsPosition = new IVector2(r.lx + random.Next(r.dx), r.ty + random.Next(r.dy));
					if (map[map.UpStairsPosition] == (int)Map.Type.Room) {
						break;
					}
				}
				map[map.UpStairsPosition] = (byte)Map.Type.Exit;
			}
			else {
				if (!isUnderground && floorLevel == maxFloor) {
					//地上では30Fに上り階段はない。
				}
				else {
					// Stairs and the shop each loop until a random cell in a random room is still
					// plain Room, so none of them ever lands on another.
					while (true) {
						Room r = rooms[random.Next(rooms.Count)];
						map.UpStairsPosition = new IVector2(r.lx + random.Next(r.dx), r.ty + random.Next(r.dy));
						if (map[map.UpStairsPosition] == (int)Map.Type.Room) {
							break;
						}
					}
					if (isUnderground && floorLevel == 0) {
						map[map.UpStairsPosition] = (byte)Map.Type.Hole;
					}
					else {
						map[map.UpStairsPosition] = (byte)Map.Type.UpStairs;
					}
				}

				if (isUnderground && floorLevel == -maxFloor) {
					//地下ではB30Fに下り階段はない。
				}
				else {
					while (true) {
						Room r = rooms[random.Next(rooms.Count)];
						map.DownStairsPosition = new IVector2(r.lx + random.Next(r.dx), r.ty + random.Next(r.dy));
						if (map[map.DownStairsPosition] == (int)Map.Type.Room) {
							break;
						}
					}
					if (!isUnderground && floorLevel == 0) {
						map[map.DownStairsPosition] = (byte)Map.Type.Hole;
					}
					else {
						map[map.DownStairsPosition] = (byte)Map.Type.DownStairs;
					}
				}

				//商店
				while (true) {
					Room r = rooms[random.Next(rooms.Count)];
					map.ShopPosition = new IVector2(r.lx + random.Next(r.dx), r.ty + random.Next(r.dy));
					if (map[map.ShopPosition] == (int)Map.Type.Room) {
						break;
					}
				}
				map[map.ShopPosition] = (byte)Map.Type.Shop;
			}

			//宝箱
			items = new List<Item>();
			if (!isGameClear) {
				// There are 5 chests plus a random 0 to (LuckPoint + 1) × 10 / 100 extra. With
				// LuckPoint 19 that is 5 + Next(3), so 5 to 7 chests. Floor 0 gets none.
				int ironBoxCount = 5 + random.Next((player.LuckPoint + 1) * 10 / 100 + 1);
				if (floorLevel == 0) {
					ironBoxCount = 0;
				}
				for (int i = 0; i < ironBoxCount; ++i) {
					IVector2 ironBox;
					while (true) {
						ironBox.x = random.Next(map.Width);
						ironBox.y = random.Next(map.Height);
						if (map[ironBox] == (byte)Map.Type.Room && getItem(ironBox) == null) {
							break;
						}
					}
					Item item = CreateItem(ironBox);
					items.Add(item);
				}
			}

			// After a clear, the player starts on the exit tile. Otherwise mapOrder.initialPlayer
			// decides the start position.
			if (isGameClear) {
				player.mapPosition = map.UpStairsPosition;
			}
			else if (mapOrder.initialPlayer == InitialPlayer.UpStair) {
				player.mapPosition = map.UpStairsPosition;
			}
			else if (mapOrder.initialPlayer == InitialPlayer.DownStair) {
				player.mapPosition = map.DownStairsPosition;
			}
			else if (mapOrder.initialPlayer == InitialPlayer.Start) {
				// Start puts the player anywhere in the room holding the entry stairs (the down
				// stairs above ground, the up stairs underground), skipping a Hole cell. On floor
				// 0 underground, the entry cell itself is the Hole, so the player never starts on
				// it.
				IVector2 entryStairsPosition = !isUnderground ? map.DownStairsPosition : map.UpStairsPosition;
				Room startRoom = map.getRoom(entryStairsPosition);
				while (true) {
					player.mapPosition = new IVector2(startRoom.lx + random.Next(startRoom.dx), startRoom.ty + random.Next(startRoom.dy));
					if (map[player.mapPosition] != (byte)Map.Type.Hole) {
						break;
					}
				}
			}
			else {
				while (true) {
					player.mapPosition = new IVector2(random.Next(map.Width), random.Next(map.Height));
					if (map[player.mapPosition] == (byte)Map.Type.Room) {
						break;
					}
				}
			}
			player.dir = player.dispDir = 0;

			wanderingMonsterCount = 0;
			monsters = new List<Monster>();
			if (!isGameClear) {
				// Places 5 to 15 monsters, using the ids valid for this depth, each on a free Room
				// cell that is not the player's. If no id is valid for this depth, no monsters,
				// monster houses or extra chests are placed.
				int monsterCount = 5 + random.Next(11);
				List<int> monsterIds = GetMonsterList(mapOrder.absFloorLevel);
				if (monsterIds.Count > 0) {
					for (int i = 0; i < monsterCount; ++i) {
						IVector2 pMonster;
						while (true) {
							pMonster.x = random.Next(map.Width);
							pMonster.y = random.Next(map.Height);
							if (map[pMonster] == (byte)Map.Type.Room && pMonster != player.mapPosition && getMonster(pMonster) == null) {
								break;
							}
						}
						int monsterId = monsterIds[random.Next(monsterIds.Count)];
						monsters.Add(CreateMonster(pMonster, monsterId));
					}

					// When |floor| > 5, each room has a 10% chance to become a monster house. A
					// house holds 15 to 25 monsters taken from three levels deeper and 5 to 10
					// chests. Each placement gets 50 tries and is dropped if all of them fail.
					double monsterHouseRatio = mapOrder.absFloorLevel > 5 ? 0.1: 0;
					List<int> houseMonsterIds = GetMonsterList(mapOrder.absFloorLevel + 3);
					foreach (var room in rooms) {
						if (random.NextDouble() < monsterHouseRatio) {
							int monsterCount2 = 15 + random.Next(11);
							for (int i2 = 0; i2 < monsterCount2; ++i2) {
								for (int i3 = 0; i3 < 50; ++i3) {
									IVector2 pMonster = new IVector2();
									pMonster.x = room.lx + random.Next(room.dx);
									pMonster.y = room.ty + random.Next(room.dy);
									if (map[pMonster] == (byte)Map.Type.Room && pMonster != player.mapPosition && getMonster(pMonster) == null) {
										int monsterId = houseMonsterIds[random.Next(houseMonsterIds.Count)];
										monsters.Add(CreateMonster(pMonster, monsterId));
										break;
									}
								}
							}

							int ironBoxCount = 5 + random.Next(6);
							for (int i2 = 0; i2 < ironBoxCount; ++i2) {
								for (int i3 = 0; i3 < 50; ++i3) {
									IVector2 ironBox = new IVector2();
									ironBox.x = room.lx + random.Next(room.dx);
									ironBox.y = room.ty + random.Next(room.dy);
									if (map[ironBox] == (byte)Map.Type.Room && getItem(ironBox) == null) {
										Item item = CreateItem(ironBox);
										items.Add(item);
										break;
									}
								}
							}
						}
					}
				}

				// Shop stock starts from fixed lists chosen by depth: the standard set switches at
				// 15, and the equipment tiers switch at 5, 10 and 15. Floor 0 also gets the
				// ground-floor extras.
				shopItems = new List<Item>();
				if (Mathf.Abs(floorLevel) < 15) {
					shopItems.AddRange(Item.shopStandardItems0);
				}
				else {
					shopItems.AddRange(Item.shopStandardItems1);
				}
				if (floorLevel == 0) {
					shopItems.AddRange(Item.shopGroundItems);
				}
				if (Mathf.Abs(floorLevel) < 5) {
					shopItems.AddRange(Item.shopEquipItems0);
				}
				else if (Mathf.Abs(floorLevel) < 10) {
					shopItems.AddRange(Item.shopEquipItems1);
				}
				else if (Mathf.Abs(floorLevel) < 15) {
					shopItems.AddRange(Item.shopEquipItems2);
				}
				else {
					shopItems.AddRange(Item.shopEquipItems3);
				}
			
				// The number of random extras is drawn from [max / 2, max), where max = 3 +
				// |floor| / 2. On floor -10, max is 8, so there are 4 to 7 extra rolls.
				int maxShopRandomItemCount = 3 + Mathf.Abs(floorLevel) / 2;
				var shopRandomItemCount = random.Next(maxShopRandomItemCount / 2, maxShopRandomItemCount);
				for (int i = 0; i < shopRandomItemCount; ++i) {
					int newItemId = ItemData.CreateRandomShopItemId(random, Mathf.Abs(floorLevel));
					Item newItem = CreateItem(new IVector2(0, 0), newItemId, 0);
					// Shop items never carry a negative revision.
					if (newItem.revision < 0) {
						newItem.revision = -newItem.revision;
					}

					// A roll matching an existing entry in id, count and revision adds one to that
					// entry's stock instead of adding a new row. If the entry's stockCount is 0,
					// the roll is simply dropped.
					bool isFound = false;
					foreach (var item1 in shopItems) {
						if (item1.itemId == newItem.itemId && item1.count == newItem.count && item1.revision == newItem.revision) {
							isFound = true;
							if (item1.stockCount > 0) {
								++item1.stockCount;
							}
							break;
						}
					}
					if (isFound) {
						continue;
					}

					newItem.stockCount = 1;
					shopItems.Add(newItem);
				}
			}

			effects = new List<Effect>();
			illusionEnable = false;
			// Builds maxFloor hidden illusion monsters and maxFloor hidden illusion items for this
			// map. They stay invisible until UpdateIllusion sees that the player is under
			// illusion.
			InitializeIllusion(map.Width, map.Height, maxFloor, maxFloor);

			// The camera snaps to the player instead of easing in.
			viewPosition = targetViewPosition = player.dispCenterPosition;
			return true;
		}

        List<int> GetMonsterList(int absFloorLevel)
		{
			// Returns the ids whose startFloor..endFloor range (inclusive) contains the depth.
			// Depths beyond maxFloor are clamped, which lets monster houses ask for |floor| + 3.
			if (absFloorLevel > maxFloor) {
				absFloorLevel = maxFloor;
			}
			var r = new List<int>();
			for (int i = 0; i < MonsterData.MonsterCount; ++i) {
				if (absFloorLevel >= MonsterData.get(i).startFloor && absFloorLevel <= MonsterData.get(i).endFloor) {
					r.Add(i);
				}
			}
			return r;
		}

		public Item CreateItem(IVector2 p)
		{
            int absFloorLevel = Mathf.Abs(floorLevel);
            // While the exit amulet is held, item depth comes from the amulet's floor instead of
            // the current floor.
            Item exitAmulet = player.SearchItem(ItemData.getItemId("aExit"));
            if (exitAmulet != null)
            {
                absFloorLevel = ItemData.get(exitAmulet.itemId).floor;
            }

            // An itemCount of 0 lets the other CreateItem overload roll a stack size. Gold and
            // food get depth-scaled amounts instead.
            int itemCount = 0;
            int itemId = ItemData.CreateRandomItemIdWithoutAmulet(random, absFloorLevel);
            if (itemId == ItemData.getItemId("gold"))
            {
                itemCount = getRandomGold(1f);
            }
            if (itemId == ItemData.getItemId("food"))
            {
                itemCount = getRandomFood(1f);
            }
            Item item = CreateItem(p, itemId, itemCount);
            if (itemId == ItemData.getItemId("gold") || itemId == ItemData.getItemId("food"))
            {
            }
            else
            {
                // The chance of an unidentified item is (depth - 10)%: none at depth 10 or less,
                // and 15% at depth 25. Gold and food keep Item's default isIdentified.
                double unidentifiedRatio = (absFloorLevel - 10) / 100.0;
                item.isIdentified = random.NextDouble() >= unidentifiedRatio;
            }
            return item;
        }

        IVector2 CreateRandomPosition(System.Random random)
        {
            IVector2 r;
            // Picks a uniformly random Room cell. Monsters and items on the cell are not checked.
            while (true)
            {
                r.x = random.Next(map.Width);
                r.y = random.Next(map.Height);
                if (map[r] == (byte)Map.Type.Room)
                {
                    break;
                }
            }
            return r;
        }

		//Illusion
		public void InitializeIllusion(int mapWidth, int mapHeight, int monsterCount, int itemCount)
		{
			illusionMonsters = new List<Monster>();
			for (int i = 0; i < monsterCount; ++i) {
				IVector2 p = CreateRandomPosition(random);
				Monster monster = CreateMonster(p, random.Next(MonsterData.MonsterCount));
				// isRemove set to true with alpha 0 marks each fake as hidden. UpdateIllusion
				// moves it and reveals it once illusion is active.
				monster.isRemove = true;
				monster.alpha = 0;
				illusionMonsters.Add(monster);
			}
			illusionItems = new List<Item>();
			for (int i = 0; i < itemCount; ++i) {
				IVector2 p = CreateRandomPosition(random);
				Item item = CreateItem(p, ItemData.CreateRandomItemId(random, Mathf.Abs(floorLevel)), 0);
				item.isRemove = true;
				item.alpha = 0;
				illusionItems.Add(item);
			}
		}

		public void UpdateIllusion()
		{
			// Each fake cycles through states. While active, it fades in by 0.025 per frame,
			// reaching full in 40 frames. When illusion ends, or the player's stored rectangle
			// touches it, it is marked removed and fades out at the same rate. At alpha 0, if
			// illusion is still on, it reappears at a random Room cell.
			illusionEnable = player.isIllusion;
			foreach (Item item in illusionItems) {
				if (item.isRemove) {
					item.alpha -= 0.025f;
					if (item.alpha <= 0) {
						item.alpha = 0;
						if (illusionEnable) {
							item.mapPosition = CreateRandomPosition(random);
							item.isRemove = false;
						}
					}
				}
				else if (!illusionEnable) {
					item.isRemove = true;
				}
				else {
					item.alpha += 0.025f;
					if (item.alpha > 1.0f) {
						item.alpha = 1.0f;
					}

					if (item.dispRectangle.Intersects(player.dispRectangleStore)) {
						item.isRemove = true;
					}
				}
			}
			foreach (Monster monster in illusionMonsters) {
				if (monster.isRemove) {
					monster.alpha -= 0.025f;
					if (monster.alpha <= 0) {
						monster.alpha = 0;
						if (illusionEnable) {
							monster.mapPosition = CreateRandomPosition(random);
							monster.isRemove = false;
						}
					}
				}
				else if (!illusionEnable) {
					monster.isRemove = true;
				}
				else {
					monster.alpha += 0.025f;
					if (monster.alpha > 1.0f) {
						monster.alpha = 1.0f;
					}

					if (monster.dispRectangle.Intersects(player.dispRectangleStore)) {
						monster.isRemove = true;
					}
				}
			}
		}

		public void DrawIllusionItems(DrawContext dc)
		{
			foreach (Item item in illusionItems) {
				// A fake is drawn only while partly visible, inside the viewport, and on a cell
				// the map reports as visible.
				if (item.alpha > 0 && item.isInViewport(viewPosition) && map.isVisible(item.mapPosition)) {
					item.Draw(dc);
				}
			}
		}

		public void DrawIllusionMonsters(DrawContext dc)
		{
			foreach (Monster monster in illusionMonsters) {
				if (monster.alpha > 0 && monster.isInViewport(viewPosition) && map.isVisible(monster.mapPosition)) {
					monster.Draw(dc);
				}
			}
		}

		public Item CreateItem(IVector2 position, int itemId, int count, bool isRevisionZero = false)
		{
			var item = new Item();
			item.mapPosition = position;
			item.itemId = itemId;
			item.targetColor = item.color = item.kindInfo.color;
			item.isEquip = false;

			// カウントは１のアイテム
			if (item.isFlag(ItemFlag.CountOne)) {
				item.count = 1;
				item.revision = 0;
			}
			// 武器の場合
			else if (item.kindInfo.initialCount == 1) {
				item.count = 1;
				item.revision = Item.CreateRevision(random);
			}
			else {
				if (count == 0) {
					item.count = random.Next(1, item.kindInfo.initialCount + 1);
				}
				else {
					item.count = count;
				}
				item.revision = 0;
			}
			// getTurn stamps the turn on which the item was created.
			item.getTurn = turnCount;
			// isRevisionZero overrides any random revision given above.
			if (isRevisionZero) {
				item.revision = 0;
			}
			return item;
		}

		public Monster CreateMonster(IVector2 position, int monsterId)
		{
			var monster = new Monster();
			monster.isAwake = false;
			monster.radius = 30f;
			monster.moveFrame = random.Next(2);
			// The hue is random, with fixed saturation and value. Green is then scaled to 6/8 and
			// red to 7/8.
			monster.color = new Hsv((float)random.NextDouble(), 0.8f, 0.9f).ToColor();
			monster.color.g = (byte)(monster.color.g * 6 / 8);
			monster.color.r = (byte)(monster.color.r * 7 / 8);
			monster.targetColor = monster.color;
			monster.mapPosition = position;
			monster.nextPosition = monster.mapPosition;
			monster.monsterId = monsterId;
			// HP is drawn from [InitialHp, InitialHp × 1.5) and capped at 99, so InitialHp 40
			// gives 40 to 59. hpMax starts equal to it.
			monster.hp = random.Next(monster.InitialHp, monster.InitialHp * 150 / 100);
			if (monster.hp > 99) {
				monster.hp = 99;
			}
			monster.hpMax = monster.hp;
			return monster;
		}

		public void ClearGestures()
		{
			// Drops all pending touches, so input made during an animation is not replayed once
			// Normal mode resumes.
			touchEventQueue.Clear();
		}

		public void Update()
		{
			++playFrame;

			if (playFrame == 180) {
				SetStartPrompt(Prompt.DragMove);
			}

			// The player's visibility and screen rectangle are stored before anything moves this
			// frame. UpdateIllusion tests the fakes against this stored rectangle.
			player.isUnseenStore = player.isUnseen;
			player.dispRectangleStore = player.dispRectangle;

			// The log panel stays fully slid while the menu is open. Otherwise it eases 20% per
			// frame toward 1 while the menu opens and toward 0 at all other times.
			if (gameMode == GameMode.ItemMenu) {
				logSlideY = 1.0f;
			}
			else {
				logSlideY = Mathf.Lerp(logSlideY, gameMode == GameMode.ItemMenuOpen ? 1: 0, 0.2f);
			}
			infoY = Mathf.Lerp(infoY, (infoWindow == InfoWindow.Equip || infoEquipOn || infoEquipFrame > 0)? 1: 0, 0.2f);

			// Each change indicator counts toward 0 by one per frame, from either sign.
			if (player.changeFrameAp != 0) {
				player.changeFrameAp += player.changeFrameAp <= 0 ? 1: -1;
			}
			if (player.changeFrameAc != 0) {
				player.changeFrameAc += player.changeFrameAc <= 0 ? 1: -1;
			}
			if (player.changeFrameAg != 0) {
				player.changeFrameAg += player.changeFrameAg <= 0 ? 1: -1;
			}

			// After a clear, the player's items trail behind in a chain. Each item follows the one
			// before it, and the first item follows the player.
			if (isGameClear) {
				Vector2 pivot = player.dispCenterPosition;
				foreach (Item item in player.items) {
					item.UpdatePlayerItem(pivot, 0.2f);
					pivot = item.dispCenterPosition;
				}
			}

			// The menu open and close animations last 25 frames and swallow all input. Closing
			// saves the game and lands in nextGameMode.
			if (gameMode == GameMode.ItemMenuOpen) {
				if (++gameModeFrame == 25) {
					gameMode = GameMode.ItemMenu;
				}
				ClearGestures();
				return;
			}

			if (gameMode == GameMode.ItemMenuClose) {
				if (++gameModeFrame == 25) {
					gameMode = nextGameMode;
					gameModeFrame = 0;
					Save();
					isCloseMenu = true;
				}
				ClearGestures();
				return;
			}

			// World upkeep runs in every mode except the open item menu, including during the
			// animation modes below.
			if (gameMode != GameMode.ItemMenu) {
				if (player.isDead || !player.isSleep) {
					// Sleep and hunger gauges rise by 0.005 per frame (200 frames to full) while
					// the state lasts and fall by 0.05 (20 frames) otherwise, clamped to 0..1.
					sleepRate -= 0.05f;
				}
				else {
					sleepRate += 0.005f;
				}
				sleepRate = Mathf.Max(0, Mathf.Min(sleepRate, 1));

				if (player.isDead || !player.isHungry) {
					hungryRate -= 0.05f;
				}
				else {
					hungryRate += 0.005f;
				}
				hungryRate = Mathf.Max(0, Mathf.Min(hungryRate, 1));

				Effect.Update(effects);

				UpdateIllusion();

				// Removed items and doors are collected first and taken out after the loop,
				// because a List cannot change while foreach runs over it.
				List<Item> removeItems = new List<Item>();
				foreach (Item item in items) {
					item.Update();
					if (item.isRemove) {
						removeItems.Add(item);
					}
				}
				foreach (Item item in removeItems) {
					items.Remove(item);
				}

				List<Door> removeDoors = new List<Door>();
				foreach (Door door in doors) {
					door.Update();
					if (door.isRemove) {
						removeDoors.Add(door);
					}
				}
				foreach (Door door in removeDoors) {
					doors.Remove(door);
				}

				targetViewPosition = player.dispCenterPosition;
				// The camera eases 20% toward the player each frame, and the viewport is the
				// 480×480 square centred on it.
				viewPosition = Vector2.Lerp(viewPosition, targetViewPosition, 0.2f);
				viewport = new Rectangle((int)(viewPosition.x - 240), (int)(viewPosition.y - 240), 480, 480);
			}

			if (gameMode == GameMode.ItemMenu) {
				ClearGestures();
				return;
			}
			
			if (gameMode == GameMode.WarpIn) {
				// Over 40 frames of warp, viewDelta.y drops by 0 + 1 + … + 39 = 780. WarpOut then
				// adds 39 down to 0, which is the same 780, so viewDelta.y ends where it started.
				player.viewDelta.y -= gameModeFrame;
				if (++gameModeFrame == 40) {
					IVector2 warpPosition;
					// The warp target is a random Room cell with no living monster. The camera
					// jumps there without easing, and the area around it is revealed.
					while (true) {
						warpPosition = new IVector2(random.Next(map.Width), random.Next(map.Height));
						if (map[warpPosition] != (byte)Map.Type.Room) {
							continue;
						}
						if (getMonster(warpPosition) != null) {
							continue;
						}
						break;
					}
					player.mapPosition = warpPosition;
					gameMode = GameMode.WarpOut;
					gameModeFrame = 0;
					viewPosition = player.dispCenterPosition;
					viewport = new Rectangle((int)(viewPosition.x - 240), (int)(viewPosition.y - 240), 480, 480);
					map.ToVisible(player.mapPosition);
				}
				return;
			}

			if (gameMode == GameMode.WarpOut) {
				player.viewDelta.y += 39 - gameModeFrame;
				if (++gameModeFrame == 40) {
					gameMode = GameMode.Normal;
					ClearGestures();
					DonePlayerTurn();
				}
				return;
			}

			if (gameMode == GameMode.StairsIn || gameMode == GameMode.ExitIn) {
				// At frame 60 the next floor is built. floorLevel must be set before CreateMap,
				// because TryCreateMap reads it for stairs, shop and chests. While the exit amulet
				// is held, the map order uses the amulet's floor, but the player still arrives on
				// newFloorLevel.
				if (++gameModeFrame == 60) {
					if (gameMode == GameMode.ExitIn) {
						isGameClear = true;
					}

					Item exitAmulet = player.SearchItem(ItemData.getItemId("aExit"));
					MapOrder mapOrder = CreateMapOrder(!isGameClear && exitAmulet != null ? ItemData.get(exitAmulet.itemId).floor: newFloorLevel);
					// The player arrives on a random Room cell instead of at stairs, except after
					// a clear, where TryCreateMap uses the exit tile.
					mapOrder.initialPlayer = InitialPlayer.Random;
					floorLevel = newFloorLevel;
					CreateMap(mapOrder);
					gameMode = GameMode.StairsOut;
					gameModeFrame = 0;
					// Clearing logs the result with the final score, opens the log panel, reveals
					// the whole map, and lines up the player's items for the trailing chain.
					if (isGameClear) {
						AddLog("  " + StringResource.GetString("GameClear2"));
						AddLog(string.Format(StringResource.GetString("GameClear1"), player.name));
						AddLog(string.Format(StringResource.GetString("GameClear0"), GetFinalScore()));
						infoWindow = InfoWindow.Log;
						isUpdateInfoWindow = true;
						player.SetGameClear();
						isUpdateInfoWindow = true;
						map.ToFullVisible();
						foreach (var item in player.items) {
							item.SetPlayerItem(player.dispCenterPosition);
						}
					}
					else {
						AddLog(string.Format("～ {0} ～", floorTextJp));
					}
				}
				return;
			}

			if (gameMode == GameMode.StairsOut) {
				// Arrival ends after 60 frames. The map hint is enabled on any floor other than 0,
				// and the game is saved.
				if (++gameModeFrame == 60) {
					if (Mathf.Abs(floorLevel) != 0) {
						SetStartPrompt(Prompt.Map);
					}
					gameMode = GameMode.Normal;
					ClearGestures();
					Save();
				}
				return;
			}

			if (gameMode == GameMode.Attack) {
				// Damage resolves at frame 10, and the exchange ends at frame 60. A piercing
				// (Through) thrown item then resumes flight instead of ending the turn.
				if (++gameModeFrame == 10) {
					player.AttackMonster();
				}
				else if (gameModeFrame == 60) {
					if (throwItem != null && throwItem.isFlag(ItemFlag.Through)) {
						gameMode = GameMode.Throw;
					}
					else {
						throwItem = null;
						gameMode = GameMode.Normal;
						ClearGestures();
						player.OnStop();
						DonePlayerTurn();
					}
				}
				// The player recoils along targetVector, which decays by 20% per frame, and the
				// target is pushed the other way with a random shake.
				player.moveDelta -= player.targetVector * 0.5f;
				player.targetVector *= 0.8f;
				player.Update();

				targetMonster.moveDelta += player.targetVector * 0.5f + new FVector2((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f) * 4f;

				UpdateMonsters();
				return;
			}

			if (gameMode == GameMode.MonsterAction) {
				// Monster attacks resolve at frame 10. The player shakes until frame 50, and
				// attackers lunge on frames 1 and 2 and then drift back. No new turn is taken at
				// the end, because DonePlayerTurn started this mode.
				if (++gameModeFrame == 10) {
					ResultMonsterAttack();
				}
				else if (gameModeFrame == 60) {
					gameMode = GameMode.Normal;
					ClearGestures();
					player.OnStop();
				}
				if (gameModeFrame < 50) {
					player.moveDelta += new FVector2((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f) * 8f;
				}
				player.Update();
				foreach (Monster monster in monsters) {
					if (!monster.isAttack) {
						continue;
					}
					FVector2 v = player.centerPosition - monster.centerPosition;
					if (gameModeFrame <= 2) {
						monster.moveDelta += v * 0.3f;
					}
					else {
						monster.moveDelta -= v * 0.01f;
					}
				}
				UpdateMonsters();
				return;
			}

			if (gameMode == GameMode.Throw) {
				bool moved = false;

				// localPosition is the offset inside a 64-unit cell, kept in [-32, 32). Crossing
				// an edge wraps it and steps mapPosition, so x = 30 plus a velocity of 5 gives 35,
				// which becomes -29 in the next cell.
				throwItem.localPosition += throwVelocity;
				if (throwItem.localPosition.x >= 32) {
					throwItem.localPosition.x -= 64f;
					++throwItem.mapPosition.x;
					moved = true;
				}
				if (throwItem.localPosition.x < -32) {
					throwItem.localPosition.x += 64f;
					--throwItem.mapPosition.x;
					moved = true;
				}
				if (throwItem.localPosition.y >= 32) {
					throwItem.localPosition.y -= 64f;
					++throwItem.mapPosition.y;
					moved = true;
				}
				if (throwItem.localPosition.y < -32) {
					throwItem.localPosition.y += 64f;
					--throwItem.mapPosition.y;
					moved = true;
				}

				// Checks run only on entering a new cell. A monster there starts Attack. Otherwise
				// the flight stops, ending the turn, once the item is 5 cells from the player
				// (axisLength) or on a tile that Map.isThrowMovable rejects.
				if (moved) {
					Monster monster = getMonster(throwItem.mapPosition);
					if (monster != null) {
						if (throwItem.isFlag(ItemFlag.Through)) {
							gameMode = GameMode.Attack;
							gameModeFrame = 0;
							targetMonster = monster;
						}
						else {
							gameMode = GameMode.Attack;
							gameModeFrame = 0;
							targetMonster = monster;
							ClearGestures();
						}
					}
					else {
						//壁まで飛んでいったのでこのターンはお終い。
						int value = map[throwItem.mapPosition];
						IVector2 offsetFromPlayer = throwItem.mapPosition - player.mapPosition;
						if (offsetFromPlayer.axisLength >= 5 || !Map.isThrowMovable(value)) {
							throwItem = null;
							gameMode = GameMode.Normal;
							ClearGestures();
							DonePlayerTurn();
						}
					}
				}
				return;
			}

			if (gameMode == GameMode.MonsterSummon) {
				// Summon and item draw wait 60 frames and then fail if the target cell is the
				// player's own. Either way, the turn ends.
				if (++gameModeFrame == 60) {
					if (summonPosition == player.mapPosition) {
						AddLog(StringResource.GetString("GameSummonFailure"));
					}
					else {
						int monsterId = random.Next(MonsterData.MonsterCount);
						monsters.Add(CreateMonster(summonPosition, monsterId));
						AddLog(string.Format(StringResource.GetString("GameSummonSuccess"), MonsterData.get(monsterId).name));
					}
					gameMode = GameMode.Normal;
					ClearGestures();
					DonePlayerTurn();
				}
				return;
			}

			if (gameMode == GameMode.ItemDraw) {
				if (++gameModeFrame == 60) {
					if (drawPosition == player.mapPosition) {
						AddLog(StringResource.GetString("GameDrawItemFailure"));
					}
					else {
						Item item = CreateItem(drawPosition);
						items.Add(item);
						AddLog(string.Format(StringResource.GetString("GameDrawItemSuccess"), item.Name));
					}
					gameMode = GameMode.Normal;
					ClearGestures();
					DonePlayerTurn();
				}
				return;
			}

			if (gameMode == GameMode.Rod) {
				// The rod effect lands at frame maxFloor (30) on monsters 1 to 4 cells ahead by
				// nextPosition, farthest first. Status rods affect and log only monsters not
				// already in that state.
				if (++gameModeFrame == maxFloor) {
					List<Monster> lineMonsters = getRodLineMonsters(false);
					switch (rodItemId) {
						case "rPushAway":
							foreach (var monster in lineMonsters) {
								monster.PushAway(Dir4Vector.getDir(player.dir));
							}
							break;
						case "rFast":
							foreach (var monster in lineMonsters) {
								if (!monster.isFast) {
									monster.isFast = true;
									AddLog(string.Format(StringResource.GetString("GameRodFast"), monster.Name));
								}
							}
							break;
						case "rSlow":
							foreach (var monster in lineMonsters) {
								if (!monster.isSlow) {
									monster.isSlow = true;
									AddLog(string.Format(StringResource.GetString("GameRodSlow"), monster.Name));
								}
							}
							break;
						case "rSleep":
							foreach (var monster in lineMonsters) {
								if (!monster.isSleep) {
									monster.isSleep = true;
									AddLog(string.Format(StringResource.GetString("GameRodSleep"), monster.Name));
								}
							}
							break;
						case "rConfuse":
							foreach (var monster in lineMonsters) {
								if (!monster.isConfused) {
									monster.isConfused = true;
									AddLog(string.Format(StringResource.GetString("GameRodConfused"), monster.Name));
								}
							}
							break;
						case "rSeal":
							foreach (var monster in lineMonsters) {
								if (!monster.isSealed) {
									monster.isSealed = true;
									AddLog(string.Format(StringResource.GetString("GameRodSealed"), monster.Name));
								}
							}
							break;
						case "rThunder":
							foreach (var monster in lineMonsters) {
								// Thunder damage is 5 + level + 0..4, so at level 3 it is 8 to 12.
								int damage = 5 + player.level + random.Next(0, 5);
								AddLog(string.Format(StringResource.GetString("GameDamage"), monster.Name, damage));
								monster.Attacked(damage);
								player.CreateMonsterDamageEffectNumber(monster, damage);
							}
							break;
					}
					rodItemId = null;
					gameMode = GameMode.Normal;
					ClearGestures();
					DonePlayerTurn();
				}
				return;
			}

			
			// isTurnAction starts each Normal-mode frame false and is set when this frame spends a
			// turn.
			player.isTurnAction = false;
			// All queued touches are handled in this frame. A successful double-tap action, or a
			// hold, returns at once, leaving any later touches queued and skipping player.Update
			// and the monsters for this frame.
			if (!player.isDead && touchEventQueue.Count > 0) {
				while (touchEventQueue.Count > 0) {
					player.velocity = Vector2.zero;

					TouchEvent te = touchEventQueue.Dequeue();
					if (gameMode == GameMode.Normal) {
						if (te.type == TouchEventType.DragComplete) {
							player.OnFlow();
							player.isFlow = true;
						}
						else if (te.type == TouchEventType.FreeDrag) {
							player.accel += te.delta;
							player.OnMove(te.delta);
						}
						else if (te.type == TouchEventType.DoubleTap) {
							if (player.OnAction()) {
								return;
							}
						}
						else if (te.type == TouchEventType.Tap) {
							player.OnTurn(screenToWorld(te.position));
						}
						else if (te.type == TouchEventType.Hold) {
							return;
						}
					}
				}
			}
			else if (player.isFlow) {
				// With no input, a released drag keeps moving the player by its velocity until the
				// speed drops below 0.5, and then the player stops.
				player.OnMove(player.velocity);
				if (player.velocity.magnitude < 0.5f) {
					player.isFlow = false;
					player.OnStop();
				}
			}
			// accelList only ever holds the latest accel value.
			player.accelList.Add(player.accel);
			while (player.accelList.Count > 1) {
				player.accelList.RemoveAt(0);
			}
			player.Update();

			if (isRestClicked) {
				player.isTurnAction = true;
				isRestClicked = false;
				SoundManager.instance.PlaySe(Se.micro2);
			}

			if (player.isTurnAction) {
				DonePlayerTurn();
			}

			UpdateMonsters();
		}

		void UpdateMonsters()
		{
			// Updates every monster and then removes the ones flagged isRemove, after the loop.
			List<Monster> removeMonsters = new List<Monster>();
			foreach (Monster monster in monsters) {
				monster.Update();
				if (monster.isRemove) {
					removeMonsters.Add(monster);
				}
			}

			foreach (Monster monster in removeMonsters) {
				monsters.Remove(monster);
			}
		}

		void TurnAction()
		{
			// Per-turn upkeep for the player. Nothing happens once the game is cleared.
			if (isGameClear) {
				return;
			}
			if (player.isHungry && random.NextDouble() < hungryItemDropRatio) {
				player.randomDropItem();
			}

			player.ResumeByAutoPotion();
			player.ResumeTempStatus();
			player.ResumeStatus();

			// Food falls by 1 per turn and never goes below 0.
			if (player.food > 0) {
				player.food--;
			}

			// Each heal ring tries 1 + |revision| times to turn 3 food into 1 HP, while HP is
			// below max and food lasts. A +2 ring heals up to 3 HP for 9 food.
			foreach (Item item in player.equipRing) {
				if (item.id == "oHeal") {
					int count = 1 + item.absRevision;
					for (int j = 0; j < count; ++j) {
						if (player.hp < player.hpMax && player.food >= healRingFoodPerHp) {
							player.food -= healRingFoodPerHp;
							player.GetHp(1, false);
						}
					}
				}
			}

			// At 0 food, a held hunger amulet is used up and restores param food.
			if (player.food == 0) {
				Item amulet = player.SearchItem(ItemData.getItemId("aHungry"));
				if (amulet != null) {
					player.items.Remove(amulet);
					if (StringResource.isJapanese) {
						AddLog(string.Format(StringResource.GetString("GameHungryAmulet"), ItemData.get(amulet.itemId).name));
					}
					else {
						AddLog("  " + StringResource.GetString("GameHungryAmulet1"));
						AddLog(string.Format(StringResource.GetString("GameHungryAmulet0"), ItemData.get(amulet.itemId).name));
					}

					player.GetFood(amulet.param, true);
				}
			}

			if (player.isPoisoned) {
				player.Attacked(1);
			}

			// From depth 20, there is a 10% chance per turn of one spawn attempt on a random cell.
			// The cell must be an empty Corridor more than 5 cells from the player, and at most 5
			// spawns happen per floor. A failed attempt is not retried.
			if (Mathf.Abs(floorLevel) >= 20 && wanderingMonsterCount < 5 && random.NextDouble() < 0.1f) {
				IVector2 spawnPosition = new IVector2();
				spawnPosition.x = random.Next(map.Width);
				spawnPosition.y = random.Next(map.Height);
				if (map[spawnPosition] == (byte)Map.Type.Corridor) {
					if ((spawnPosition - player.mapPosition).axisDistance > 5 && getMonster(spawnPosition) == null) {
						List<int> monsterIds = GetMonsterList(Mathf.Abs(floorLevel));
						int monsterId = monsterIds[random.Next(monsterIds.Count)];
						monsters.Add(CreateMonster(spawnPosition, monsterId));
						++wanderingMonsterCount;
					}
				}
			}
		}

		public void DonePlayerTurn()
		{
			if (!isGameClear) {
				++turnCount;
			}

			// Fast runs upkeep twice per turn, slow runs it only on even turnCount, and both or
			// neither run it once.
			if (player.isFast && !player.isSlow) {
				TurnAction();
				TurnAction();
			}
			else if (player.isSlow && !player.isFast) {
				if ((turnCount & 1) == 0) {
					TurnAction();
				}
			}
			else {
				TurnAction();
			}

			bool isMonsterAction = false;

			// nextPosition is reset to the current cell for every monster first. While monsters
			// decide in order, getNextMonster then finds each monster that has not yet decided at
			// its current cell.
			foreach (Monster monster in monsters) {
				monster.nextPosition = monster.mapPosition;
			}
			foreach (Monster monster in monsters) {
				if (monster.isDead) {
					continue;
				}
				if (monster.DecideAction()) {
					isMonsterAction = true;
				}
			}
			// If any monster chooses an action, the game switches to MonsterAction, whose frame 10
			// resolves attacks through ResultMonsterAttack. ActTurn still runs now for every
			// living monster.
			if (isMonsterAction) {
				gameMode = GameMode.MonsterAction;
				gameModeFrame = 0;
			}
			foreach (Monster monster in monsters) {
				if (monster.isDead) {
					continue;
				}
				monster.ActTurn();
			}
		}

		public void ResultMonsterAttack()
		{
			foreach (Monster monster in monsters) {
				if (!monster.isAttack) {
					continue;
				}

				// Once the player is dead, pending attacks are cancelled instead of performed.
				if (player.isDead) {
					monster.isAttack = false;
				}
				else {
					monster.AttackPlayer();
				}
			}
		}

		public void Draw(DrawContext dc, int totalFrame)
		{
			// Drawn back to front: map, doors, the player's cell tint, items, monsters, trailing
			// items, player, thrown item, effects. Each list is filtered to the viewport and to
			// visible cells.
			map.Draw(dc, viewport, isGameClear, totalFrame, floorLevel);
			foreach (Door door in doors) {
				if (door.isInViewport(viewPosition) && map.isVisible(door.mapPosition)) {
					door.Draw(dc);
				}
			}
			// No cell tint is drawn while changing floors or exiting.
			if (
				gameMode == GameMode.StairsIn ||
				gameMode == GameMode.StairsOut ||
				gameMode == GameMode.ExitIn
			) {
			}
			else {
				dc.DrawRect(player.chipRectangle, player.color.ToColor() * player.alpha * 0.1f);
			}

			foreach (Item item in items) {
				if (item.isInViewport(viewPosition) && map.isVisible(item.mapPosition)) {
					item.Draw(dc);
				}
			}
			DrawIllusionItems(dc);
			foreach (Monster monster in monsters) {
				if (monster.isInViewport(viewPosition) && map.isVisible(monster.mapPosition)) {
					monster.Draw(dc);
				}
			}
			DrawIllusionMonsters(dc);
			if (isGameClear && gameMode != GameMode.StairsOut) {
				// The list is reversed so the first item in the chain, the one nearest the player,
				// is drawn last and on top. It is reversed back afterward so the list order is
				// kept.
				player.items.Reverse();
				foreach (Item item in player.items) {
					if (item.isInViewport(viewPosition) && map.isVisible(item.mapPosition)) {
						item.Draw(dc);
					}
				}
				player.items.Reverse();
			}
			player.Draw(dc);
			if (throwItem != null) {
				throwItem.Draw(dc);
			}

			Effect.Draw(dc, effects);
		}

		public bool isMovable(IVector2 p)
		{
			return Map.isMovable(map[p]);
		}

		public Monster getMonster(IVector2 p)
		{
			// Returns the first living monster at p by current position. getNextMonster does the
			// same by planned position.
			foreach (Monster monster in monsters) {
				if (monster.isDead) {
					continue;
				}
				if (monster.mapPosition == p) {
					return monster;
				}
			}
			return null;
		}
		public Monster getNextMonster(IVector2 p)
		{
			foreach (Monster monster in monsters) {
				if (monster.isDead) {
					continue;
				}
				if (monster.nextPosition == p) {
					return monster;
				}
			}
			return null;
		}
		public List<Monster> getNearMonsters(IVector2 p)
		{
			List<Monster> result = new List<Monster>();
			// Collects living monsters whose planned position lies within 4 cells of p on each
			// axis, a 9×9 square.
			foreach (Monster monster in monsters) {
				if (monster.isDead) {
					continue;
				}
				if (monster.nextPosition.x >= p.x - 4 && monster.nextPosition.x <= p.x + 4 &&
					monster.nextPosition.y >= p.y - 4 && monster.nextPosition.y <= p.y + 4) {
					result.Add(monster);
				}
			}
			return result;
		}
		/// <summary>
		/// Monsters 1..4 cells ahead by next position; with isAscending false the farthest come first.
		/// </summary>
		public List<Monster> getRodLineMonsters(bool isAscending)
		{
			List<Monster> result = new List<Monster>();
			Dir4 facing = Dir4Vector.getDir(player.dir);
			IVector2 v = Dir4Vector.get(facing);
			for (int i = 1; i <= 4; ++i) {
				// There is no wall check, so a monster behind a wall within 4 cells is still
				// included.
				int distance = !isAscending ? 5 - i: i;
				IVector2 cellPosition = player.mapPosition + v * distance;
				foreach (Monster monster in monsters) {
					if (monster.isDead) {
						continue;
					}
					if (monster.nextPosition == cellPosition) {
						result.Add(monster);
					}
				}
			}
			return result;
		}
		
		public Item getItem(IVector2 p)
		{
			// Returns the first item at p, including one already flagged isRemove but not yet
			// taken out by Update.
			foreach (Item item in items) {
				if (item.mapPosition == p) {
					return item;
				}
			}
			return null;
		}

		public bool isShop
		{
			get
			{
				// True when the player stands on the shop tile.
				return map[player.mapPosition] == (byte)Map.Type.Shop;
			}
		}

		public int GetFinalScore()
		{
			// Score = gold + food - turns + the buyGold of each held item, floored at 0. For
			// example, 500 + 100 - 800 + 300 = 100.
			int finalScore = 0;
			finalScore += player.gold;
			finalScore += player.food;
			finalScore -= turnCount;
			foreach (var item in player.items) {
				finalScore += item.buyGold;
			}
			if (finalScore < 0) {
				finalScore = 0;
			}
			return finalScore;
		}
	}
}
