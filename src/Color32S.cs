using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// A colour as four bytes, the form the save stores; it converts to and from Color.
	/// </summary>
	[System.Serializable]
	public struct Color32S
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32S(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color ToColor() => new Color(r / 255f, g / 255f, b / 255f, a / 255f);

		/// <summary>
		/// Moves from a toward b by t, per channel.
		/// </summary>
		public static Color32S Lerp(Color32S a, Color32S b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color32S(
				(byte)(a.r + (b.r - a.r) * t),
				(byte)(a.g + (b.g - a.g) * t),
				(byte)(a.b + (b.b - a.b) * t),
				(byte)(a.a + (b.a - a.a) * t));
		}

		static byte ToByte(float f) => (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);

		public static implicit operator Color(Color32S c) => c.ToColor();
		public static implicit operator Color32S(Color c) => new Color32S(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

		public static bool operator ==(Color32S x, Color32S y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
		public static bool operator !=(Color32S x, Color32S y) => !(x == y);

		public override bool Equals(object obj) => obj is Color32S c && c == this;
		public override int GetHashCode() => (r << 24) | (g << 16) | (b << 8) | a;
	}
}
