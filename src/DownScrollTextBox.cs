using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Metrogue
{
	/// <summary>
	/// The message log: the newest line on top, the oldest dropped past maxLines.
	/// </summary>
	public class DownScrollTextBox : MonoBehaviour
	{
		[SerializeField]
		public Text text;

		private const int maxLines = 50;
		private List<string> lines = new List<string>();

		/// <summary>
		/// Slides the box vertically, in canvas units (negative moves it down).
		/// </summary>
		public float offsetY
		{
			get { return text.rectTransform.anchoredPosition.y; }
			set { text.rectTransform.anchoredPosition = new Vector2(text.rectTransform.anchoredPosition.x, value); }
		}

		public bool isEnable
		{
			get { return text.enabled; }
			set { text.enabled = value; }
		}

		public void Add(string line)
		{
			lines.Insert(0, line);
			if (lines.Count > maxLines) {
				lines.RemoveAt(lines.Count - 1);
			}
			text.text = string.Join("\n", lines);
		}

		public void Clear()
		{
			lines.Clear();
			text.text = string.Empty;
		}

		/// <summary>
		/// Oldest first, so adding them in order rebuilds this box.
		/// </summary>
		public string[] GetLogs()
		{
			var logs = lines.ToArray();
			System.Array.Reverse(logs);
			return logs;
		}
	}
}
