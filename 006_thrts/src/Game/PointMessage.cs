/*
 * Keeps a fixed pool of twenty timed markers that are drawn as square outlines on the minimap.
 * SetPoint, SetFlare and the static Flare fill slots, converting a map position to minimap pixels
 * when a slot is set. Each call to Update counts every slot down by one. Draw outlines only the
 * slots whose time is still positive, sizing each square from the marker's type and remaining
 * time; only flares use their stored color. The World passed to the constructor supplies faction
 * colors and the UI scene that draws the lines.
 */
using System.Windows.Forms;
using umw;

namespace thrts.Game
{
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using RectF = umw.RectF;
    /// <summary>
    /// ミニマップ上に表示するポイントメッセージを扱います
    /// </summary>
    internal class PointMessage
    {
        /// <summary>
        /// 表示中のポイント
        /// </summary>
        internal Point[] point = new Point[20];

        /// <summary>
        /// PointMessageクラスを生成する
        /// </summary>
        /// <param name="wworld">ワールドへのリファレンスを渡す</param>
        internal PointMessage(World wworld)
        {
            // Every slot gets a Point up front so the other methods can index any slot without
            // null checks; a new slot starts at time 0 and counts as free.
            for (int n = 0; n < point.Length; n++)
            {
                point[n] = new Point();
            }
            world = wworld;
        }

        /// <summary>
        /// PointMessageType.Workerの表示周期
        /// </summary>
        internal static int WTIME = 20;
        /// <summary>
        /// PointMessageType.Researchが表示する時間
        /// </summary>
        internal static int RTIME = 40;
        /// <summary>
        /// PointMessageType.Moveが表示する時間
        /// </summary>
        internal static int MTIME = 10;
        /// <summary>
        /// PointMessageType.Flareが表示する時間
        /// </summary>
        internal static int FTIME = 25;

        /// <summary>
        /// ワールドへのリファレンス
        /// </summary>
        private World world;

        /// <summary>
        /// ポイントをセットする
        /// </summary>
        /// <param name="x">マップ上の位置x</param>
        /// <param name="y">マップ上の位置y</param>
        /// <param name="type">PointMessageType値</param>
        /// <param name="time">表示する時間</param>
        internal void SetPoint(float x, float y, PointMessageType type, int time)
        {
            SetPoint(x, y, type, time, Color.White);
        }

        /// <summary>
        /// ポイントをセットする
        /// </summary>
        /// <param name="x">マップ上の位置x</param>
        /// <param name="y">マップ上の位置y</param>
        /// <param name="type">PointMessageType値</param>
        /// <param name="time">表示する時間</param>
        /// <param name="color">色</param>
        internal void SetPoint(float x, float y, PointMessageType type, int time, Color color)
        {
            // r tracks the smallest remaining time seen so far. n is the slot to reuse when none
            // is free, and it stays 0 if every slot holds 600 or more.
            int r = 600, n = 0;
            for (int i = 0; i < point.Length; i++)
            {
                // Only a time of exactly 0 counts as free. Update keeps counting down, so expired
                // slots go negative and are picked up by the smallest-time branch instead, because
                // a negative time is below any live one.
                if (point[i].time == 0)
                {
                    point[i].Set(x, y, type, time, color);
                    return;
                }
                else if (point[i].time < r)
                {
                    r = point[i].time;
                    n = i;
                }
            }
            // No slot was exactly free, so the one with the least time left is overwritten; e.g.
            // times {5, -3, 40} pick the second slot.
            point[n].Set(x, y, type, time, color);
        }

        /// <summary>
        /// Flareをセットする
        /// </summary>
        /// <param name="x">マップ上の位置x</param>
        /// <param name="y">マップ上の位置y</param>
        /// <param name="pnum">Flareを出した陣営の番号</param>
        internal void SetFlare(float x, float y, int pnum)
        {
            // FTIME * 5 is 125 ticks, five full 25-tick pulses in Draw. The color is that of the
            // faction that raised the flare, not of this pool's owner.
            SetPoint(x, y, PointMessageType.Flare, FTIME * 5, world.Factions_[pnum].Color);
        }

        /// <summary>
        /// 内部状態を更新する。時間が進む
        /// </summary>
        internal void Update()
        {
            for (int i = 0; i < point.Length; i++)
            {
                // Decrements unconditionally, so times go below zero after expiry; Draw skips
                // those slots and SetPoint reuses them.
                --point[i].time;
            }
        }

        /// <summary>
        /// 手持ちのポイントメッセージを表示する
        /// </summary>
        internal void Draw(int priority)
        {
            for (int i = 0; i < point.Length; i++)
            {
                if (point[i].time > 0)
                {
                    if (point[i].type == PointMessageType.Worker)
                    {
                        // wt runs 1..WTIME in each 20-tick period, so the square grows from
                        // half-width 1 to 12 and then restarts. e.g. time 35: 35 % 20 = 15, wt 5,
                        // 11*5/20 = 2 by integer division, so the box spans x-3 to x+3.
                        int wt = WTIME - (point[i].time % WTIME);
                        int x1 = point[i].x - 1 - 11 * wt / WTIME;
                        int x2 = point[i].x + 1 + 11 * wt / WTIME;
                        int y1 = point[i].y - 1 - 11 * wt / WTIME;
                        int y2 = point[i].y + 1 + 11 * wt / WTIME;
                        Vector2D lu = new Vector2D(x1, y1);
                        Vector2D ld = new Vector2D(x1, y2);
                        Vector2D ru = new Vector2D(x2, y1);
                        Vector2D rd = new Vector2D(x2, y2);
                        world.UIScene.DrawLine(lu, ld, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(ld, rd, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(rd, ru, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(ru, lu, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                    }

                    if (point[i].type == PointMessageType.Move)
                    {
                        // The square shrinks with the remaining time: time 10 gives half-width 1 +
                        // 7 = 8, and time 1 gives 1.
                        int wt = point[i].time;
                        int x1 = point[i].x - 1 - 7 * wt / MTIME;
                        int x2 = point[i].x + 1 + 7 * wt / MTIME;
                        int y1 = point[i].y - 1 - 7 * wt / MTIME;
                        int y2 = point[i].y + 1 + 7 * wt / MTIME;
                        Vector2D lu = new Vector2D(x1, y1);
                        Vector2D ld = new Vector2D(x1, y2);
                        Vector2D ru = new Vector2D(x2, y1);
                        Vector2D rd = new Vector2D(x2, y2);
                        world.UIScene.DrawLine(lu, ld, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(ld, rd, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(rd, ru, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(ru, lu, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                    }

                    if (point[i].type == PointMessageType.Flare)
                    {
                        // wt restarts every 25 ticks and falls within each period, so a 125-tick
                        // flare shrinks five times. e.g. time 124 gives 15*24/25 = 14, half-width
                        // 15; time 125 gives wt 0, half-width 1.
                        int wt = point[i].time % FTIME;
                        int x1 = point[i].x - 1 - 15 * wt / FTIME;
                        int x2 = point[i].x + 1 + 15 * wt / FTIME;
                        int y1 = point[i].y - 1 - 15 * wt / FTIME;
                        int y2 = point[i].y + 1 + 15 * wt / FTIME;
                        Vector2D lu = new Vector2D(x1, y1);
                        Vector2D ld = new Vector2D(x1, y2);
                        Vector2D ru = new Vector2D(x2, y1);
                        Vector2D rd = new Vector2D(x2, y2);
                        world.UIScene.DrawLine(lu, ld, point[i].color, point[i].color, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(ld, rd, point[i].color, point[i].color, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(rd, ru, point[i].color, point[i].color, 1, AlphaBlend.Normal,  priority);
                        world.UIScene.DrawLine(ru, lu, point[i].color, point[i].color, 1, AlphaBlend.Normal, priority);
                    }
                    if (point[i].type == PointMessageType.Research)
                    {
                        // Shrinks linearly like Move, from half-width 12 at time 40 down to 1.
                        int wt = point[i].time;
                        int x1 = point[i].x - 1 - 11 * wt / RTIME;
                        int x2 = point[i].x + 1 + 11 * wt / RTIME;
                        int y1 = point[i].y - 1 - 11 * wt / RTIME;
                        int y2 = point[i].y + 1 + 11 * wt / RTIME;
                        Vector2D lu = new Vector2D(x1, y1);
                        Vector2D ld = new Vector2D(x1, y2);
                        Vector2D ru = new Vector2D(x2, y1);
                        Vector2D rd = new Vector2D(x2, y2);
                        world.UIScene.DrawLine(lu, ld, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(ld, rd, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(rd, ru, Color.White, Color.White, 1, AlphaBlend.Normal, priority);
                        world.UIScene.DrawLine(ru, lu, Color.White, Color.White, 1, AlphaBlend.Normal,  priority);
                    }
                }
            }
        }

        /// <summary>
        /// One marker slot: minimap pixel position, type, color and remaining ticks.
        /// </summary>
        internal class Point
        {
            internal PointMessageType type;
            internal Color color = Color.White;
            internal int time;
            internal int x;
            internal int y;

            /// <summary>
            /// Leaves color untouched, so a slot reused through this overload keeps the earlier
            /// marker's color.
            /// </summary>
            internal void Set(float xx, float yy, PointMessageType type, int ti)
            {
                this.type = type;
                this.time = ti;
                // x and y are overwritten by the map-to-minimap conversion and then shifted by the
                // minimap's screen offsets, so Draw uses them directly as pixel positions.
                Utl.MapPostoMiniMapPos(ref x, ref y, xx, yy, MiniMap.MaptoMiniX, MiniMap.MaptoMiniY);
                x += MiniMap.MiniMapXM;
                y += MiniMap.MiniMapYD;
            }

            internal void Set(float xx, float yy, PointMessageType type, int ti, Color color)
            {
                this.type = type;
                this.color = color;
                this.time = ti;
                Utl.MapPostoMiniMapPos(ref x, ref y, xx, yy, MiniMap.MaptoMiniX, MiniMap.MaptoMiniY);
                x += MiniMap.MiniMapXM;
                y += MiniMap.MiniMapYD;
            }
        }

        /// <summary>
        /// 味方陣営にFlareを通知する
        /// </summary>
        /// <param name="position">Flareの位置</param>
        /// <param name="pnum">Flareを出した陣営の番号</param>
        /// <param name="world">ワールド</param>
        public static void Flare(thrts.Vector2D position, int pnum ,World world)
        {
            // Each faction on the same team as pnum gets the flare in its own pool, always colored
            // by pnum's faction.
            for (int i = 0; i < world.Factions_.Length; i++)
            {
                if (world.IsSameTeam(world.Factions_[i], world.Factions_[pnum]))
                {
                    // The sound plays only for the faction the local UI is showing; other allies
                    // receive the marker silently.
                    if (i == world.UIScene.CurrentPlayerID)
                    {
                        world.InternalSoundEffect["Flare"].Play(false);
                    }

                    world.Factions_[i].point.SetFlare(position.X, position.Y, pnum);
                }
            }
        }
    }
}
