using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// One gesture from a touch panel. position is in canvas units from the panel's top centre, x
	/// right and y down; delta is the move since the panel's last event, on the same axes.
	/// </summary>
	public struct TouchEvent
	{
		public TouchEventType type;
		public Vector2 position;
		public Vector2 delta;

		public TouchEvent(TouchEventType type, Vector2 position, Vector2 delta)
		{
			this.type = type;
			this.position = position;
			this.delta = delta;
		}
	}
}
