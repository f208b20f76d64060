using System.Collections.Generic;
using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// A short animation on the field (beam, squares, summoning ring, rising text, damage number)
	/// or the player's tombstone, which stays. Saved with the game.
	/// </summary>
	[System.Serializable]
	public class Effect
	{
		public enum Kind
		{
			Cast,
			Rect,
			Summon,
			Message,
			Number,
			Tombstone,
		}

		public Kind kind;
		public EffectRectType rectType;
		// Map units; a cell's centre for the effects made on a cell.
		public FVector2 position;
		public Dir4 dir;
		public Color32S color;
		// Starts below 0 for a delayed effect, which shows from 0.
		public int frame;
		// Cells for Cast, the shown number for Number.
		public int length;
		public string text;

		// The eight neighbour directions, for the squares around a cell.
		static readonly Vector2[] around = {
			new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1), new Vector2(1, 0),
			new Vector2(1, 1), new Vector2(0, 1), new Vector2(-1, 1), new Vector2(-1, 0),
		};

		public Effect()
		{
		}

		// Frames until the effect is dropped.
		int duration
		{
			get {
				switch (kind) {
					case Kind.Cast: return 30;
					case Kind.Rect: return 40;
					case Kind.Number: return 40;
					case Kind.Tombstone: return int.MaxValue;
					default: return 60;
				}
			}
		}

		static FVector2 cellCenter(IVector2 p) => new FVector2(p.x * 64 + 32, p.y * 64 + 32);

		public static Effect CreateEffectCast(Vector2 position, Dir4 dir, Color color, int length)
		{
			return new Effect { kind = Kind.Cast, position = position, dir = dir, color = color, length = length };
		}

		public static Effect CreateEffectRect(IVector2 mapPosition, Color color, EffectRectType type)
		{
			return new Effect { kind = Kind.Rect, position = cellCenter(mapPosition), color = color, rectType = type };
		}

		public static Effect CreateEffectSummon(IVector2 mapPosition, Color color)
		{
			return new Effect { kind = Kind.Summon, position = cellCenter(mapPosition), color = color };
		}

		public static Effect CreateEffectMessage(Vector2 position, string text, Color color)
		{
			return new Effect { kind = Kind.Message, position = position, text = text, color = color };
		}

		public static Effect CreateEffectNumber(Vector2 position, Dir4 dir, int number, Color color, int delay)
		{
			return new Effect { kind = Kind.Number, position = position, dir = dir, length = number, color = color, frame = -delay };
		}

		public static Effect CreateEffectTombstone(IVector2 mapPosition)
		{
			return new Effect { kind = Kind.Tombstone, position = cellCenter(mapPosition), color = Color.white };
		}

		public static void Update(List<Effect> effects)
		{
			foreach (Effect effect in effects) {
				effect.frame++;
			}
			effects.RemoveAll(effect => effect.frame >= effect.duration);
		}

		public static void Draw(DrawContext dc, List<Effect> effects)
		{
			foreach (Effect effect in effects) {
				if (effect.frame >= 0) {
					effect.Draw(dc);
				}
			}
		}

		void Draw(DrawContext dc)
		{
			float t = (float)frame / duration;
			Color c = color;
			c.a *= 1 - t;
			Vector2 p = position;
			Vector2 v = (Vector2)Dir4Vector.get(dir);
			switch (kind) {
				case Kind.Cast:
					// The head runs out to length cells in 10 frames, then the beam fades.
					float reach = length * 64 * Mathf.Min(1f, frame / 10f);
					for (float d = 0; d <= reach; d += 16) {
						DrawSquare(dc, p + v * d, 12, c);
					}
					break;
				case Kind.Rect:
					for (int i = 0; i < 8; ++i) {
						Vector2 q;
						if (rectType == EffectRectType.Gather) {
							q = around[i] * 96 * (1 - t);
						}
						else if (rectType == EffectRectType.Rect) {
							q = around[i] * 96 * t;
						}
						else if (rectType == EffectRectType.Random) {
							// Fixed scattered directions and distances per square.
							float a = i * 2.4f;
							q = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * (48 + (i * 37 % 8) * 8) * t;
						}
						else {
							// A diagonal bar sweeping from the top-left to the bottom-right.
							q = new Vector2(-1, 1) * ((i - 3.5f) * 16) + new Vector2(1, 1) * (t * 128 - 64);
						}
						DrawSquare(dc, p + q, 16, c);
					}
					break;
				case Kind.Summon:
					dc.Draw(dc.texRing, p, c, frame * 0.1f, new Vector2(64, 64), 0.5f + 0.1f * Mathf.Sin(frame * 0.3f));
					break;
				case Kind.Message:
					dc.DrawString(text, p + new Vector2(0, -32 - frame), c, 0.5f, TextAnchor.MiddleCenter);
					break;
				case Kind.Number:
					// Pops away from the attacker along dir in a small arc.
					dc.DrawString(length.ToString(), p + v * (24 * t) + new Vector2(0, -40 * Mathf.Sin(Mathf.PI * t)), c, 0.5f, TextAnchor.MiddleCenter);
					break;
				case Kind.Tombstone:
					dc.Draw(dc.texTombstone, p - new Vector2(32, 32), color);
					break;
			}
		}

		static void DrawSquare(DrawContext dc, Vector2 center, int size, Color color)
		{
			dc.DrawRect(new Rectangle((int)center.x - size / 2, (int)center.y - size / 2, size, size), color);
		}
	}
}
