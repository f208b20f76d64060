using UnityEngine;
using UnityEngine.UI;

namespace Metrogue
{
	/// <summary>
	/// The minimap: one texture pixel per map cell shown by a RawImage, and the player's chip.
	/// Positions are canvas units from the screen's top-left, y down.
	/// </summary>
	public class MiniMapTexture : MonoBehaviour
	{
		[SerializeField]
		public RawImage rawImage;

		[SerializeField]
		public Image playerChip;

		public Texture2D texture { get; private set; }
		public Vector2 position { get; private set; }
		public int scale { get; private set; }
		public Vector2 playerChipPosition { get; private set; }
		public Color playerChipColor { get; private set; }

		/// <summary>
		/// Makes a fully transparent width x height texture for a new map.
		/// </summary>
		public void Initialize(int width, int height)
		{
			texture = new Texture2D(width, height);
			for (int y = 0; y < height; ++y) {
				for (int x = 0; x < width; ++x) {
					texture.SetPixel(x, y, Color.clear);
				}
			}
			texture.Apply();
			rawImage.texture = texture;
			rawImage.rectTransform.sizeDelta = new Vector2(width * scale, height * scale);
		}

		/// <summary>
		/// Map y grows downward and texture y upward, so map row y is texture row height - 1 - y.
		/// </summary>
		public void SetChip(int x, int y, Color color)
		{
			texture.SetPixel(x, texture.height - 1 - y, color);
		}

		public void Apply()
		{
			texture.Apply();
		}

		public void SetScale(int chipSize)
		{
			scale = chipSize;
			rawImage.rectTransform.sizeDelta = new Vector2(texture.width * scale, texture.height * scale);
			playerChip.rectTransform.sizeDelta = new Vector2(scale, scale);
		}

		public void SetMiniMapPosition(Vector2 p)
		{
			position = p;
			rawImage.rectTransform.anchoredPosition = new Vector2(p.x, -p.y);
		}

		public void SetColor(Color c)
		{
			rawImage.color = c;
		}

		public void SetPlayerChip(Vector2 p, Color c)
		{
			playerChipPosition = p;
			playerChipColor = c;
			playerChip.rectTransform.anchoredPosition = new Vector2(p.x, -p.y);
			playerChip.rectTransform.sizeDelta = new Vector2(scale, scale);
			playerChip.color = c;
		}
	}
}
