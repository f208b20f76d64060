namespace Metrogue
{
	/// <summary>
	/// Sound effects; each name is also its clip's file name under Resources/se.
	/// </summary>
	public enum Se
	{
		alert1,
		alert2,
		bubble_fast_close,
		bubble_fast_open,
		bubble_slow_close,
		bubble_slow_open,
		float1,
		float2,
		grab,
		hit1,
		hit2,
		hit3,
		micro2,
		micro6,
		micro7,
		micro8,
		page,
		powerup1,
		readScroll,
		select1,
	}
}
