using UnityEngine;

namespace Utility
{
	public static class Vector2Extensions
	{
		/// <summary>
		/// Turns a y-down map offset into a y-up UI position.
		/// </summary>
		public static Vector2 FlipY(this Vector2 v)
		{
			return new Vector2(v.x, -v.y);
		}
	}
}
