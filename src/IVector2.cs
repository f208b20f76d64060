using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// A map cell or a step between cells, in whole cells.
	/// </summary>
	[System.Serializable]
	public struct IVector2
	{
		public int x;
		public int y;

		public IVector2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// The larger of |x| and |y|.
		/// </summary>
		public int axisLength => Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));

		/// <summary>
		/// |x| + |y|.
		/// </summary>
		public int axisDistance => Mathf.Abs(x) + Mathf.Abs(y);

		public static IVector2 operator +(IVector2 a, IVector2 b) => new IVector2(a.x + b.x, a.y + b.y);
		public static IVector2 operator -(IVector2 a, IVector2 b) => new IVector2(a.x - b.x, a.y - b.y);
		public static IVector2 operator -(IVector2 a) => new IVector2(-a.x, -a.y);
		public static IVector2 operator *(IVector2 a, int k) => new IVector2(a.x * k, a.y * k);
		public static bool operator ==(IVector2 a, IVector2 b) => a.x == b.x && a.y == b.y;
		public static bool operator !=(IVector2 a, IVector2 b) => !(a == b);

		public static explicit operator Vector2(IVector2 v) => new Vector2(v.x, v.y);
		public static explicit operator FVector2(IVector2 v) => new FVector2(v.x, v.y);

		public override bool Equals(object obj) => obj is IVector2 v && v == this;
		public override int GetHashCode() => x * 65536 + y;
	}
}
