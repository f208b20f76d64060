/*
 * Rebuilds a MyGameS from the binary layout that SerializeV2026031100 writes, reading each field
 * in exactly the same order with the matching reader for its type.
 */
using UnityEngine;

namespace Metrogue {
	public partial class MyGameS {
		/// <summary>
		/// Any field added to, removed from or reordered in the writer must change here in the same
		/// way, or every later field is read from the wrong bytes.
		/// </summary>
		public static MyGameS DeserializeV2026031100(System.IO.BinaryReader br) {
            var mgs = new MyGameS();
            mgs.gameName = br.ReadString();
            mgs.turnCount = br.ReadInt32();
            mgs.floorLevel = br.ReadInt32();
            mgs.infoY = br.ReadSingle();
            mgs.infoEquipOn = br.ReadBoolean();
            mgs.isRestClicked = br.ReadBoolean();
            mgs.gameMode = br.ReadEnum<GameMode>();
            mgs.nextGameMode = br.ReadEnum<GameMode>();
            mgs.gameModeFrame = br.ReadInt32();
            mgs.newFloorLevel = br.ReadInt32();
            mgs.isGameClear = br.ReadBoolean();
            mgs.isOpenMenu = br.ReadBoolean();
            mgs.isCloseMenu = br.ReadBoolean();
            mgs.logSlideY = br.ReadSingle();
            // Log lines come back as an array, to be replayed into the text box later.
            mgs.logs = br.ReadArray(b => b.ReadString());
            mgs.playFrame = br.ReadInt32();
            mgs.map = br.ReadClass(b => new Map());
            mgs.doors = br.ReadClassList(b => new Door());
            mgs.player = br.ReadClass(b => new Player());
            mgs.targetMonster = br.ReadClass(b => new Monster());
            mgs.monsters = br.ReadClassList(b => new Monster());
            mgs.hungryRate = br.ReadSingle();
            mgs.sleepRate = br.ReadSingle();
            mgs.rasterMask = br.ReadInt32();
            mgs.illusionEnable = br.ReadBoolean();
            mgs.illusionMonsters = br.ReadClassList(b => new Monster());
            mgs.illusionItems = br.ReadClassList(b => new Item());
            mgs.viewPosition = br.ReadFVector2();
            mgs.targetViewPosition = br.ReadFVector2();
            mgs.viewport = br.ReadRectangle();
            mgs.promptStartFlags = br.ReadInt32();
            mgs.promptEndFlags = br.ReadInt32();
            mgs.items = br.ReadClassList(b => new Item());
            mgs.shopItems = br.ReadClassList(b => new Item());
            mgs.effects = br.ReadClassList(b => new Effect());
            mgs.throwItem = br.ReadClass(b => new Item());
            mgs.throwVelocity = br.ReadFVector2();
            mgs.throwByHand = br.ReadBoolean();
            // rodItemId uses the nullable reader because it is null outside Rod mode.
            mgs.rodItemId = br.ReadNullableString();
            mgs.summonPosition = br.ReadIVector2();
            mgs.drawPosition = br.ReadIVector2();
            return mgs;
		}
	}
}
