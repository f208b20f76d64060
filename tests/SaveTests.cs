/*
 * Checks that a game state survives Binarizer.Serialize and MyGame.Deserialize unchanged, and that
 * data carrying an unknown version number is refused. MakeGame fills the state through reflection
 * and by hand. AssertDeepEqual compares two states field by field, descending into lists, arrays
 * and nested objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Metrogue;
using Utility;
using Xunit;

namespace Tests
{
	public class SaveTests
	{
		/// <summary>
		/// Only public instance fields are filled and compared; properties and private fields are
		/// not.
		/// </summary>
		const BindingFlags Fields = BindingFlags.Public | BindingFlags.Instance;

		// Every scalar field gets a value of its own; the objects cover null, empty and nested cases.
		static MyGameS MakeGame()
		{
			var s = new MyGameS();
			// i rises for every field, filled or not, so the int, float, string and vector fields
			// each get a value of their own; the first field sees 2.
			int i = 1;
			foreach (FieldInfo f in typeof(MyGameS).GetFields(Fields)) {
				Type t = f.FieldType;
				i++;
				if (t == typeof(int)) f.SetValue(s, i);
				else if (t == typeof(float)) f.SetValue(s, i + 0.5f);
				else if (t == typeof(bool)) f.SetValue(s, true);
				else if (t == typeof(string)) f.SetValue(s, "s" + i);
				else if (t.IsEnum) f.SetValue(s, Enum.ToObject(t, 2));
				else if (t == typeof(FVector2)) f.SetValue(s, new FVector2(i, -i));
				else if (t == typeof(IVector2)) f.SetValue(s, new IVector2(i, -i));
				else if (t == typeof(Rectangle)) f.SetValue(s, new Rectangle(i, 1, 2, 3));
			}
			// rodItemId and rightTopText are null, illusionMonsters is empty and a monster holds a
			// stolen item, so null, empty and nested values all go through the round trip.
			s.rodItemId = null;
			s.logs = new[] { "first", "second" };
			s.map = new Map(3, 3);
			s.map[1, 1] = (int)Map.Type.Room;
			s.map.rooms.Add(new Room(0, 0, 3, 3));
			s.doors = new List<Door> { new Door(DoorType.Vertical) { openFrame = 3 } };
			s.player = new Player { name = "hero", gold = 12, rightTopText = null };
			s.player.accelList.Add(new FVector2(1, 2));
			s.player.items.Add(new Item { itemId = 3, count = 2, isEquip = true });
			s.monsters = new List<Monster> {
				new Monster { monsterId = 4, attackType = AttackType.BreathFire, stolenItem = new Item { itemId = 5 } },
				new Monster { monsterId = 6, mapPosition = new IVector2(2, 1) },
			};
			s.illusionMonsters = new List<Monster>();
			s.items = new List<Item> { new Item { itemId = 7, color = new Color32S(1, 2, 3, 4), isIdentified = false } };
			s.shopItems = new List<Item> { new Item { itemId = 8, stockCount = 1 } };
			s.effects = new List<Effect> { new Effect { text = "hit", length = 5 } };
			s.throwItem = new Item { itemId = 9 };
			return s;
		}

		// Walks public instance fields, list elements and array elements.
		static void AssertDeepEqual(object expected, object actual, string path)
		{
			// Both null passes; only one null fails.
			if (expected == null || actual == null) {
				Assert.True(expected == actual, path);
				return;
			}
			Type t = expected.GetType();
			Assert.Equal(t, actual.GetType());
			// Floats compare with Equals, so the round trip has to give back exactly the same
			// value.
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) {
				Assert.True(expected.Equals(actual), path);
			}
			else if (expected is IList e) {
				var a = (IList)actual;
				Assert.True(e.Count == a.Count, path);
				for (int i = 0; i < e.Count; i++) {
					AssertDeepEqual(e[i], a[i], path + "[" + i + "]");
				}
			}
			else {
				// Structs such as the vectors, and other objects, are compared through their
				// public fields.
				foreach (FieldInfo f in t.GetFields(Fields)) {
					AssertDeepEqual(f.GetValue(expected), f.GetValue(actual), path + "." + f.Name);
				}
			}
		}

		[Fact]
		public void ReadsBackWhatWasWritten()
		{
			MyGameS s = MakeGame();
			// MakeGame leaves these two null, so their null round trip is covered.
			Assert.Null(s.targetMonster);
			Assert.Null(s.illusionItems);
			// Serialize returns a string, Base64 as the next test shows, which Deserialize reads
			// back.
			AssertDeepEqual(s, MyGame.Deserialize(Binarizer.Serialize(s)), "game");
		}

		[Fact]
		public void UnknownVersionThrows()
		{
			byte[] bytes = Convert.FromBase64String(Binarizer.Serialize(MakeGame()));
			// Writes Version + 1 over the leading bytes of the decoded data, where the version is
			// stored.
			BitConverter.GetBytes(MyGameS.Version + 1).CopyTo(bytes, 0);
			var e = Assert.Throws<InvalidDataException>(() => MyGame.Deserialize(Convert.ToBase64String(bytes)));
			// The exception message names the version found.
			Assert.Contains((MyGameS.Version + 1).ToString(), e.Message);
		}
	}
}
