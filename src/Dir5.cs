namespace Metrogue
{
	/// <summary>
	/// Dir4's four directions with the same values, then Null for none.
	/// </summary>
	public enum Dir5
	{
		Left,
		Up,
		Right,
		Down,
		Null,
	}
}
