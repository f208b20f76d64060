using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// The tutorial hints; Manager shows each while its prompt is pending.
	/// </summary>
	public class PromptPanel : MonoBehaviour
	{
		public RectTransform promptDragMove;
		public RectTransform promptPageSlideL;
		public RectTransform promptPageSlideR;
		public RectTransform promptStairs;
		public RectTransform promptExit;
		public RectTransform promptShop;
		public RectTransform promptMap;
		public RectTransform promptCamp;
		public RectTransform promptInfo;
	}
}
