using UnityEngine;
using UnityEngine.UI;

namespace Metrogue
{
	/// <summary>
	/// A labelled button: the label shows text, isEnable makes it pressable, isVisible shows it,
	/// and isSelect marks the chosen one of a group of options by tinting the label.
	/// </summary>
	public class CommandButton : MonoBehaviour
	{
		[SerializeField]
		public Button button;

		[SerializeField]
		public Text label;

		private bool selected;

		public string text
		{
			get { return label.text; }
			set { label.text = value; }
		}

		public bool isEnable
		{
			get { return button.interactable; }
			set { button.interactable = value; }
		}

		public bool isVisible
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		public bool isSelect
		{
			get { return selected; }
			set
			{
				selected = value;
				label.color = value ? Color.yellow : Color.white;
			}
		}
	}
}
