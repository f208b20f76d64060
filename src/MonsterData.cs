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

		// Balanced against a player of about level 2 + 0.75 * floor with the gear of that depth.
		// Magic users have a low attackPoint because their plain spell hits three times as hard.
		static readonly MonsterData[] table = {
			new MonsterData("giant rat", "rat", "roast rat", 6, 5, 1, 50, 2, "", 1, 3),
			new MonsterData("green slime", "slime", "slime jelly", 8, 5, 1, 30, 2, "", 1, 4),
			new MonsterData("cave bat", "bat", "bat skewer", 5, 6, 1, 70, 3, "", 1, 5, MonsterFlag.Fly),
			new MonsterData("kobold", "kobold", "kobold stew", 11, 8, 2, 60, 3, "food", 2, 6),
			new MonsterData("giant spider", "spider", "spider crisps", 12, 9, 3, 60, 4, "pPoison", 3, 7, MonsterFlag.Poison),
			new MonsterData("goblin thief", "goblin", "goblin pie", 14, 10, 3, 70, 5, "gold", 4, 8, MonsterFlag.Steal),
			new MonsterData("jackal", "jackal", "jackal kebab", 16, 12, 4, 85, 6, "", 5, 9),
			new MonsterData("mushroom man", "shroom", "mushroom soup", 20, 12, 4, 20, 7, "pConfuse", 5, 10, MonsterFlag.Confuse),
			new MonsterData("ghost", "ghost", "ghost meringue", 18, 14, 5, 60, 9, "", 6, 11, MonsterFlag.Through | MonsterFlag.Fly),
			new MonsterData("orc", "orc", "orc roast", 26, 17, 6, 60, 11, "wShortSword", 7, 12),
			new MonsterData("will-o'-wisp", "wisp", "wisp flambe", 22, 17, 6, 50, 13, "pIllusion", 8, 13, MonsterFlag.Illusion | MonsterFlag.Fly),
			new MonsterData("ghoul", "ghoul", "ghoul goulash", 30, 19, 7, 60, 16, "pUnPoison", 9, 14, MonsterFlag.Paralyze),
			new MonsterData("ogre", "ogre", "ogre steak", 40, 22, 8, 50, 20, "wLongSword", 10, 15, MonsterFlag.PushAway),
			new MonsterData("dark mage", "mage", "mage pudding", 28, 13, 8, 40, 24, "sIdentify", 11, 16, MonsterFlag.Magic),
			new MonsterData("fire lizard", "lizard", "grilled lizard", 36, 25, 9, 60, 28, "sBomb", 12, 17, MonsterFlag.BreathFire),
			new MonsterData("harpy", "harpy", "harpy drumstick", 36, 27, 10, 80, 34, "", 13, 18, MonsterFlag.Steal | MonsterFlag.Fly),
			new MonsterData("wraith", "wraith", "wraith souffle", 40, 28, 10, 60, 42, "", 14, 19, MonsterFlag.Through | MonsterFlag.Drain),
			new MonsterData("troll", "troll", "troll ribs", 56, 31, 11, 50, 52, "arScale", 15, 20, MonsterFlag.PushAway),
			new MonsterData("frost wolf", "wolf", "wolf chops", 50, 32, 12, 90, 64, "", 16, 21, MonsterFlag.BreathSnow),
			new MonsterData("medusa", "medusa", "medusa sushi", 52, 33, 13, 50, 78, "rSeal", 17, 22, MonsterFlag.Paralyze | MonsterFlag.Illusion),
			new MonsterData("vampire", "vampire", "vampire tartare", 58, 36, 13, 70, 95, "pHealBig", 18, 23, MonsterFlag.Drain | MonsterFlag.Fly),
			new MonsterData("minotaur", "minotaur", "minotaur burger", 70, 39, 14, 70, 115, "wBladeSword", 19, 24, MonsterFlag.PushAway),
			new MonsterData("lich", "lich", "lich jerky", 60, 26, 15, 50, 140, "sDispel", 20, 25, MonsterFlag.Magic | MonsterFlag.Drain),
			new MonsterData("chimera", "chimera", "chimera stew", 72, 43, 16, 70, 170, "", 21, 26, MonsterFlag.BreathFire | MonsterFlag.Fly),
			new MonsterData("phantom thief", "phantom", "phantom tart", 64, 44, 16, 80, 210, "aLucky", 22, 27, MonsterFlag.Steal | MonsterFlag.Through),
			new MonsterData("ice giant", "giant", "giant sorbet", 88, 48, 17, 50, 260, "shSteel", 23, 28, MonsterFlag.BreathSnow | MonsterFlag.PushAway),
			new MonsterData("basilisk", "basilisk", "basilisk fillet", 80, 50, 18, 60, 320, "", 24, 29, MonsterFlag.Poison | MonsterFlag.Paralyze),
			new MonsterData("dark knight", "knight", "knight pie", 90, 54, 19, 70, 390, "arChainMail", 25, 30, MonsterFlag.Confuse),
			new MonsterData("archmage", "archmage", "archmage parfait", 76, 34, 18, 50, 480, "sMap", 26, 30, MonsterFlag.Magic | MonsterFlag.Confuse),
			// The deepest keep the amulet of exit (Monster.Dead drops it only from its floor on).
			new MonsterData("red dragon", "dragon", "dragon steak", 110, 60, 20, 60, 600, "aExit", 28, 30, MonsterFlag.BreathFire | MonsterFlag.Fly),
			new MonsterData("ancient dragon", "ancient", "ancient dragon roast", 130, 64, 22, 70, 750, "aExit", 29, 30, MonsterFlag.BreathSnow | MonsterFlag.PushAway | MonsterFlag.Fly),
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
