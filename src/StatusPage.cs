using UnityEngine;
using UnityEngine.UI;

namespace Metrogue
{
	/// <summary>
	/// The menu's status page: the player's name and one row per value.
	/// </summary>
	public class StatusPage : MonoBehaviour
	{
		public Text textName;
		public StatusRow statusRowFloor;
		public StatusRow statusRowLevel;
		public StatusRow statusRowExp;
		public StatusRow statusRowHp;
		public StatusRow statusRowFood;
		public StatusRow statusRowGold;
		public StatusRow statusRowTurn;
		public StatusRow statusRowScore;
	}
}
