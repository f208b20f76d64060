/*
 * Collects drawing requests and forwards them as tiles, masked tiles or text to the TileManager
 * given at construction. Sprites are loaded from Resources once in the constructor. The stair,
 * exit, entrance and shop routines build their pictures from the basic rectangle, sprite and text
 * calls. Two static helpers turn a frame counter into oscillating offsets or angles.
 */
using UnityEngine;

namespace Metrogue {
    public class DrawContext {
        TileManager        tileManager;
        public Sprite      texArrow;
        public Sprite      texCircle;
        public Sprite      texRing;
        public Sprite      texTombstone;
        public Sprite      texPeople;

        // コンストラクタ
        public DrawContext(TileManager tileManager) {
            this.tileManager = tileManager;
            Load();
        }

        // ぐるぐるさせながら移動する座標量を計算する
        public static Vector2 GetGuruGuru(int f, float rate, int i) {
            // A zero rate skips the trigonometry and yields no offset.
            if (rate == 0) return new Vector2(0, 0);
            float a;
            // Uses a 16-bit phase: direction advances 128 per frame, a full turn every 512 frames,
            // and each i adds a quarter turn. Radius cycles every 1024 frames, amplitude 24 times
            // rate. For f = 256, i = 1 the phase is 49152, giving direction (0, -1); radius phase
            // 16384 gives sine 1, so the result is (0, -24 * rate).
            a = Mathf.PI * 2 * (((f << 7) + (i * 65536 / 4)) & 65535) / 65536.0f;
            Vector2 v;
            v.x = Mathf.Cos(a);
            v.y = Mathf.Sin(a);
            float r;
            r = Mathf.Sin(Mathf.PI * 2 * ((f << 6) & 65535) / 65536) * 24 * rate;
            return v * r;
        }

        // 攻撃四の字振り振り動作の角度を計算する
        public static float GetSwingAngle(int f, float rate) {
            if (rate == 0) return 0;
            // The phase advances 256 per frame, so one swing cycle lasts 256 frames, peaking at 5
            // times rate.
            return Mathf.Sin(Mathf.PI * 2 * ((f << 8) & 65535) / 65536) * 5 * rate;
        }

        // テクスチーャを読み込む
        void Load() {
            // Resources.Load returns null for a missing asset, and the stair routines read
            // texArrow.rect.
            texArrow     = Resources.Load<Sprite>("arrow");
            texCircle    = Resources.Load<Sprite>("circle");
            texRing      = Resources.Load<Sprite>("ring");
            texTombstone = Resources.Load<Sprite>("tombstone");
            texPeople    = Resources.Load<Sprite>("people");
        }

        // タイルを追加する
        public void Draw(Sprite sprite, Rectangle r, Color color) {
            tileManager.AddTile(sprite, r, color);
        }

        // 白タイルを追加する
        public void Draw(Rectangle r, Color color) {
            tileManager.AddTile(null, r, color);
        }

        // タイルを追加する
        public void Draw(Sprite sprite, Vector2 position, Color color) {
            Draw(sprite, position, color, 0.0f, Vector2.zero, 1.0f);
        }

        // タイルを追加する
        public void Draw(Sprite sprite, Vector2 position, Color color, float rotate, Vector2 origin, float scale) {
            // Size comes from the sprite's pixel rectangle; the origin is scaled too so rotation
            // stays about the same sprite point. The sprite must not be null.
            Vector2 size = new Vector2(sprite.rect.width, sprite.rect.height) * scale;
            tileManager.AddTile(sprite, position, size, color, rotate, origin * scale);
        }

        // タイルを追加する
        public void Draw(Sprite sprite, Rectangle dstRect, Rectangle srcRect, Color color) {
            // An empty source rectangle would divide by zero below.
            if (srcRect.width == 0 || srcRect.height == 0) return;
            float sx = (float)dstRect.width  / srcRect.width;
            float sy = (float)dstRect.height / srcRect.height;
            // The whole sprite is scaled by the destination-to-source ratios, and the source
            // region is passed as a mask offset and size scaled by the same ratios.
            tileManager.AddTileMask(
               sprite,
               new Vector2(dstRect.x - srcRect.x, dstRect.y - srcRect.y),
               new Vector2(sprite.rect.width * sx, sprite.rect.height * sy),
               color,
               new Vector2(srcRect.x * sx, srcRect.y * sy),
               new Vector2(srcRect.width * sx, srcRect.height * sy));
        }

        // 文字列を追加する
        public void DrawString(string text, Vector2 position, Color color, float scale, TextAnchor alignment = TextAnchor.LowerLeft) {
            tileManager.AddText(text, position, color, scale, alignment);
        }

        // 矩形を描画する
        public void DrawRect(Rectangle rectangle, Color color) {
            Draw((Sprite)null, rectangle, color);
        }

        // 矩形枠を描画する
        public void DrawRectOutline(Rectangle r, Color color) {
            // Side strips start one pixel lower and are two pixels shorter so corners are not
            // drawn twice.
            Draw(new Rectangle(r.Left, r.Top, r.width, 1), color);
            Draw(new Rectangle(r.Left, r.Top + r.height - 1, r.width, 1), color);
            Draw(new Rectangle(r.Left, r.Top + 1, 1, r.height - 2), color);
            Draw(new Rectangle(r.Left + r.width - 1, r.Top + 1, 1, r.height - 2), color);
        }

        // 昇り階段を描画する
        public void DrawUpStaris(Rectangle rectangle, Color color) {
            Draw(rectangle, new Color(0.75294117647058822F, 0.75294117647058822F, 0.75294117647058822F));
            int w = rectangle.width;
            int h = rectangle.height;
            // Three right-anchored step bars, each a quarter of the height tall; for a 64 square
            // they are (16,48,48,16), (32,32,32,16) and (48,16,16,16) relative to the corner.
            Draw(new Rectangle(rectangle.x + (w / 4), rectangle.y + (h * 3 / 4), w - (w / 4), h - (h * 3 / 4)), color);
            Draw(new Rectangle(rectangle.x + (w / 2), rectangle.y + (h / 2), w - (w / 2), (h * 3 / 4) - (h / 2)), color);
            Draw(new Rectangle(rectangle.x + (w * 3 / 4), rectangle.y + (h / 4), w - (w * 3 / 4), (h / 2) - (h / 4)), color);
            // The arrow rotates about its centre and is scaled by w/256, a quarter of native size
            // on a 64-wide tile.
            Draw(texArrow, new Vector2(rectangle.x, rectangle.y) + new Vector2(w * 0.3f, h * 0.3f), Color.black, Mathf.PI * 3 / 4, new Vector2(texArrow.rect.width / 2, texArrow.rect.height / 2), 0.25f * w / 64);
        }

        // 降り階段を描画する
        public void DrawDownStaris(Rectangle rectangle, Color color) {
            Draw(rectangle, new Color(0.75294117647058822F, 0.75294117647058822F, 0.75294117647058822F));
            int w = rectangle.width;
            int h = rectangle.height;
            // Mirror of the up stairs: bars are anchored to the left edge, and the arrow sits at
            // 0.7w rotated by 5π/4.
            Draw(new Rectangle(rectangle.x, rectangle.y + (h * 3 / 4), w * 3 / 4, h - (h * 3 / 4)), color);
            Draw(new Rectangle(rectangle.x, rectangle.y + (h / 2), w / 2, (h * 3 / 4) - (h / 2)), color);
            Draw(new Rectangle(rectangle.x, rectangle.y + (h / 4), w / 4, (h / 2) - (h / 4)), color);
            Draw(texArrow, new Vector2(rectangle.x, rectangle.y) + new Vector2(w * 0.7f, h * 0.3f), Color.black, Mathf.PI * 5 / 4, new Vector2(texArrow.rect.width / 2, texArrow.rect.height / 2), 0.25f * w / 64);
        }

        // 出口を描画する
        public void DrawExit(Rectangle rectangle, Color color) {
            Draw(rectangle, new Color(0.75294117647058822F, 0.75294117647058822F, 0.75294117647058822F));
            int w = rectangle.width;
            int h = rectangle.height;
            // The door block is half the width and 70% of the height starting 30% down; a small
            // grey square drawn over it sits near its left side.
            Draw(new Rectangle(rectangle.x + (w / 4), rectangle.y + (h * 30 / 100), w * 2 / 4, h * 70 / 100), color);
            Draw(new Rectangle(rectangle.x + (w / 4) + (w / 10), rectangle.y + (h * 65 / 100) - (h / 20), w / 10, h / 10), new Color(0.75294117647058822F, 0.75294117647058822F, 0.75294117647058822F));
            // The label uses a fixed pixel offset, not one scaled from the rectangle.
            DrawString("出口", new Vector2(rectangle.x, rectangle.y) + new Vector2(9, -12.5f), color, 0.5f);
        }

        // 入口を描画する
        public void DrawEnter(Rectangle rectangle, Color color) {
            Draw(rectangle, new Color(0.75294117647058822F, 0.75294117647058822F, 0.75294117647058822F));
            int w = rectangle.width;
            int h = rectangle.height;
            Draw(new Rectangle(rectangle.x + (w / 4), rectangle.y + (h * 30 / 100), w * 2 / 4, h * 70 / 100), color);
            Draw(new Rectangle(rectangle.x + (w / 4) + (w / 10), rectangle.y + (h * 65 / 100) - (h / 20), w / 10, h / 10), new Color(0.75294117647058822F, 0.75294117647058822F, 0.75294117647058822F));
        }

        // 商店を描画する
        public void DrawShop(Rectangle rectangle, Color color) {
            Draw(rectangle, color);
            // The people sprite is placed in a fixed 48 by 48 box offset from the corner,
            // independent of tile size.
            Draw(texPeople, new Rectangle(rectangle.x + 16, rectangle.y - 4, 48, 48), new Color(0.75294117647058822F, 0.75294117647058822F, 0.75294117647058822F));
            DrawString("商店", new Vector2(rectangle.x, rectangle.y) + new Vector2(4, 23), new Color(0.75294117647058822F, 0.75294117647058822F, 0.75294117647058822F), 0.5f);
        }
    }
}
