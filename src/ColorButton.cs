using UnityEngine;
using UnityEngine.UI;

namespace Metrogue
{
	/// <summary>
	/// One swatch of the name page's colour grid; pressing it picks its accent colour.
	/// </summary>
	public class ColorButton : MonoBehaviour
	{
		public Manager manager;
		public int index;
		public Image imageColor;
		public RectTransform rectTransform;

		public void OnClick()
		{
			manager.OnClickColorButton(index);
		}
	}
}
