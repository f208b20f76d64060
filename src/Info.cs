using UnityEngine;

namespace Metrogue
{
	public static class Info
	{
		/// <summary>
		/// The player colours of the name page, a 7 x 3 grid at most; index 0 is the default.
		/// </summary>
		public static readonly Color[] accentColors = {
			new Color(1f, 1f, 1f), new Color(1f, 0.25f, 0.25f), new Color(1f, 0.55f, 0.1f), new Color(1f, 0.85f, 0.1f),
			new Color(0.75f, 1f, 0.2f), new Color(0.2f, 0.9f, 0.3f), new Color(0.2f, 1f, 0.7f),
			new Color(0.2f, 0.95f, 1f), new Color(0.3f, 0.7f, 1f), new Color(0.35f, 0.45f, 1f), new Color(0.6f, 0.4f, 1f),
			new Color(0.85f, 0.35f, 1f), new Color(1f, 0.3f, 0.85f), new Color(1f, 0.45f, 0.6f),
			new Color(1f, 0.7f, 0.7f), new Color(1f, 0.8f, 0.55f), new Color(1f, 1f, 0.6f), new Color(0.7f, 1f, 0.7f),
			new Color(0.65f, 0.95f, 1f), new Color(0.75f, 0.75f, 1f), new Color(0.95f, 0.7f, 1f),
		};
	}
}
