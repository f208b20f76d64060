using UnityEngine;
using UnityEngine.UI;

namespace Metrogue
{
	/// <summary>
	/// A name and a value, with an arrow shown while the value is raised for a while.
	/// </summary>
	public class StatusRow : MonoBehaviour
	{
		public Text textName;
		public Text textValue;
		public Text textArrow;
	}
}
