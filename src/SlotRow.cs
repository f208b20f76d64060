using UnityEngine;
using UnityEngine.UI;

namespace Metrogue
{
	/// <summary>
	/// One save slot of the slot list: its number, and the saved hero or an empty mark.
	/// </summary>
	public class SlotRow : MonoBehaviour
	{
		public Manager manager;
		public int index;
		public Text textNumber;
		public Text textName;
		public Text textFloor;
		public Text textLevel;
		public Text textTurn;

		public void Set(MyGameS game)
		{
			textNumber.text = (index + 1).ToString();
			if (game == null) {
				textName.text = "----";
				textFloor.text = string.Empty;
				textLevel.text = string.Empty;
				textTurn.text = string.Empty;
				return;
			}
			textName.text = game.player.name;
			textFloor.text = MyGame.GetFloorTextJp(game.isGameClear, game.floorLevel);
			textLevel.text = StringResource.GetString("GameLevel") + " " + game.player.level;
			textTurn.text = StringResource.GetString("GameTurn") + " " + game.turnCount;
		}
	}
}
