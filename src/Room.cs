namespace Metrogue
{
	/// <summary>
	/// A room's interior: left, top, width and height in cells; its wall ring lies one cell outside.
	/// </summary>
	[System.Serializable]
	public class Room
	{
		public int lx;
		public int ty;
		public int dx;
		public int dy;
		public int groupId;

		public Room()
		{
		}

		public Room(int lx, int ty, int dx, int dy)
		{
			this.lx = lx;
			this.ty = ty;
			this.dx = dx;
			this.dy = dy;
		}
	}
}
