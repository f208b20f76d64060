namespace Metrogue
{
	/// <summary>
	/// An integer rectangle in map units, y growing downward: Top is y, Bottom is y + height.
	/// </summary>
	[System.Serializable]
	public struct Rectangle
	{
		public int x;
		public int y;
		public int width;
		public int height;

		public Rectangle(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public int Left => x;
		public int Right => x + width;
		public int Top => y;
		public int Bottom => y + height;

		/// <summary>
		/// True when the two share some area; rectangles that only touch at an edge do not.
		/// </summary>
		public bool Intersects(Rectangle r)
		{
			return r.Left < Right && Left < r.Right && r.Top < Bottom && Top < r.Bottom;
		}

		/// <summary>
		/// Grows each side outward by the amounts given (negative shrinks), keeping the centre.
		/// </summary>
		public void Inflate(int horizontalAmount, int verticalAmount)
		{
			x -= horizontalAmount;
			y -= verticalAmount;
			width += horizontalAmount * 2;
			height += verticalAmount * 2;
		}
	}
}
