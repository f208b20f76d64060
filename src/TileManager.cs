using System.Collections.Generic;
using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// Collects what the field draws in a frame, shifted into view units (480 square, y down);
	/// Unity would build its mesh from these lists.
	/// </summary>
	public class TileManager : MonoBehaviour
	{
		/// <summary>
		/// A sprite (null for a plain rectangle) over rect, turned by rotate radians about origin
		/// (relative to rect's corner) and, when mask is set, clipped to it.
		/// </summary>
		public struct Tile
		{
			public Sprite sprite;
			public Rect rect;
			public Color color;
			public float rotate;
			public Vector2 origin;
			public Rect? mask;
		}

		public struct TextTile
		{
			public string text;
			public Vector2 position;
			public Color color;
			public float scale;
			public TextAnchor alignment;
		}

		public readonly List<Tile> tiles = new List<Tile>();
		public readonly List<TextTile> texts = new List<TextTile>();
		public Vector2 offset { get; private set; }

		public void StartTile(Vector2 offset)
		{
			this.offset = offset;
			tiles.Clear();
			texts.Clear();
		}

		public void AddTile(Sprite sprite, Rectangle r, Color color)
		{
			tiles.Add(new Tile { sprite = sprite, rect = new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height), color = color });
		}

		/// <summary>
		/// position is where origin lands.
		/// </summary>
		public void AddTile(Sprite sprite, Vector2 position, Vector2 size, Color color, float rotate, Vector2 origin)
		{
			Vector2 p = position - origin + offset;
			tiles.Add(new Tile { sprite = sprite, rect = new Rect(p.x, p.y, size.x, size.y), color = color, rotate = rotate, origin = origin });
		}

		/// <summary>
		/// maskPosition is relative to position.
		/// </summary>
		public void AddTileMask(Sprite sprite, Vector2 position, Vector2 size, Color color, Vector2 maskPosition, Vector2 maskSize)
		{
			Vector2 p = position + offset;
			Vector2 m = p + maskPosition;
			tiles.Add(new Tile { sprite = sprite, rect = new Rect(p.x, p.y, size.x, size.y), color = color, mask = new Rect(m.x, m.y, maskSize.x, maskSize.y) });
		}

		public void AddText(string text, Vector2 position, Color color, float scale, TextAnchor alignment)
		{
			texts.Add(new TextTile { text = text, position = position + offset, color = color, scale = scale, alignment = alignment });
		}

		/// <summary>
		/// Ends the frame; the lists keep what was added until the next StartTile.
		/// </summary>
		public void EndTile()
		{
		}
	}
}
