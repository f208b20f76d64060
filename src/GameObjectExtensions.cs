using UnityEngine;

namespace Utility
{
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Clones the prefab under parent and returns the clone's T.
		/// </summary>
		public static T InstantiateGetComponent<T>(this GameObject prefab, Transform parent) where T : Component
		{
			return Object.Instantiate(prefab, parent).GetComponent<T>();
		}

		/// <summary>
		/// Clones the prefab under parent at a local position.
		/// </summary>
		public static T InstantiateGetComponent<T>(this GameObject prefab, Transform parent, Vector3 localPosition) where T : Component
		{
			var clone = Object.Instantiate(prefab, parent);
			clone.transform.localPosition = localPosition;
			return clone.GetComponent<T>();
		}
	}
}
