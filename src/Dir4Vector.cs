namespace Metrogue
{
	/// <summary>
	/// Cell steps for Dir4 (y grows downward) and the conversions from angles and vectors.
	/// </summary>
	public static class Dir4Vector
	{
		public static readonly IVector2[] vectors = new IVector2[] {
			new IVector2(-1, 0),
			new IVector2(0, -1),
			new IVector2(1, 0),
			new IVector2(0, 1),
		};

		public static IVector2 get(Dir4 dir)
		{
			return vectors[(int)dir];
		}

		/// <summary>
		/// A 16-bit angle (0 left, 16384 up, 32768 right, 49152 down) to the nearest direction.
		/// </summary>
		public static Dir4 getDir(int dir)
		{
			return (Dir4)(((dir + 8192) >> 14) & 3);
		}

		/// <summary>
		/// The axis with the larger component; a tie goes to the horizontal axis.
		/// </summary>
		public static Dir4 getDir(IVector2 v)
		{
			if (System.Math.Abs(v.x) >= System.Math.Abs(v.y)) {
				return v.x < 0 ? Dir4.Left : Dir4.Right;
			}
			return v.y < 0 ? Dir4.Up : Dir4.Down;
		}

		/// <summary>
		/// The other axis than getDir's.
		/// </summary>
		public static Dir4 getSubDir(IVector2 v)
		{
			if (System.Math.Abs(v.x) >= System.Math.Abs(v.y)) {
				return v.y < 0 ? Dir4.Up : Dir4.Down;
			}
			return v.x < 0 ? Dir4.Left : Dir4.Right;
		}
	}
}
