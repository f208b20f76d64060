/*
 * Holds a fixed, read-only catalogue of item kinds and picks random item ids from it. Each entry
 * is built once in a static array whose position is its id. get and getItemId look entries up by
 * position or by string id. The three public random pickers share one helper that keeps the
 * entries found at the given depth and passing a kind filter, then draws one evenly with the
 * caller's System.Random.
 */
using System;
using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// One kind of item. The table index is the itemId saved with an Item, so entries only go at
	/// the end; 0 must stay gold and 1 food (Item.Update).
	/// </summary>
	public class ItemData
	{
		public readonly string id;
		public readonly string name;
		public readonly ItemKind kind;
		/// <summary>
		/// In the table, ap is nonzero only for the Weapon, Bow, Arrow and Throw kinds, and param0
		/// only for armor, shields, the strength, endurance and speed rings and aHungry.
		/// </summary>
		public readonly int ap;
		public readonly int param0;
		public readonly Color color;
		public readonly int gold;
		/// <summary>
		/// Flags combine bitwise, as aExit's CountOne | OnlyOne shows, and are tested by masking.
		/// </summary>
		public readonly ItemFlag flag;
		/// <summary>
		/// The shallowest |floor| the item is found on; it appears from there down.
		/// </summary>
		public readonly int floor;

		/// <summary>
		/// Entries that leave out flag get ItemFlag.None; in the table only the javelin and four of
		/// the amulets set one.
		/// </summary>
		ItemData(string id, string name, ItemKind kind, int ap, int param0, int rgb, int gold, int floor, ItemFlag flag = ItemFlag.None)
		{
			this.id = id;
			this.name = name;
			this.kind = kind;
			this.ap = ap;
			this.param0 = param0;
			// Unpacks a 0xRRGGBB int into an opaque colour: 0xffd700 gives r = 255/255 = 1, g =
			// 0xd7 = 215, 215/255 ≈ 0.843, and b = 0.
			color = new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);
			this.gold = gold;
			this.flag = flag;
			this.floor = floor;
		}

		/// <summary>
		/// Ids are positions, so gold is 0 and food 1 as the summary requires. Both have floor 0,
		/// as do the club, leather armor, leather shield and the healing and antidote potions,
		/// which keeps every picker below non-empty for any absFloorLevel of 0 or more.
		/// </summary>
		static readonly ItemData[] table = {
			new ItemData("gold", "gold", ItemKind.Gold, 0, 0, 0xffd700, 1, 0),
			new ItemData("food", "food", ItemKind.Food, 0, 0, 0xd2a060, 1, 0),

			new ItemData("wClub", "club", ItemKind.Weapon, 2, 0, 0xa07040, 40, 0),
			new ItemData("wShortSword", "short sword", ItemKind.Weapon, 4, 0, 0xc0c0c0, 200, 3),
			new ItemData("wLongSword", "long sword", ItemKind.Weapon, 7, 0, 0xd0d8e0, 600, 8),
			new ItemData("wBladeSword", "great blade", ItemKind.Weapon, 11, 0, 0xe0f0ff, 1500, 14),
			new ItemData("wBow", "short bow", ItemKind.Bow, 2, 0, 0xb08050, 300, 4),
			new ItemData("wArrow", "arrow", ItemKind.Arrow, 3, 0, 0xc8b090, 4, 2),
			new ItemData("wArrowPoison", "poison arrow", ItemKind.Arrow, 3, 0, 0x80c040, 8, 6),
			// A javelin flies on through the monsters it hits.
			new ItemData("wJavelin", "javelin", ItemKind.Throw, 6, 0, 0xb0b0b0, 20, 5, ItemFlag.Through),

			new ItemData("arLeather", "leather armor", ItemKind.Armor, 0, 1, 0xa0703c, 40, 0),
			new ItemData("arMail", "ring mail", ItemKind.Armor, 0, 3, 0xa8a8b0, 200, 3),
			new ItemData("arScale", "scale mail", ItemKind.Armor, 0, 5, 0x90a0b0, 600, 8),
			new ItemData("arChainMail", "chain mail", ItemKind.Armor, 0, 8, 0xc0d0e0, 1500, 14),
			new ItemData("shLeather", "leather shield", ItemKind.Shield, 0, 1, 0xa0703c, 30, 0),
			new ItemData("shWood", "wooden shield", ItemKind.Shield, 0, 2, 0xb08050, 150, 3),
			new ItemData("shScale", "scale shield", ItemKind.Shield, 0, 4, 0x90a0b0, 500, 8),
			new ItemData("shSteel", "steel shield", ItemKind.Shield, 0, 6, 0xd0e0f0, 1200, 14),

			new ItemData("oIdentify", "ring of insight", ItemKind.Ring, 0, 0, 0x80ffff, 200, 2),
			new ItemData("oDeny", "ring of denial", ItemKind.Ring, 0, 0, 0x606060, 50, 3),
			new ItemData("oStrong", "ring of strength", ItemKind.Ring, 0, 2, 0xff6040, 400, 4),
			new ItemData("oEndure", "ring of endurance", ItemKind.Ring, 0, 2, 0x4080ff, 400, 4),
			new ItemData("oUnsleep", "ring of wakefulness", ItemKind.Ring, 0, 0, 0xffff80, 300, 6),
			new ItemData("oJudge", "ring of judgement", ItemKind.Ring, 0, 0, 0xffc0ff, 500, 7),
			new ItemData("oPotion", "ring of remedy", ItemKind.Ring, 0, 0, 0xff80c0, 500, 9),
			new ItemData("oUnseen", "ring of invisibility", ItemKind.Ring, 0, 0, 0xe0e0ff, 700, 12),
			new ItemData("oHeal", "ring of regeneration", ItemKind.Ring, 0, 0, 0x60ff60, 800, 15),
			new ItemData("oSpeed", "ring of speed", ItemKind.Ring, 0, 1, 0x40ffc0, 900, 18),

			new ItemData("rFast", "rod of haste monster", ItemKind.Rod, 0, 0, 0xffa040, 30, 1),
			new ItemData("rPushAway", "rod of knockback", ItemKind.Rod, 0, 0, 0xa0a0ff, 60, 2),
			new ItemData("rSlow", "rod of slow monster", ItemKind.Rod, 0, 0, 0x80a0ff, 80, 4),
			new ItemData("rSleep", "rod of sleep", ItemKind.Rod, 0, 0, 0xe0ffff, 100, 5),
			new ItemData("rConfuse", "rod of confusion", ItemKind.Rod, 0, 0, 0xff80ff, 120, 7),
			new ItemData("rSeal", "rod of sealing", ItemKind.Rod, 0, 0, 0x909090, 150, 10),
			new ItemData("rThunder", "rod of lightning", ItemKind.Rod, 0, 0, 0xffff40, 250, 16),

			new ItemData("pHeal", "potion of healing", ItemKind.Potion, 0, 0, 0xff6080, 30, 0),
			new ItemData("pUnPoison", "potion of antidote", ItemKind.Potion, 0, 0, 0x80ff80, 20, 0),
			new ItemData("pPoison", "potion of poison", ItemKind.Potion, 0, 0, 0x40a040, 10, 1),
			new ItemData("pConfuse", "potion of confusion", ItemKind.Potion, 0, 0, 0xff80ff, 20, 2),
			new ItemData("pPower", "potion of power", ItemKind.Potion, 0, 0, 0xff4000, 60, 3),
			new ItemData("pStrength", "potion of protection", ItemKind.Potion, 0, 0, 0x4080ff, 60, 3),
			new ItemData("pIllusion", "potion of hallucination", ItemKind.Potion, 0, 0, 0xc080ff, 20, 4),
			new ItemData("pUnIllusion", "potion of clarity", ItemKind.Potion, 0, 0, 0xc0ffff, 40, 4),
			new ItemData("pQuick", "potion of speed", ItemKind.Potion, 0, 0, 0x40ffc0, 60, 5),
			new ItemData("pHealBig", "potion of extra healing", ItemKind.Potion, 0, 0, 0xff2060, 100, 8),
			new ItemData("pUnseen", "potion of invisibility", ItemKind.Potion, 0, 0, 0xe0e0ff, 120, 9),

			new ItemData("sNoise", "scroll of noise", ItemKind.Scroll, 0, 0, 0xffa0a0, 10, 1),
			new ItemData("sSleep", "scroll of sleep", ItemKind.Scroll, 0, 0, 0xe0ffff, 40, 1),
			new ItemData("sIdentify", "scroll of identify", ItemKind.Scroll, 0, 0, 0xffb6c1, 30, 1),
			new ItemData("sJump", "scroll of teleport", ItemKind.Scroll, 0, 0, 0x80ffc0, 50, 2),
			new ItemData("sWeapon", "scroll of enchant weapon", ItemKind.Scroll, 0, 0, 0xffc040, 100, 2),
			new ItemData("sArmor", "scroll of enchant armor", ItemKind.Scroll, 0, 0, 0x40c0ff, 100, 2),
			new ItemData("sShield", "scroll of enchant shield", ItemKind.Scroll, 0, 0, 0x4080ff, 100, 3),
			new ItemData("sPhilos", "scroll of philosophy", ItemKind.Scroll, 0, 0, 0xd0c0a0, 10, 3),
			new ItemData("sMonster", "scroll of summon monster", ItemKind.Scroll, 0, 0, 0xff4040, 10, 3),
			new ItemData("sMap", "scroll of magic mapping", ItemKind.Scroll, 0, 0, 0xffffa0, 80, 4),
			new ItemData("sBomb", "scroll of explosion", ItemKind.Scroll, 0, 0, 0xff2000, 80, 5),
			new ItemData("sDispel", "scroll of remove curse", ItemKind.Scroll, 0, 0, 0xffffff, 150, 8),
			new ItemData("sItem", "scroll of conjure item", ItemKind.Scroll, 0, 0, 0xffe080, 200, 12),

			// aHungry's param0 is the food it gives when the player starves.
			new ItemData("aHungry", "amulet of plenty", ItemKind.Amulet, 0, 500, 0xffa040, 300, 2, ItemFlag.CountOne),
			new ItemData("aResurrect", "amulet of life", ItemKind.Amulet, 0, 0, 0xfff0f0, 1500, 6, ItemFlag.CountOne),
			new ItemData("aLucky", "amulet of luck", ItemKind.Amulet, 0, 0, 0x40ff40, 600, 10),
			// Taking it off costs it a revision.
			new ItemData("aHero", "amulet of the hero", ItemKind.Amulet, 0, 0, 0xffd700, 2000, 20, ItemFlag.EquipFall),
			new ItemData("aExit", "amulet of exit", ItemKind.Amulet, 0, 0, 0xff00ff, 5000, MyGame.maxFloor, ItemFlag.CountOne | ItemFlag.OnlyOne),
		};

		public static int ItemCount => table.Length;

		/// <summary>
		/// There is no range check: an itemId below 0 or at least ItemCount throws
		/// IndexOutOfRangeException, so a -1 from getItemId has to be handled before calling this.
		/// </summary>
		public static ItemData get(int itemId)
		{
			return table[itemId];
		}

		/// <summary>
		/// The itemId of an id, or -1 when there is none (a monster's "" drop).
		/// </summary>
		public static int getItemId(string id)
		{
			// A linear scan that returns the first entry whose id matches by ordinal string
			// equality, so a lookup costs up to ItemCount comparisons.
			return Array.FindIndex(table, d => d.id == id);
		}

		public static int CreateRandomItemId(System.Random random, int absFloorLevel)
		{
			// The always-true filter leaves depth as the only limit, so gold, food and amulets are
			// all possible.
			return CreateRandom(random, absFloorLevel, d => true);
		}

		public static int CreateRandomItemIdWithoutAmulet(System.Random random, int absFloorLevel)
		{
			// Removes only the Amulet kind; every other kind is still limited by depth alone.
			return CreateRandom(random, absFloorLevel, d => d.kind != ItemKind.Amulet);
		}

		/// <summary>
		/// A shop's random stock: no gold, no food and nothing one-only.
		/// </summary>
		public static int CreateRandomShopItemId(System.Random random, int absFloorLevel)
		{
			// The OnlyOne test masks the flag, so an entry with OnlyOne among other flags, such as
			// aExit with CountOne, is still kept out.
			return CreateRandom(random, absFloorLevel, d => d.kind != ItemKind.Gold && d.kind != ItemKind.Food && (d.flag & ItemFlag.OnlyOne) == 0);
		}

		/// <summary>
		/// An even pick among the entries found on the floor that pass the filter.
		/// </summary>
		static int CreateRandom(System.Random random, int absFloorLevel, Predicate<ItemData> filter)
		{
			// Collects each qualifying index once, so every candidate has the same chance. At
			// absFloorLevel 3 the candidates are the floor-0 entries plus those with floor 1 to 3
			// that pass the filter.
			var ids = new System.Collections.Generic.List<int>();
			for (int i = 0; i < table.Length; ++i) {
				// The floor test runs first and && stops there, so the filter only sees entries
				// already found at this depth.
				if (table[i].floor <= absFloorLevel && filter(table[i])) {
					ids.Add(i);
				}
			}
			// With no candidate, as for a negative absFloorLevel, random.Next(0) returns 0 and
			// ids[0] throws ArgumentOutOfRangeException.
			return ids[random.Next(ids.Count)];
		}
	}
}
