/*
 * Holds a float position or offset that Unity can serialize, and does its arithmetic either on
 * itself or mixed with Vector2, converting implicitly both ways so callers can pass one where the
 * other is expected.
 */
using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// A position or offset in map units (64 a cell) that the save can store; it converts freely
	/// to and from Vector2.
	/// </summary>
	[System.Serializable]
	public struct FVector2
	{
		public float x;
		public float y;

		public FVector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public float magnitude => Mathf.Sqrt(x * x + y * y);

		/// <summary>
		/// Runs through Vector2.Lerp by the implicit conversions, so t is clamped to 0..1.
		/// </summary>
		public static FVector2 Lerp(FVector2 a, FVector2 b, float t) => Vector2.Lerp(a, b, t);

		public static FVector2 operator +(FVector2 a, FVector2 b) => new FVector2(a.x + b.x, a.y + b.y);
		/// <summary>
		/// The mixed overloads give an exact match for FVector2 with Vector2, which the two-way
		/// conversions would otherwise make ambiguous between this type's and Vector2's operators.
		/// </summary>
		public static FVector2 operator +(FVector2 a, Vector2 b) => new FVector2(a.x + b.x, a.y + b.y);
		public static FVector2 operator +(Vector2 a, FVector2 b) => new FVector2(a.x + b.x, a.y + b.y);
		public static FVector2 operator -(FVector2 a, FVector2 b) => new FVector2(a.x - b.x, a.y - b.y);
		public static FVector2 operator -(FVector2 a, Vector2 b) => new FVector2(a.x - b.x, a.y - b.y);
		public static FVector2 operator -(FVector2 a) => new FVector2(-a.x, -a.y);
		public static FVector2 operator *(FVector2 a, float k) => new FVector2(a.x * k, a.y * k);
		public static FVector2 operator /(FVector2 a, float k) => new FVector2(a.x / k, a.y / k);
		/// <summary>
		/// Exact float comparison, with no tolerance.
		/// </summary>
		public static bool operator ==(FVector2 a, FVector2 b) => a.x == b.x && a.y == b.y;
		public static bool operator !=(FVector2 a, FVector2 b) => !(a == b);

		public static implicit operator Vector2(FVector2 v) => new Vector2(v.x, v.y);
		public static implicit operator FVector2(Vector2 v) => new FVector2(v.x, v.y);

		public override bool Equals(object obj) => obj is FVector2 v && v == this;
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 1);
	}
}
