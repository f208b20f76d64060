using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Metrogue
{
	/// <summary>
	/// A touch area that turns the pointer's down, moves and up into TouchEvents: Press on down;
	/// FreeDrag once the finger has left the press point, and on every move after; on up,
	/// DragComplete alone after a drag, otherwise Release then Tap, or DoubleTap when it
	/// follows a tap soon and near; Hold once for a press kept still.
	/// </summary>
	public class InputPanel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
	{
		public Queue<TouchEvent> touchEventQueue = new Queue<TouchEvent>();

		private const float dragStartDistance = 8f;
		private const int doubleTapFrames = 20;
		private const float doubleTapDistance = 32f;
		private const int holdFrames = 30;

		private int frame;
		private bool isPress;
		private bool isDrag;
		private bool isHold;
		private int pressFrame;
		private Vector2 pressPosition;
		private Vector2 lastPosition;
		private Vector2 lastDelta;
		private int tapFrame = -doubleTapFrames - 1;
		private Vector2 tapPosition;

		/// <summary>
		/// The pointer's position is taken in canvas units from the panel's bottom-left corner, y
		/// up, as Unity's screen position is when the panel fills the screen at one pixel per unit;
		/// so the panel's top centre is (sizeDelta.x / 2, sizeDelta.y).
		/// </summary>
		private Vector2 ToPanel(Vector2 screenPosition)
		{
			Vector2 size = ((RectTransform)transform).sizeDelta;
			return new Vector2(screenPosition.x - size.x / 2f, size.y - screenPosition.y);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			Vector2 p = ToPanel(eventData.position);
			isPress = true;
			isDrag = false;
			isHold = false;
			pressFrame = frame;
			pressPosition = p;
			lastPosition = p;
			lastDelta = Vector2.zero;
			touchEventQueue.Enqueue(new TouchEvent(TouchEventType.Press, p, Vector2.zero));
		}

		public void OnDrag(PointerEventData eventData)
		{
			Vector2 p = ToPanel(eventData.position);
			if (!isDrag && Vector2.Distance(p, pressPosition) <= dragStartDistance) {
				return;
			}
			isDrag = true;
			lastDelta = p - lastPosition;
			lastPosition = p;
			touchEventQueue.Enqueue(new TouchEvent(TouchEventType.FreeDrag, p, lastDelta));
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			Vector2 p = ToPanel(eventData.position);
			isPress = false;
			// A drag ends with its completion alone, so a flick glides on and a scrolled list keeps
			// its selection.
			if (isDrag) {
				touchEventQueue.Enqueue(new TouchEvent(TouchEventType.DragComplete, p, lastDelta));
				return;
			}
			touchEventQueue.Enqueue(new TouchEvent(TouchEventType.Release, p, Vector2.zero));
			if (isHold) {
				return;
			}
			// A second tap close in time and place is a double tap; it does not start another one.
			if (frame - tapFrame <= doubleTapFrames && Vector2.Distance(p, tapPosition) <= doubleTapDistance) {
				touchEventQueue.Enqueue(new TouchEvent(TouchEventType.DoubleTap, p, Vector2.zero));
				tapFrame = -doubleTapFrames - 1;
			}
			else {
				touchEventQueue.Enqueue(new TouchEvent(TouchEventType.Tap, p, Vector2.zero));
				tapFrame = frame;
				tapPosition = p;
			}
		}

		void Update()
		{
			frame++;
			if (isPress && !isDrag && !isHold && frame - pressFrame >= holdFrames) {
				isHold = true;
				touchEventQueue.Enqueue(new TouchEvent(TouchEventType.Hold, pressPosition, Vector2.zero));
			}
		}
	}
}
