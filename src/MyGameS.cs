/*
 * Save-game snapshot of MyGame. FromMyGame copies the state into a MyGameS, SerializeV2026031100
 * writes the fields to a BinaryWriter, DeserializeV2026031100 reads them back, and ToMyGame
 * rebuilds a MyGame, after which Deploy must run. MyGame fields that are not held here, such as
 * infoWindow, infoEquipFrame, isUpdateInfoWindow, appBarMode, miniMap, wanderingMonsterCount and
 * the random generator, come back at their MyGame defaults after a load. As a result, a restored
 * floor can spawn wandering monsters again from a count of 0.
 */
using System.Collections.Generic;
using Utility;

namespace Metrogue
{
	public partial class MyGameS : Binarizable
	{
        /// <summary>
        /// Identifier of the current binary layout. It is the same number as the suffix of the
        /// serializer and deserializer pair.
        /// </summary>
        public static readonly int Version = 2026031100;

        public string gameName;
		public int turnCount;
		public int floorLevel;

		public float infoY;
		public bool infoEquipOn = false;

		public bool isRestClicked = false;

		public GameMode gameMode;
		public GameMode nextGameMode;
		public int gameModeFrame;
		public int newFloorLevel;

		public bool isGameClear = false;
		public bool isOpenMenu = false;
		public bool isCloseMenu = false;

		public float logSlideY;

		/// <summary>
		/// Log lines from the text box. MyGame.Serialize sets them, not FromMyGame, so they may be
		/// null on a snapshot that has not gone through Serialize.
		/// </summary>
		public string[] logs;

		public int playFrame;

		//ゲームデータ
		public Map map;
		public List<Door> doors;
		public Player player;
		public Monster targetMonster;
		public List<Monster> monsters;
		public float hungryRate;
		public float sleepRate;

		//画面関連
		public FVector2 viewPosition;
		public FVector2 targetViewPosition;
		public Rectangle viewport;

		public int promptStartFlags;
		public int promptEndFlags;

		public List<Item> items;
		/// <summary>
		/// 商品
		/// </summary>
		public List<Item> shopItems;
		//エフェクト
		public List<Effect> effects;
		
		public Item throwItem;
		public FVector2 throwVelocity;
		public bool throwByHand;
		public string rodItemId;
		public IVector2 summonPosition;
		public IVector2 drawPosition;
		
		//Illusion relate
		public int rasterMask;
		public bool illusionEnable;

		public List<Monster> illusionMonsters;
		public List<Item> illusionItems;

		/// <summary>
		/// The field order here is the file format itself, and DeserializeV2026031100 reads the
		/// same sequence.
		/// </summary>
		public void SerializeV2026031100(System.IO.BinaryWriter bw) {
            bw.Write(gameName);
            bw.Write(turnCount);
            bw.Write(floorLevel);
            bw.Write(infoY);
            bw.Write(infoEquipOn);
            bw.Write(isRestClicked);
            bw.WriteEnum(gameMode);
            bw.WriteEnum(nextGameMode);
            bw.Write(gameModeFrame);
            bw.Write(newFloorLevel);
            bw.Write(isGameClear);
            bw.Write(isOpenMenu);
            bw.Write(isCloseMenu);
            bw.Write(logSlideY);
            bw.WriteArray((b, e) => b.Write(e), logs);
            bw.Write(playFrame);
            bw.WriteClass(map);
            bw.WriteClassList(doors);
            bw.WriteClass(player);
            bw.WriteClass(targetMonster);
            bw.WriteClassList(monsters);
            bw.Write(hungryRate);
            bw.Write(sleepRate);
            bw.Write(rasterMask);
            bw.Write(illusionEnable);
            bw.WriteClassList(illusionMonsters);
            bw.WriteClassList(illusionItems);
            bw.Write(viewPosition);
            bw.Write(targetViewPosition);
            bw.Write(viewport);
            bw.Write(promptStartFlags);
            bw.Write(promptEndFlags);
            bw.WriteClassList(items);
            bw.WriteClassList(shopItems);
            bw.WriteClassList(effects);
            bw.WriteClass(throwItem);
            bw.Write(throwVelocity);
            bw.Write(throwByHand);
            bw.WriteNullableString(rodItemId);
            bw.Write(summonPosition);
            bw.Write(drawPosition);
        }

		public string[] logsOrEmpty
		{
			get
			{
				// Never returns null, so ToMyGame always gives Deploy an array to replay.
				if (logs == null) {
					return new string[0];
				}
				return logs;
			}
		}

		public static MyGameS FromMyGame(MyGame myGame)
		{
			// Reference-type fields such as map, player and the lists are assigned, not copied, so
			// the snapshot shares those objects with the live game.
			var r = new MyGameS();
			r.gameName = myGame.gameName;
			r.turnCount = myGame.turnCount;
			r.floorLevel = myGame.floorLevel;
			r.infoY = myGame.infoY;
			r.infoEquipOn = myGame.infoEquipOn;
			r.isRestClicked = myGame.isRestClicked;
			r.gameMode = myGame.gameMode;
			r.nextGameMode = myGame.nextGameMode;
			r.gameModeFrame = myGame.gameModeFrame;
			r.newFloorLevel = myGame.newFloorLevel;
			r.isGameClear = myGame.isGameClear;
			r.isOpenMenu = myGame.isOpenMenu;
			r.isCloseMenu = myGame.isCloseMenu;
			r.logSlideY = myGame.logSlideY;
			r.playFrame = myGame.playFrame;
			r.map = myGame.map;
			r.doors = myGame.doors;
			r.player = myGame.player;
			r.targetMonster = myGame.targetMonster;
			r.monsters = myGame.monsters;
			r.hungryRate = myGame.hungryRate;
			r.sleepRate = myGame.sleepRate;
			r.rasterMask = myGame.rasterMask;
			r.illusionEnable = myGame.illusionEnable;
			r.illusionMonsters = myGame.illusionMonsters;
			r.illusionItems = myGame.illusionItems;
			r.viewPosition = myGame.viewPosition;
			r.targetViewPosition = myGame.targetViewPosition;
			r.viewport = myGame.viewport;
			r.promptStartFlags = myGame.promptStartFlags;
			r.promptEndFlags = myGame.promptEndFlags;
			r.items = myGame.items;
			r.shopItems = myGame.shopItems;
			r.effects = myGame.effects;
			r.throwItem = myGame.throwItem;
			r.throwVelocity = myGame.throwVelocity;
			r.throwByHand = myGame.throwByHand;
			r.rodItemId = myGame.rodItemId;
			r.summonPosition = myGame.summonPosition;
			r.drawPosition = myGame.drawPosition;
			return r;
		}

		/// <summary>
		/// FromMyGame backwards; the saved logs go to initialLogs, which Deploy replays into the log box.
		/// </summary>
		public MyGame ToMyGame()
		{
			var r = new MyGame();
			r.gameName = gameName;
			r.turnCount = turnCount;
			r.floorLevel = floorLevel;
			r.infoY = infoY;
			r.infoEquipOn = infoEquipOn;
			r.isRestClicked = isRestClicked;
			r.gameMode = gameMode;
			r.nextGameMode = nextGameMode;
			r.gameModeFrame = gameModeFrame;
			r.newFloorLevel = newFloorLevel;
			r.isGameClear = isGameClear;
			r.isOpenMenu = isOpenMenu;
			r.isCloseMenu = isCloseMenu;
			r.logSlideY = logSlideY;
			r.playFrame = playFrame;
			r.map = map;
			r.doors = doors;
			r.player = player;
			r.targetMonster = targetMonster;
			r.monsters = monsters;
			r.hungryRate = hungryRate;
			r.sleepRate = sleepRate;
			r.rasterMask = rasterMask;
			r.illusionEnable = illusionEnable;
			r.illusionMonsters = illusionMonsters;
			r.illusionItems = illusionItems;
			r.viewPosition = viewPosition;
			r.targetViewPosition = targetViewPosition;
			r.viewport = viewport;
			r.promptStartFlags = promptStartFlags;
			r.promptEndFlags = promptEndFlags;
			r.items = items;
			r.shopItems = shopItems;
			r.effects = effects;
			r.throwItem = throwItem;
			r.throwVelocity = throwVelocity;
			r.throwByHand = throwByHand;
			r.rodItemId = rodItemId;
			r.summonPosition = summonPosition;
			r.drawPosition = drawPosition;
			// Uses logsOrEmpty, so a snapshot whose logs were never set still restores with an
			// empty log.
			r.initialLogs = logsOrEmpty;
			return r;
		}
	}
}
