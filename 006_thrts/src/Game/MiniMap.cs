/*
 * Draws the minimap into textures of the UI scene. Load must run before any drawing: it sets the
 * shared static scales from the map size and precomputes, for every tip, its texture position and
 * three shades of a height color. Draw and ResourceDraw put faction-colored and resource squares
 * on the info texture, DrawSelect clears and redraws the blinking selection layer, and DrawFrame
 * outlines the current view with lines on screen. Every position goes through
 * Utl.MapPostoMiniMapPos with the static scales and is offset so the map origin lands at the
 * bottom middle of the texture.
 */
using System;
using System.Linq;
using umw;

namespace thrts.Game
{
    using RectI = umw.RectI;
    using Color = umw.Color;
    using Vector2D = umw.Vector2D;

    /// <summary>
    /// ミニマップ。画面左下に、マップを斜めに見た菱形(マップ(0,0)が下の頂点)で描きます。
    /// テクスチャー(256×256)の各チップの位置と色を Load で作り、ユニット、建物、資源の点と、選択と画面の枠を描きます。
    /// </summary>
    class MiniMap
    {
        public static int MiniMapTexSizeX = 256;
        public static int MiniMapTexSizeY = 256;

        /// <summary>画面上のミニマップの左端、中央、右端、上端、下端</summary>
        public static int MiniMapX = 8;
        /// <summary>
        /// These are computed once at type initialization; changing MiniMapX or the texture size
        /// later does not update them.
        /// </summary>
        public static int MiniMapXM = MiniMapX + MiniMapTexSizeX / 2;
        public static int MiniMapXR = MiniMapX + MiniMapTexSizeX;
        public static int MiniMapY = ScreenConfiguration.ScreenHeight - 8 - MiniMapTexSizeY;
        public static int MiniMapYD = MiniMapY + MiniMapTexSizeY;

        /// <summary>マップ座標からミニマップ座標への倍率、その逆の倍率</summary>
        public static float MaptoMiniX = 1;
        public static float MaptoMiniY = 1;
        public static float MiniXtoMap = 1;
        public static float MiniYtoMap = 1;

        /// <summary>チップごとの、テクスチャー上の位置</summary>
        public int[] minimapx;
        public int[] minimapy;
        /// <summary>チップごとの色 (見えている、探索済み、未探索)</summary>
        public uint[] seen;
        public uint[] open;
        public uint[] unexplored;

        World world;
        uint[] factionColors;

        public MiniMap(World world)
        {
            this.world = world;
        }

        /// <summary>マップの大きさから、チップの位置と高さごとの色を作ります。</summary>
        public void Load(int factionCount, int mapSize)
        {
            // These are re-read on each Load, so the bottom edge follows the current
            // ScreenConfiguration.ScreenHeight rather than the value at type initialization.
            MiniMapY = ScreenConfiguration.ScreenHeight - 8 - MiniMapTexSizeY;
            MiniMapYD = MiniMapY + MiniMapTexSizeY;
            // The scale is half the texture width over the map side in field units, so the map
            // always spans the same texture width whatever its size; the reverse scale includes a
            // factor of 2.
            MaptoMiniX = MaptoMiniY = (MiniMapTexSizeX / 2f) / (mapSize * Def.MapTipLengthOnField);
            MiniXtoMap = MiniYtoMap = 1 / (2 * MaptoMiniX);

            // One tip's square size on the texture, e.g. 256 / 128 = 2 for a 128-tip map. Above
            // 240 tips it is held at 1, where 256 / mapSize would otherwise reach 0. It is used
            // here only to center each position on its tip.
            int tipSize = mapSize > 240 ? 1 : MiniMapTexSizeX / mapSize;
            minimapx = new int[mapSize * mapSize];
            minimapy = new int[mapSize * mapSize];
            seen = new uint[mapSize * mapSize];
            open = new uint[mapSize * mapSize];
            unexplored = new uint[mapSize * mapSize];
            for (int j = 0; j < mapSize; j++)
            {
                for (int i = 0; i < mapSize; i++)
                {
                    // This row-major index is shared by all five arrays.
                    int index = i + (j * mapSize);
                    int x = 0, y = 0;
                    // Uses the tip center, (i + 0.5) tips, so each tip is sampled at its middle.
                    Utl.MapPostoMiniMapPos(ref x, ref y, (i + 0.5f) * Def.MapTipLengthOnField, (j + 0.5f) * Def.MapTipLengthOnField, MaptoMiniX, MaptoMiniY);
                    minimapx[index] = x + MiniMapTexSizeX / 2 - tipSize / 2;
                    minimapy[index] = y + MiniMapTexSizeY - tipSize / 2;

                    int height = world.Map_.GetHeight(i, j);
                    // Brightness is 96 plus 32 per height level, clamped to 0..255; height 2 gives
                    // 160, and height 5 gives 256, clamped to 255.
                    uint level = (uint)Math.Max(0, Math.Min(255, 96 + height * 32));
                    // Height 4 gets its own fixed color; other heights mix level/2 red, level
                    // green and level/3 blue.
                    uint rgb = height == 4 ? (0x30u << 16) | (0x50u << 8) | 0xc0u : (level / 2 << 16) | (level << 8) | (level / 3);
                    seen[index] = 0xff000000 | rgb;
                    // Shifting the whole RGB right and masking with 0x7f7f7f halves each channel
                    // without bits leaking into the next; the unexplored shade quarters them the
                    // same way.
                    open[index] = 0xff000000 | ((rgb >> 1) & 0x7f7f7f);
                    unexplored[index] = 0xff000000 | ((rgb >> 2) & 0x3f3f3f);
                }
            }

            // One ARGB value per faction, cycling through Define.ColorsUMW when there are more
            // factions than colors.
            factionColors = Enumerable.Range(0, factionCount)
                .Select(a => ToArgb(Define.ColorsUMW[a % Define.ColorsUMW.Length]))
                .ToArray();
        }

        static uint ToArgb(Color color)
        {
            // Each float channel is multiplied by 255 and truncated, so channels are expected in
            // 0..1.
            return ((uint)(color.A * 255) << 24) | ((uint)(color.R * 255) << 16) | ((uint)(color.G * 255) << 8) | (uint)(color.B * 255);
        }

        static void ToTexture(float fieldX, float fieldY, out int x, out int y)
        {
            x = 0; y = 0;
            Utl.MapPostoMiniMapPos(ref x, ref y, fieldX, fieldY, MaptoMiniX, MaptoMiniY);
            // Moves the origin given by MapPostoMiniMapPos to the bottom center of the texture.
            x += MiniMapTexSizeX / 2;
            y += MiniMapTexSizeY;
        }

        /// <summary>ユニットや建物を勢力の色の点で描きます。</summary>
        public void Draw(float fieldX, float fieldY, int factionIndex)
        {
            int x, y;
            ToTexture(fieldX, fieldY, out x, out y);
            world.UIScene.MiniMapInfo.FillRectangle(new RectI(x - 1, y - 1, 3, 3), factionColors[factionIndex]);
        }

        /// <summary>資源を描きます。</summary>
        public void ResourceDraw(float fieldX, float fieldY, int size)
        {
            int x, y;
            ToTexture(fieldX, fieldY, out x, out y);
            int length = Math.Max(2, (int)(size * Def.MapTipLengthOnField * MaptoMiniX));
            world.UIScene.MiniMapInfo.FillRectangle(new RectI(x - length / 2, y - length / 2, length, length), 0xff00c8ff);
        }

        /// <summary>選択中のユニットと建物を、点滅する白い点で選択用のテクスチャーに描きます。</summary>
        public void DrawSelect(int playerID, int frame)
        {
            var info = world.UIScene.MiniMapSelectedInfo;
            info.FillRectangle(new RectI(0, 0, MiniMapTexSizeX, MiniMapTexSizeY), 0x00000000);
            // The dots blink: frames 0-9 draw, 10-19 leave the layer empty, and so on. The clear
            // above runs on every call, so the dots disappear during the off half.
            if ((frame / 10) % 2 == 1)
            {
                return;
            }
            var status = world.Factions_[playerID].FactionStatus;
            foreach (var o in status.SelectedUnits.Cast<ITargetObject>().Concat(status.SelectedBuildings))
            {
                int x, y;
                ToTexture(o.Pos.X, o.Pos.Y, out x, out y);
                info.FillRectangle(new RectI(x - 1, y - 1, 3, 3), 0xffffffff);
            }
        }

        /// <summary>いま画面に映っている範囲をミニマップ上に白い枠で描きます。</summary>
        public void DrawFrame(int priority)
        {
            var screen = world.UIScene.ViewStatus.ScreenPosition;
            var corners = new[]
            {
                Utl.ScreenPostoMapPos(screen.X, screen.Y),
                Utl.ScreenPostoMapPos(screen.X + Core.DisplaySize.X, screen.Y),
                Utl.ScreenPostoMapPos(screen.X + Core.DisplaySize.X, screen.Y + Core.DisplaySize.Y),
                Utl.ScreenPostoMapPos(screen.X, screen.Y + Core.DisplaySize.Y),
            }
            .Select(p =>
            {
                int x = 0, y = 0;
                Utl.MapPostoMiniMapPos(ref x, ref y, p.X, p.Y, MaptoMiniX, MaptoMiniY);
                // Unlike ToTexture, this adds the on-screen minimap corner (MiniMapXM, MiniMapYD),
                // because the frame is drawn as screen lines, not into a texture.
                return new Vector2D(MiniMapXM + x, MiniMapYD + y);
            })
            .ToArray();
            for (int i = 0; i < corners.Length; i++)
            {
                // (i + 1) % Length closes the outline from the last corner back to the first.
                world.UIScene.DrawLine(corners[i], corners[(i + 1) % corners.Length], Color.White, Color.White, 1, umw.AlphaBlend.Alpha, priority);
            }
        }
    }
}
