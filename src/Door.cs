/*
 * A door tile that opens once the player's stored display rectangle overlaps it, then removes
 * itself. Update frees the map cell on contact and widens a central gap each later frame. Draw
 * renders two halves split across that gap, horizontally or vertically according to doorType.
 */
using UnityEngine;

namespace Metrogue {
    // 扉
    [System.Serializable]
    public class Door : ActiveTile {
        public DoorType doorType;
        public int openFrame;
        public int openWidth = 1;

        // コンストラクタ
        public Door() {
        }

        // コンストラクタ
        public Door(DoorType doorType) {
            this.doorType = doorType;
            radius = 28;
            targetColor = color = new Utility.Hsv(0.62f, 0.8f, 0.8f).ToColor();
        }

        // 更新処理
        public override void Update() {
            base.Update();
            if (openFrame > 0) {
                openFrame++;
                openWidth++;
                // Opening ends when the gap equals half the display width: with width 32 that is
                // openWidth 16, reached 15 updates after the triggering one, since the contact
                // frame itself does not widen the gap.
                if (dispRectangle.width / 2 == openWidth) isRemove = true;
            } else {
                if (dispRectangle.Intersects(game.player.dispRectangleStore)) {
                    game.AddLog(StringResource.GetString("GameOpenDoor"));
                    openFrame = 1;
                    // The cell becomes corridor at contact, before the opening animation has
                    // finished.
                    game.map[mapPosition] = (int)Map.Type.Corridor;
                    SoundManager.instance.PlaySe(Se.grab);
                }
            }
        }

        // 描画する
        public override void Draw(DrawContext dc) {
            Rectangle r = dispRectangle;
            if (doorType == DoorType.Horizontal) {
                dc.DrawRect(new Rectangle(r.x, r.y, r.width, r.height / 2 - openWidth), color);
                dc.DrawRect(new Rectangle(r.x, r.y + r.height / 2 + openWidth, r.width, r.height / 2 - openWidth), color);
            } else {
                dc.DrawRect(new Rectangle(r.x, r.y, r.width / 2 - openWidth, r.height), color);
                dc.DrawRect(new Rectangle(r.x + r.width / 2 + openWidth, r.y, r.width / 2 - openWidth, r.height), color);
            }
        }
    }
}
