using UnityEngine;

namespace Metrogue
{
	/// <summary>
	/// Marks the camera that renders the field; Manager only keeps a reference to it.
	/// </summary>
	public class ViewCamera : MonoBehaviour
	{
	}
}
