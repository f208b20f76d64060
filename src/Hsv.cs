/*
 * Converts hue, saturation and value into an opaque Unity Color by the standard six-sector HSV
 * formula.
 */
using UnityEngine;

namespace Utility
{
	/// <summary>
	/// A colour by hue, saturation and value, each 0 to 1 (hue 0 red, 0.333 green, 0.667 blue).
	/// </summary>
	public struct Hsv
	{
		public float h;
		public float s;
		public float v;

		public Hsv(float h, float s, float v)
		{
			this.h = h;
			this.s = s;
			this.v = v;
		}

		public Color ToColor()
		{
			// Wraps any hue into 0..1 first, so h = 1.25 gives hue 1.5, sector 1 and f 0.5, the
			// same colour as h = 0.25.
			float hue = (h - Mathf.Floor(h)) * 6f;
			int sector = Mathf.FloorToInt(hue) % 6;
			float f = hue - Mathf.Floor(hue);
			float p = v * (1f - s);
			float q = v * (1f - s * f);
			float t = v * (1f - s * (1f - f));
			switch (sector) {
				case 0: return new Color(v, t, p);
				case 1: return new Color(q, v, p);
				case 2: return new Color(p, v, t);
				case 3: return new Color(p, q, v);
				case 4: return new Color(t, p, v);
				default: return new Color(v, p, q);
			}
		}
	}
}
