using UnityEngine;
using UnityEngine.UI;

namespace Metrogue
{
	/// <summary>
	/// The item menu: its command buttons, status page, scroll bars and page titles.
	/// </summary>
	public class MenuPanel : MonoBehaviour
	{
		public CommandButton buttonBuy;
		public CommandButton buttonDrop;
		public CommandButton buttonEquip;
		public CommandButton buttonIdentify;
		public CommandButton buttonSell;
		public CommandButton buttonThrow;
		public CommandButton buttonEquipEquipOut;
		public CommandButton buttonItemEquipOut;
		public CommandButton buttonUse;
		public CommandButton buttonShopIdentify;
		public StatusPage statusPage;
		public Image imageScrollBarShop;
		public Image imageScrollBarItem;
		/// <summary>
		/// One per page, indexed like the pages: shop, item, equip, status.
		/// </summary>
		public Text[] textTitles;
	}
}
