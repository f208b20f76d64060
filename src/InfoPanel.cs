using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// The info window held open by the Info button: the equipped items and four stats.
	/// </summary>
	public class InfoPanel : MonoBehaviour
	{
		public RectTransform equipRoot;
		public StatusRow statusRowAttack;
		public StatusRow statusRowDefense;
		public StatusRow statusRowAgility;
		public StatusRow statusRowLuck;
	}
}
