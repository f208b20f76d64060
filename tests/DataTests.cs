/*
 * Checks the game's static item and monster tables. Gold and food must hold slots 0 and 1, and
 * every item id named in the test, plus every monster's drop, must resolve to a table index. All
 * of the deepest monsters must drop the single exit amulet, which sits at maxFloor, the deepest
 * item floor. Seeded random item picks must never come from deeper than the floor asked for.
 */
using System;
using System.Linq;
using Metrogue;
using Xunit;

namespace Tests
{
	public class DataTests
	{
		/// <summary>
		/// The joined string is split on single spaces, so a doubled space would add an empty id;
		/// the assertion below shows that an empty id gives -1, and that would fail the check.
		/// </summary>
		static readonly string[] namedIds = (
			"pHeal pHealBig pPoison pUnPoison pConfuse pIllusion pUnIllusion pUnseen pPower pStrength pQuick " +
			"wClub wShortSword wLongSword wBladeSword wArrowPoison arLeather arMail arScale arChainMail " +
			"shLeather shWood shScale shSteel aExit aHungry aResurrect aHero aLucky " +
			"oJudge oHeal oDeny oUnseen oStrong oEndure oSpeed oPotion oUnsleep oIdentify " +
			"rPushAway rFast rSlow rSleep rConfuse rSeal rThunder sWeapon sArmor sShield sSleep sIdentify " +
			"sBomb sPhilos sDispel sMonster sItem sJump sNoise sMap").Split(' ');

		/// <summary>
		/// Every table entry, from index 0 to ItemCount - 1, read through the same get the game
		/// uses.
		/// </summary>
		static ItemData[] Items() => Enumerable.Range(0, ItemData.ItemCount).Select(ItemData.get).ToArray();

		static MonsterData[] Monsters() => Enumerable.Range(0, MonsterData.MonsterCount).Select(MonsterData.get).ToArray();

		[Fact]
		public void GoldFoodFirstAndEveryNamedIdResolves()
		{
			Assert.Equal(0, ItemData.getItemId("gold"));
			Assert.Equal(ItemKind.Gold, ItemData.get(0).kind);
			Assert.Equal(1, ItemData.getItemId("food"));
			Assert.Equal(ItemKind.Food, ItemData.get(1).kind);
			Assert.Equal(-1, ItemData.getItemId(""));
			foreach (var id in namedIds) Assert.True(ItemData.getItemId(id) >= 0, id);
			// Monsters whose dropItem is empty drop nothing and are skipped; every other drop must
			// name an item that exists.
			foreach (var m in Monsters().Where(m => m.dropItem != "")) Assert.True(ItemData.getItemId(m.dropItem) >= 0, m.dropItem);
			var kinds = Items().Select(d => d.kind).ToHashSet();
			Assert.Contains(ItemKind.Bow, kinds);
			Assert.Contains(ItemKind.Arrow, kinds);
			Assert.Contains(ItemKind.Throw, kinds);
		}

		[Fact]
		public void DeepestMonstersDropTheOnlyExitAmulet()
		{
			int deepest = Monsters().Max(m => m.startFloor);
			Assert.All(Monsters().Where(m => m.startFloor == deepest), m => Assert.Equal("aExit", m.dropItem));
			var exit = ItemData.get(ItemData.getItemId("aExit"));
			// Masking with OnlyOne tests that bit alone, whatever other flags the amulet carries.
			Assert.Equal(ItemFlag.OnlyOne, exit.flag & ItemFlag.OnlyOne);
			Assert.Equal(MyGame.maxFloor, exit.floor);
			// No item lies deeper than maxFloor, and the amulet sits at exactly that depth.
			Assert.Equal(MyGame.maxFloor, Items().Max(d => d.floor));
		}

		[Fact]
		public void RandomItemIsNeverDeeperThanTheFloor()
		{
			// A fixed seed makes the 400 draws the same on every run.
			var random = new Random(7);
			for (int i = 0; i < 400; ++i) {
				// The floor wraps from 0 to maxFloor, so i = maxFloor + 1 gives floor 0 again and
				// every depth is tried several times.
				int floor = i % (MyGame.maxFloor + 1);
				var d = ItemData.get(ItemData.CreateRandomItemId(random, floor));
				Assert.True(d.floor <= floor, d.id + " on floor " + floor);
			}
		}
	}
}
