namespace Metrogue
{
	/// <summary>
	/// Horizontal doors stand in a room's left or right wall and split sideways; vertical ones in
	/// its top or bottom wall.
	/// </summary>
	public enum DoorType
	{
		Horizontal,
		Vertical,
	}
}
