using System.Collections.Generic;
using Metrogue;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class MapTests
	{
		[Theory]
		[InlineData(Map.Type.Nothing, false, false, false)]
		[InlineData(Map.Type.Outside, false, false, false)]
		[InlineData(Map.Type.Wall, false, false, false)]
		[InlineData(Map.Type.Room, true, true, true)]
		[InlineData(Map.Type.Corridor, true, true, true)]
		[InlineData(Map.Type.WallVertical, false, true, false)]
		[InlineData(Map.Type.WallHorizontal, false, true, false)]
		[InlineData(Map.Type.UpStairs, true, true, true)]
		[InlineData(Map.Type.DownStairs, true, true, true)]
		[InlineData(Map.Type.Hole, true, true, true)]
		[InlineData(Map.Type.Exit, true, true, true)]
		[InlineData(Map.Type.Shop, true, true, true)]
		public void Movability(Map.Type type, bool movable, bool player, bool unseenPlayer)
		{
			Assert.Equal(movable, Map.isMovable((int)type));
			Assert.Equal(movable, Map.isThrowMovable((int)type));
			Assert.Equal(movable, Map.isMonsterMovable((int)type));
			Assert.Equal(player, Map.isMovablePlayer((int)type, false));
			Assert.Equal(unseenPlayer, Map.isMovablePlayer((int)type, true));
		}

		[Fact]
		public void OffMapIsOutsideAndIgnoresWrites()
		{
			var map = new Map(4, 3);
			map[-1, 0] = (byte)Map.Type.Room;
			map[new IVector2(4, 2)] = (byte)Map.Type.Room;
			Assert.Equal((int)Map.Type.Outside, map[-1, 0]);
			Assert.Equal((int)Map.Type.Outside, map[new IVector2(4, 2)]);
			Assert.Equal((int)Map.Type.Outside, map[0, 3]);
			Assert.All(map.cells, c => Assert.Equal(0, c));
		}

		[Fact]
		public void ToVisibleLightsRoomWithWallsOrNeighbours()
		{
			var map = new Map(10, 10);
			map.rooms.Add(new Room(2, 2, 3, 3));
			map.ToVisible(new IVector2(3, 3));
			Assert.True(map.isVisible(new IVector2(1, 1)));
			Assert.True(map.isVisible(new IVector2(5, 5)));
			Assert.False(map.isVisible(new IVector2(6, 5)));
			Assert.True(map.isMonsterActive(new IVector2(4, 4)));
			Assert.False(map.isMonsterActive(new IVector2(7, 7)));

			map.ToVisible(new IVector2(8, 8));
			Assert.True(map.isVisible(new IVector2(3, 3)));
			Assert.True(map.isVisible(new IVector2(9, 9)));
			Assert.False(map.isVisible(new IVector2(6, 6)));
			Assert.False(map.isMonsterActive(new IVector2(4, 4)));
			Assert.True(map.isMonsterActive(new IVector2(7, 7)));
			Assert.False(map.isMonsterActive(new IVector2(6, 8)));
		}

		[Fact]
		public void ToFullVisibleShowsEveryCell()
		{
			var map = new Map(5, 4);
			map.ToFullVisible();
			Assert.All(map.visible, Assert.True);
		}

		[Fact]
		public void UpdateDropsFinishedEffects()
		{
			var tombstone = Effect.CreateEffectTombstone(new IVector2(1, 1));
			var effects = new List<Effect> { Effect.CreateEffectRect(new IVector2(1, 1), Color.red, EffectRectType.Gather), tombstone };
			for (int i = 0; i < 39; ++i) {
				Effect.Update(effects);
			}
			Assert.Equal(2, effects.Count);
			Effect.Update(effects);
			Assert.Equal(new List<Effect> { tombstone }, effects);
		}
	}
}
