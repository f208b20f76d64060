namespace Metrogue
{
	/// <summary>
	/// A corridor joining two rooms, by their indexes in Map.rooms.
	/// </summary>
	[System.Serializable]
	public class Path
	{
		public int room0Index;
		public int room1Index;

		public Path()
		{
		}
	}
}
