/*
 * Checks Map's static movability rules for several cell types. It also checks that reads outside
 * the grid give Outside and writes there are ignored, and how ToVisible marks visible and
 * monster-active cells inside and outside a room.
 */
using Metrogue;
using Xunit;

namespace Tests
{
	public class MapTests
	{
		/// <summary>
		/// Wall, Room and Shop get the same answer from every check. WallVertical blocks every
		/// check except isMovablePlayer with false, which lets the player through.
		/// </summary>
		[Theory]
		[InlineData(Map.Type.Wall, false, false, false)]
		[InlineData(Map.Type.Room, true, true, true)]
		[InlineData(Map.Type.WallVertical, false, true, false)]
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
			// Column 4 and row 3 each lie one past the 4-by-3 grid; the last assert shows that
			// neither write changed a cell.
			var map = new Map(4, 3);
			map[-1, 0] = (byte)Map.Type.Room;
			map[new IVector2(4, 2)] = (byte)Map.Type.Room;
			Assert.Equal((int)Map.Type.Outside, map[-1, 0]);
			Assert.Equal((int)Map.Type.Outside, map[new IVector2(4, 2)]);
			Assert.Equal((int)Map.Type.Outside, map[0, 3]);
			Assert.All(map.cells, c => Assert.Equal((int)Map.Type.Nothing, c));
		}

		[Fact]
		public void ToVisibleLightsRoomWithWallsOrNeighbours()
		{
			var map = new Map(10, 10);
			// The room spans cells 2 to 4, so its wall ring from 1 to 5 is lit as well, but 6 is
			// not; only cells inside the room are monster-active.
			map.rooms.Add(new Room(2, 2, 3, 3));
			map.ToVisible(new IVector2(3, 3));
			Assert.True(map.isVisible(new IVector2(1, 1)));
			Assert.True(map.isVisible(new IVector2(5, 5)));
			Assert.False(map.isVisible(new IVector2(6, 5)));
			Assert.True(map.isMonsterActive(new IVector2(4, 4)));
			Assert.False(map.isMonsterActive(new IVector2(7, 7)));

			// Outside any room only the 3-by-3 neighbourhood of (8, 8) is lit, so (6, 6) stays
			// dark. Earlier visibility remains, while the monster-active area moves to the new
			// neighbourhood alone.
			map.ToVisible(new IVector2(8, 8));
			Assert.True(map.isVisible(new IVector2(3, 3)));
			Assert.True(map.isVisible(new IVector2(9, 9)));
			Assert.False(map.isVisible(new IVector2(6, 6)));
			Assert.False(map.isMonsterActive(new IVector2(4, 4)));
			Assert.True(map.isMonsterActive(new IVector2(7, 7)));
			Assert.False(map.isMonsterActive(new IVector2(6, 8)));
		}
	}
}
