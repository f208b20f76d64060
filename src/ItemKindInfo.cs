using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// What all items of one ItemKind share; the table is indexed by the kind.
	/// </summary>
	public class ItemKindInfo
	{
		public readonly ItemKind kind;
		/// <summary>
		/// Shown for an unidentified item, followed by "?".
		/// </summary>
		public readonly string name;
		public readonly string idName;
		/// <summary>
		/// The item's tile colour.
		/// </summary>
		public readonly Color color;
		/// <summary>
		/// 1 marks equipment, which gets a random revision; for stacking kinds the largest
		/// random stack.
		/// </summary>
		public readonly int initialCount;
		public readonly bool enableUse;
		public readonly bool enableEquip;
		public Sprite texture;

		ItemKindInfo(ItemKind kind, string name, Color color, int initialCount, bool enableUse, bool enableEquip)
		{
			this.kind = kind;
			this.name = name;
			idName = name;
			this.color = color;
			this.initialCount = initialCount;
			this.enableUse = enableUse;
			this.enableEquip = enableEquip;
		}

		static readonly ItemKindInfo[] table = {
			new ItemKindInfo(ItemKind.Gold, "gold", new Color(1f, 0.85f, 0.1f), 50, false, false),
			new ItemKindInfo(ItemKind.Food, "food", new Color(0.9f, 0.6f, 0.3f), 100, false, false),
			new ItemKindInfo(ItemKind.Weapon, "weapon", new Color(0.8f, 0.85f, 0.95f), 1, false, true),
			new ItemKindInfo(ItemKind.Bow, "bow", new Color(0.75f, 0.55f, 0.3f), 1, false, true),
			new ItemKindInfo(ItemKind.Throw, "throwing weapon", new Color(0.7f, 0.75f, 0.8f), 5, true, false),
			new ItemKindInfo(ItemKind.Arrow, "arrow", new Color(0.85f, 0.75f, 0.55f), 10, true, false),
			new ItemKindInfo(ItemKind.Armor, "armor", new Color(0.5f, 0.7f, 0.9f), 1, false, true),
			new ItemKindInfo(ItemKind.Shield, "shield", new Color(0.4f, 0.55f, 1f), 1, false, true),
			new ItemKindInfo(ItemKind.Ring, "ring", new Color(1f, 0.5f, 1f), 1, false, true),
			new ItemKindInfo(ItemKind.Rod, "rod", new Color(0.7f, 0.45f, 1f), 5, true, false),
			new ItemKindInfo(ItemKind.Potion, "potion", new Color(1f, 0.4f, 0.5f), 3, true, false),
			new ItemKindInfo(ItemKind.Scroll, "scroll", new Color(1f, 1f, 0.85f), 2, true, false),
			new ItemKindInfo(ItemKind.Amulet, "amulet", new Color(0.4f, 1f, 0.6f), 1, false, true),
		};

		public static ItemKindInfo get(ItemKind kind)
		{
			return table[(int)kind];
		}

		public static void LoadContent(Sprite[] itemSprites)
		{
			foreach (var info in table) {
				info.texture = itemSprites[(int)info.kind];
			}
		}
	}
}
