using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// What an item row shows for one item.
	/// </summary>
	public class ItemInfo
	{
		public string Equip { get; set; }
		public Color Color { get; private set; }
		public Sprite Texture { get; private set; }
		public string Text { get; private set; }
		public string SubText { get; private set; }

		public ItemInfo(string equip, Color color, Sprite texture, string text, string subText)
		{
			Equip = equip;
			Color = color;
			Texture = texture;
			Text = text;
			SubText = subText;
		}
	}
}
