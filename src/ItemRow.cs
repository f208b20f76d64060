using UnityEngine;
using UnityEngine.UI;

namespace Metrogue
{
	/// <summary>
	/// One row of an item list: the equip mark (or shop stock), the tile and icon, name and price.
	/// </summary>
	public class ItemRow : MonoBehaviour
	{
		public Text textEquip;
		public Image imageTile;
		public Image imageIcon;
		public Text textName;
		public Text textInfo;
	}
}
