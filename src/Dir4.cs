namespace Metrogue
{
	/// <summary>
	/// The four directions a quarter turn apart in order, so +1 / -1 (&amp; 3) turns and +2 reverses.
	/// </summary>
	public enum Dir4
	{
		Left,
		Up,
		Right,
		Down,
		Max,
	}
}
