/*
 * Two modes for the app bar: normal, and game over.
 */
namespace Metrogue
{
	public enum AppBarMode
	{
		Normal,
		GameOver,
	}
}
