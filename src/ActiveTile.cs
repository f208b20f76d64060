/*
 * A grid tile whose drawn position is its 64 px cell center plus a local offset and two animation
 * offsets that shrink each update. Update also fades color toward targetColor and text color back
 * to white. Draw renders the displayed square, filled or outlined, with optional lower-left text.
 * The hit tests treat a map cell as blocked when it is not movable for the player.
 */
using System;
using UnityEngine;

namespace Metrogue
{
	[Serializable]
	public class ActiveTile
	{
		public bool isRemove;
		public IVector2 mapPosition;
		public FVector2 localPosition;
		public Color32S color = new Color32S(0, 0, 0, 255);
		public FVector2 moveDelta;
		public FVector2 pushAwayDelta;
		public float radius;
		public Color32S targetColor;
		public bool isOutline;
		public Color32S textColor = new Color32S(255, 255, 255, 255);
		public float alpha = 1f;
		public string leftBottomText;
		public string rightTopText;
		public int hp;
		public int hpMax;


		protected static MyGame game => Manager.game;

		public virtual float moveSpeed => 0.93f;

		public virtual float pushAwaySpeed => 0.8f;

		public Vector2 dispCenterPosition => centerPosition + localPosition + moveDelta + pushAwayDelta;

		/// <summary>
		/// Cell (2, 3) gives center (160, 224).
		/// </summary>
		public FVector2 centerPosition => new FVector2(mapPosition.x * 64 + 32, mapPosition.y * 64 + 32);

		public Rectangle chipRectangle
		{
			get
			{
				Rectangle r = new Rectangle();

				Vector2 p = centerPosition;

				// Insets 2 px on each side, giving a 60 px square inside the 64 px cell.
				r.x = (int)p.x - 32 + 2;
				r.y = (int)p.y - 32 + 2;
				r.width = 60;
				r.height = 60;

				return r;
			}
		}

		public virtual Rectangle dispRectangle
		{
			get
			{
				Rectangle r = new Rectangle();

				Vector2 p = dispCenterPosition;

				// The square's size comes from radius, not the cell, so a radius of 0 yields an
				// empty rectangle.
				r.x = (int)(p.x - radius);
				r.y = (int)(p.y - radius);
				r.width = (int)(radius * 2f);
				r.height = (int)(radius * 2f);

				return r;
			}
		}


		public bool isInViewport(Vector2 viewPosition)
		{
			var d = dispRectangle;

			// Culls only when the rectangle lies entirely more than 240 px from viewPosition on an
			// axis; partial overlap still counts as visible.
			if (d.Right < viewPosition.x - 240) { return false; }
			if (d.Left > viewPosition.x + 240) { return false; }

			if (d.Bottom < viewPosition.y - 240) { return false; }
			if (d.Top > viewPosition.y + 240) { return false; }

			return true;
		}


		public bool isHitMap(Vector2 p)
		{
			int x = Mathf.FloorToInt(p.x / 64);
			int y = Mathf.FloorToInt(p.y / 64);

			// The tile's own cell never counts as blocking.
			if (x == mapPosition.x && y == mapPosition.y) { return false; }

			return !Map.isMovablePlayer(game.map[x, y], game.player.isUnseen);
		}

		public bool isHitMapRectangle(Vector2 p, float r)
		{
			// Only the four corners of a square with half-width r are sampled.
			if (isHitMap(p + new Vector2(-r, -r)) || isHitMap(p + new Vector2(r, -r)) ||
				isHitMap(p + new Vector2(-r, r)) || isHitMap(p + new Vector2(r, r))) { return true; }

			return false;
		}

		public virtual void Update()
		{
			// Offsets decay geometrically rather than linearly. A 64 px offset falls to about 31
			// px after 10 updates at 0.93, while pushAwayDelta at 0.8 keeps only about 11%.
			moveDelta *= moveSpeed;
			pushAwayDelta *= pushAwaySpeed;

			if (targetColor != color) { color = Color32S.Lerp(targetColor, color, 0.875f); }

			if (textColor != new Color32S(255, 255, 255, 255))
			{
				// Each channel climbs by 8 and snaps to 255 from 248, so black text returns to
				// white after 32 updates.
				byte r = (byte)(textColor.r >= 248 ? 255 : textColor.r + 8);
				byte g = (byte)(textColor.g >= 248 ? 255 : textColor.g + 8);
				byte b = (byte)(textColor.b >= 248 ? 255 : textColor.b + 8);

				textColor = new Color32S(r, g, b, 255);
			}
		}

		public virtual void Draw(DrawContext dc)
		{
			var r = dispRectangle;

			if (isOutline)
			{
				// alpha scales the whole color, so it fades both fill and outline.
				dc.DrawRectOutline(r, color.ToColor() * alpha);
			}
			else
			{
				dc.DrawRect(r, color.ToColor() * alpha);
			}

			// The text is anchored at its lower-left corner, 33 px above the rectangle's bottom
			// edge.
			if(leftBottomText != null && leftBottomText != string.Empty)
			{
				dc.DrawString(leftBottomText, new Vector2(r.Left + 5, r.Bottom + 2 - 35), textColor.ToColor() * alpha, 0.5f, TextAnchor.LowerLeft);
			}
		}
	}
}
