namespace Metrogue
{
	/// <summary>
	/// Values run 0 to 6 in declared order; inserting one renumbers the rest.
	/// </summary>
	public enum TouchEventType
	{
		Press,
		Release,
		Tap,
		DoubleTap,
		Hold,
		FreeDrag,
		DragComplete,
	}
}
