using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// One kind of monster. The table index is the monsterId saved with a Monster, so entries only
	/// go at the end. Every floor 1..MyGame.maxFloor needs some monster in its
	/// startFloor..endFloor range.
	/// </summary>
	public class MonsterData
	{
		public readonly string name;
		/// <summary>
		/// What a starving player sees instead (the monster is drawn as food then).
		/// </summary>
		public readonly string hungryName;
		public readonly string shortName;
		public readonly int hp;
		public readonly int attackPoint;
		public readonly int armorClass;
		/// <summary>
		/// Percent chance to chase the player.
		/// </summary>
		public readonly int followRatio;
		public readonly int exp;
		/// <summary>
		/// The item id of its own drop, or "" for none.
		/// </summary>
		public readonly string dropItem;
		public readonly int startFloor;
		public readonly int endFloor;
		public readonly MonsterFlag flag;
		public Sprite texture;

		MonsterData(string name, string shortName, string hungryName, int hp, int attackPoint, int armorClass, int followRatio, int exp,
			string dropItem, int startFloor, int endFloor, MonsterFlag flag = MonsterFlag.None)
		{
			this.name = name;
			this.shortName = shortName;
			this.hungryName = hungryName;
			this.hp = hp;
			this.attackPoint = attackPoint;
			this.armorClass = armorClass;
			this.followRatio = followRatio;
			this.exp = exp;
			this.dropItem = dropItem;
			this.startFloor = startFloor;
			this.endFloor = endFloor;
			this.flag = flag;
		}

		// HP only comes back from potions and the ring of regeneration, so a fight on a monster's
		// first floor should cost a few HP of a player a level below 2 + 0.75 * floor, wearing
		// the gear found two floors up (floor 1: about 1 HP of 15 at level 1).
		// Magic users have a low attackPoint because their plain spell hits three times as hard.
		static readonly MonsterData[] table = {
			new MonsterData("giant rat", "rat", "roast rat", 5, 3, 0, 50, 2, "", 1, 3),
			new MonsterData("green slime", "slime", "slime jelly", 6, 3, 0, 30, 2, "", 1, 4),
			new MonsterData("cave bat", "bat", "bat skewer", 4, 4, 0, 70, 2, "", 1, 5, MonsterFlag.Fly),
			new MonsterData("kobold", "kobold", "kobold stew", 8, 5, 1, 60, 3, "food", 2, 6),
			new MonsterData("giant spider", "spider", "spider crisps", 12, 6, 2, 60, 3, "pPoison", 3, 7, MonsterFlag.Poison),
			new MonsterData("goblin thief", "goblin", "goblin pie", 13, 7, 2, 70, 4, "gold", 4, 8, MonsterFlag.Steal),
			new MonsterData("jackal", "jackal", "jackal kebab", 18, 10, 3, 85, 5, "", 5, 9),
			new MonsterData("mushroom man", "shroom", "mushroom soup", 18, 10, 3, 20, 5, "pConfuse", 5, 10, MonsterFlag.Confuse),
			new MonsterData("ghost", "ghost", "ghost meringue", 21, 11, 3, 60, 6, "", 6, 11, MonsterFlag.Through | MonsterFlag.Fly),
			new MonsterData("orc", "orc", "orc roast", 23, 12, 3, 60, 8, "wShortSword", 7, 12),
			new MonsterData("will-o'-wisp", "wisp", "wisp flambe", 26, 12, 3, 50, 11, "pIllusion", 8, 13, MonsterFlag.Illusion | MonsterFlag.Fly),
			new MonsterData("ghoul", "ghoul", "ghoul goulash", 25, 13, 4, 60, 14, "pUnPoison", 9, 14, MonsterFlag.Paralyze),
			new MonsterData("ogre", "ogre", "ogre steak", 34, 18, 5, 50, 18, "wLongSword", 10, 15, MonsterFlag.PushAway),
			new MonsterData("dark mage", "mage", "mage pudding", 36, 11, 5, 40, 23, "sIdentify", 11, 16, MonsterFlag.Magic),
			new MonsterData("fire lizard", "lizard", "grilled lizard", 38, 17, 5, 60, 31, "sBomb", 12, 17, MonsterFlag.BreathFire),
			new MonsterData("harpy", "harpy", "harpy drumstick", 41, 20, 5, 80, 40, "", 13, 18, MonsterFlag.Steal | MonsterFlag.Fly),
			new MonsterData("wraith", "wraith", "wraith souffle", 40, 20, 6, 60, 49, "", 14, 19, MonsterFlag.Through | MonsterFlag.Drain),
			new MonsterData("troll", "troll", "troll ribs", 42, 21, 6, 50, 65, "arScale", 15, 20, MonsterFlag.PushAway),
			new MonsterData("frost wolf", "wolf", "wolf chops", 54, 24, 7, 90, 86, "", 16, 21, MonsterFlag.BreathSnow),
			new MonsterData("medusa", "medusa", "medusa sushi", 57, 28, 7, 50, 109, "rSeal", 17, 22, MonsterFlag.Paralyze | MonsterFlag.Illusion),
			new MonsterData("vampire", "vampire", "vampire tartare", 56, 28, 8, 70, 135, "pHealBig", 18, 23, MonsterFlag.Drain | MonsterFlag.Fly),
			new MonsterData("minotaur", "minotaur", "minotaur burger", 58, 29, 8, 70, 178, "wBladeSword", 19, 24, MonsterFlag.PushAway),
			new MonsterData("lich", "lich", "lich jerky", 61, 19, 8, 50, 237, "sDispel", 20, 25, MonsterFlag.Magic | MonsterFlag.Drain),
			new MonsterData("chimera", "chimera", "chimera stew", 63, 28, 8, 70, 299, "", 21, 26, MonsterFlag.BreathFire | MonsterFlag.Fly),
			new MonsterData("phantom thief", "phantom", "phantom tart", 62, 32, 9, 80, 372, "aLucky", 22, 27, MonsterFlag.Steal | MonsterFlag.Through),
			new MonsterData("ice giant", "giant", "giant sorbet", 65, 29, 9, 50, 488, "shSteel", 23, 28, MonsterFlag.BreathSnow | MonsterFlag.PushAway),
			new MonsterData("basilisk", "basilisk", "basilisk fillet", 67, 33, 9, 60, 650, "", 24, 29, MonsterFlag.Poison | MonsterFlag.Paralyze),
			new MonsterData("dark knight", "knight", "knight pie", 70, 34, 9, 70, 820, "arChainMail", 25, 30, MonsterFlag.Confuse),
			new MonsterData("archmage", "archmage", "archmage parfait", 72, 22, 9, 50, 1020, "sMap", 26, 30, MonsterFlag.Magic | MonsterFlag.Confuse),
			// The deepest keep the amulet of exit (Monster.Dead drops it only from its floor on).
			new MonsterData("red dragon", "dragon", "dragon steak", 82, 35, 11, 60, 1785, "aExit", 28, 30, MonsterFlag.BreathFire | MonsterFlag.Fly),
			new MonsterData("ancient dragon", "ancient", "ancient dragon roast", 90, 37, 12, 70, 2250, "aExit", 29, 30, MonsterFlag.BreathSnow | MonsterFlag.PushAway | MonsterFlag.Fly),
		};

		public static int MonsterCount => table.Length;

		public static MonsterData get(int id)
		{
			return table[id];
		}

		public bool isFlag(MonsterFlag flag)
		{
			return (this.flag & flag) != 0;
		}

		public static void LoadContent(Sprite[] monsterSprites)
		{
			for (int i = 0; i < table.Length; ++i) {
				table[i].texture = monsterSprites[i];
			}
		}
	}
}
