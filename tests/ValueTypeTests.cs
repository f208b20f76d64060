/*
 * Pins down arithmetic and conversions of the small value types IVector2, FVector2, Rectangle and
 * Color32S, and the Dir4Vector direction lookups, using worked numbers.
 */
using Metrogue;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ValueTypeTests
	{
		[Fact]
		public void IVector2ArithmeticAndConversions()
		{
			var a = new IVector2(2, -3);
			var b = new IVector2(-1, 5);
			Assert.Equal(new IVector2(1, 2), a + b);
			Assert.Equal(new IVector2(3, -8), a - b);
			Assert.Equal(new IVector2(-2, 3), -a);
			Assert.Equal(new IVector2(128, -192), a * 64);
			// For (2, -3), 3 matches the larger absolute component and 5 the sum of both.
			Assert.Equal(3, a.axisLength);
			Assert.Equal(5, a.axisDistance);
			Assert.Equal(new Vector2(2, -3), (Vector2)a);
			Assert.Equal(new FVector2(2, -3), (FVector2)a);
		}

		[Fact]
		public void FVector2ArithmeticAndConversions()
		{
			var a = new FVector2(3, 4);
			Assert.Equal(5f, a.magnitude);
			Assert.Equal(new FVector2(6, 8), a * 2f);
			Assert.Equal(new FVector2(1.5f, 2), a / 2f);
			Assert.Equal(new FVector2(-3, -4), -a);
			// Vector2 on either side stays an FVector2 (MyGame.screenToWorld).
			FVector2 sum = new Vector2(1, 1) + a + new FVector2(0, -240);
			Assert.Equal(new FVector2(4, -235), sum);
			// FVector2 minus Vector2 converts implicitly to a Vector2 when assigned.
			Vector2 v = a - new Vector2(1, 1);
			Assert.Equal(new Vector2(2, 3), v);
			Assert.Equal(new FVector2(2, 2), FVector2.Lerp(new FVector2(0, 0), new FVector2(4, 4), 0.5f));
		}

		[Fact]
		public void RectangleEdgesIntersectsInflate()
		{
			var r = new Rectangle(10, 20, 30, 40);
			// The constructor takes x, y, width and height: Right is 10 + 30 and Bottom is 20 +
			// 40.
			Assert.Equal((10, 40, 20, 60), (r.Left, r.Right, r.Top, r.Bottom));
			// This rectangle overlaps only the one unit at the corner (39, 59).
			Assert.True(r.Intersects(new Rectangle(39, 59, 5, 5)));
			// Touching edges share no area.
			Assert.False(r.Intersects(new Rectangle(40, 20, 5, 5)));
			// Its top at 60 is r's Bottom, so the edges only touch.
			Assert.False(r.Intersects(new Rectangle(10, 60, 5, 5)));
			r.Inflate(-6, -6);
			// Each edge moves inward by 6: x 10 → 16 and width 30 − 12 = 18.
			Assert.Equal(new Rectangle(16, 26, 18, 28), r);
		}

		[Fact]
		public void Color32SToAndFromColor()
		{
			Color32S c = new Color(1f, 0.5f, 0f, 1f);
			// 0.5 × 255 = 127.5, which lands on 128.
			Assert.Equal(new Color32S(255, 128, 0, 255), c);
			Color back = c;
			Assert.Equal(1f, back.r);
			// The green converts back as exactly 128/255, not 0.5.
			Assert.Equal(128 / 255f, back.g);
			Assert.Equal(new Color32S(255, 255, 255, 255), (Color32S)Color.white);
		}

		[Theory]
		[InlineData(0, Dir4.Left)]
		[InlineData(65535, Dir4.Left)]
		[InlineData(8192, Dir4.Up)]
		public void GetDirForAngle(int angle, Dir4 dir)
		{
			Assert.Equal(dir, Dir4Vector.getDir(angle));
		}

		[Fact]
		public void GetDirAndSubDirForVector()
		{
			// For (5, -2) the larger x decides Right, and the smaller negative y gives the
			// sub-direction Up, since y points down.
			Assert.Equal(Dir4.Right, Dir4Vector.getDir(new IVector2(5, -2)));
			Assert.Equal(Dir4.Up, Dir4Vector.getSubDir(new IVector2(5, -2)));
			Assert.Equal(Dir4.Down, Dir4Vector.getDir(new IVector2(1, 3)));
			// For (-1, 3) the larger y gives Down and the negative x gives the sub-direction Left.
			Assert.Equal(Dir4.Left, Dir4Vector.getSubDir(new IVector2(-1, 3)));
			// The step of each direction points where its name says, y down.
			Assert.Equal(new IVector2(0, -1), Dir4Vector.get(Dir4.Up));
			Assert.Equal(new IVector2(1, 0), Dir4Vector.get(Dir4.Right));
		}
	}
}
