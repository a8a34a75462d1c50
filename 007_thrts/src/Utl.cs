/*
 * Static helpers for the isometric view: conversion between screen, map and minimap coordinates,
 * tile centers, eight-way direction, squared and plain distances, and point-in-circle tests.
 * Screen-to-map and map-to-screen use matching factors, so each reverses the other, including the
 * optional height term. The last two methods only forward to IWorld.
 */
using System;

namespace thrts
{
    /// <summary>
    /// ユーティリティー系の汎用関数群
    /// </summary>
    public class Utl
    {
        /// <summary> TipJS.pngの長さと、物理演算用のタイルの長さの比 <summary>
        public const float MapTipLengthDividedSizeX = 1f / 2f;

        /// <summary> TipJS.pngの長さと、物理演算用のタイルの長さの比 <summary>
        public const float MapTipLengthDividedSizeY = 1f;

        /// <summary> TipJS.pngの横幅分の長さと、高さ分の長さの比 <summary>
        public const float MapTipHalfWidthDividedLength = 1f;

        /// <summary> TipJS.pngの横幅分の長さと、高さ分の長さの比 <summary>
        public const float MapTipHalfHeightDividedLength = 1f / 2f;

        /// <summary> 高さをスクリーン上の長さに変換する倍率 </summary>
        private const float ViewMagnification = 1.4142135f;

        /// <summary> タイルの俯瞰角。 <summary>
        static readonly float RootThreeDividedTwo;

        /// <summary>
        /// Computes sqrt(3)/2, about 0.866, once. Multiplied by ViewMagnification, about 1.414, it
        /// gives roughly 1.2247 screen units per unit of height.
        /// </summary>
        static Utl()
        {
            RootThreeDividedTwo = (float)Math.Sqrt(3f) / 2f;
        }

        /// <summary>スクリーン座標->マップ座標<summary>
        public static void ScreenPostoMapPos(float sx, float sy, out float fx, out float fy)
        {
            // Example: screen (64, 0) gives fy 32 and fx -32. MapPostoScreenPos turns (fx -32, fy
            // 32) back into sx (32 + 32) * 1 = 64 and sy (-32 + 32) * 0.5 = 0.
            fy = sx * MapTipLengthDividedSizeX - sy * MapTipLengthDividedSizeY;
            fx = -sx * MapTipLengthDividedSizeX - sy * MapTipLengthDividedSizeY;
        }

        /// <summary> スクリーン座標->マップ座標 </summary>
        public static void ScreenPostoMapPos(float sx, float sy, out Vector2D v)
        {
            float fx, fy;
            Utl.ScreenPostoMapPos(sx, sy, out fx, out fy);
            v = new Vector2D(fx, fy);
        }

        /// <summary> スクリーン座標->マップ座標 </summary>
        public static Vector2D ScreenPostoMapPos(float sx, float sy)
        {
            Vector2D v;
            Utl.ScreenPostoMapPos(sx, sy, out v);
            return v;
        }

        /// <summary>スクリーン座標->マップ座標 高さ付き</summary>
        public static void ScreenPostoMapPos(float sx, float sy, out float fx, out float fy, float height)
        {
            // Adds the height's screen shift before converting. This is the reverse of the
            // subtraction of fz in MapPostoScreenPos; a height of 10 adds about 12.25 to sy.
            sy += height * Utl.RootThreeDividedTwo * Utl.ViewMagnification;
            fy = sx * MapTipLengthDividedSizeX - sy * MapTipLengthDividedSizeY;
            fx = -sx * MapTipLengthDividedSizeX - sy * MapTipLengthDividedSizeY;
        }

        public static Vector2D ScreenPostoMapPos(float sx, float sy, float height)
        {
            float fx, fy;
            Utl.ScreenPostoMapPos(sx, sy, out fx, out fy, height);
            return new Vector2D(fx, fy);
        }

        /// <summary>マップ座標->スクリーン座標</summary>
        public static void MapPostoScreenPos(out float sx, out float sy, float fx, float fy, float fz = 0)
        {
            sx = (fy - fx) * MapTipHalfWidthDividedLength;
            // Map X and Y form a diamond: sx depends on their difference and sy on half their
            // negated sum. fz lifts the point up the screen by about 1.2247 per unit.
            sy = (-fy - fx) * MapTipHalfHeightDividedLength - fz * Utl.RootThreeDividedTwo * Utl.ViewMagnification;
        }

        public static Vector2D MapPostoScreenPos(float fx, float fy, float fz = 0)
        {
            float ox, oy;
            Utl.MapPostoScreenPos(out ox, out oy, fx, fy, fz);
            return new Vector2D(ox, oy);
        }

        public static Vector2D MapPostoScreenPos(Vector3D field)
        {
            float ox, oy;
            Utl.MapPostoScreenPos(out ox, out oy, field.X, field.Y, field.Z);
            return new Vector2D(ox, oy);
        }

        /// <summary>マップナンバー->地形チップ座標</summary>
        public static void MapTipNumbertoTipCenterPosition(int mx, int my, ref float cx, ref float cy)
        {
            // Works out to index * 32 + 16, the middle of the tile. For example, index 0 gives 16
            // and index 2 gives 80. The ref parameters are only written.
            cx = (mx + 1) * Def.MapTipLengthOnField - Def.MapTipLengthOnField / 2;
            cy = (my + 1) * Def.MapTipLengthOnField - Def.MapTipLengthOnField / 2;
        }

        /// <summary>マップ座標->ミニマップ座標</summary>
        public static void MapPostoMiniMapPos(ref int sx, ref int sy, float mx, float my, float cx, float cy)
        {
            // MidpointRounding.ToEven rounds halves to the even neighbour, so 2.5 becomes 2 and
            // 3.5 becomes 4.
            sx = (int)Math.Round((-mx + my) * cx, MidpointRounding.ToEven);
            sy = (int)Math.Round((-mx - my) * cy, MidpointRounding.ToEven);
        }

        /// <summary>ミニマップ座標->マップ座標</summary>
        public static void MiniMapPostoMapPos(int sx, int sy, out float mx, out float my, float cx, float cy)
        {
            mx = (-sx) * cx - (sy) * cy;
            my = (sx) * cx - (sy) * cy;
        }
        /// <returns>
        ///ある位置が向いている方向を計算します
        ///</returns>
        public static int GetDirection(float vx, float vy)
        {
            // The arguments are passed as (vx, vy), so the angle is measured from the +Y axis
            // toward +X, in the range -pi to pi.
            double angle = Math.Atan2(vx, vy);

            // Shifts angles below -5pi/8 up by 2pi, so every angle falls in the range -5pi/8 to
            // 11pi/8 covered by the eight buckets.
            if (angle < -Math.PI / 2 - Math.PI / 8)
            {
                angle += 2 * Math.PI;
            }

            for (var i = 0; i < 8; i++)
            {
                // Bucket i spans pi/8*(9-2i) to pi/8*(11-2i). Shared edges go to the lower i.
                // Examples: (0, 1) gives angle 0, index 5; (1, 0) gives pi/2, index 3; (0, -1)
                // gives pi, index 1; (-1, 0) gives -pi/2, index 7. A zero vector gives angle 0,
                // index 5.
                if (angle >= Math.PI / 8 * (9 - 2 * i) && angle <= Math.PI / 8 * (11 - 2 * i))
                {
                    return i;
                }
            }
            // Reached only if no bucket matched, for example NaN input, where every comparison is
            // false.
            return 7;
        }

        /// <summary>与えられた二つの物体の距離を返す</summary>
        public static float GetDistance(float x1, float y1, float x2, float y2)
        {
            return (float)Math.Sqrt((x1-x2) * (x1-x2) + (y1-y2) * (y1-y2));
        }

        /// <summary>
        /// Squared distance, without the square root, for comparing against a squared range. For
        /// example, (0,0) to (3,4) gives 25.
        /// </summary>
        public static float GetDistance2(float x1, float y1, float x2, float y2)
        {
            return (x1-x2) * (x1-x2) + (y1-y2) * (y1-y2);
        }

        public static float GetDistance2(Vector2D p1, Vector2D p2)
        {
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
        }

        /// <summary>
        /// Uses only X and Y; Z is not part of the result.
        /// </summary>
        public static float GetDistance2(Vector3D p1, Vector3D p2)
        {
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
        }

        /// <summary>与えられた位置が円の内側にあるかどうかを返す</summary>
        public static bool InCircle(Vector2D pos, Circle2D circle)
        {
            float x = pos.X - circle.Position.X;
            float y = pos.Y - circle.Position.Y;
            // Compares squared values, so no square root is needed. A point exactly on the edge
            // counts as inside.
            if ((x * x + y * y) > circle.Radius * circle.Radius)
            {
                return false;
            }
            return true;
        }

        /// <summary>与えられた位置が円の内側にあるかどうかを返す</summary>
        public static bool InCircle(Vector3D pos, Circle2D circle)
        {
            // The Vector3D overloads test only X and Y against the circle.
            float x = pos.X - circle.Position.X;
            float y = pos.Y - circle.Position.Y;
            if ((x * x + y * y) > circle.Radius * circle.Radius)
            {
                return false;
            }
            return true;
        }

        public static bool InCircle(Vector3D pos, Vector3D center, float radius)
        {
            float x = pos.X - center.X;
            float y = pos.Y - center.Y;
            if ((x * x + y * y) > radius * radius)
            {
                return false;
            }
            return true;
        }

        public static bool InCircle(Vector3D pos, Vector2D center, float radius)
        {
            float x = pos.X - center.X;
            float y = pos.Y - center.Y;
            if ((x * x + y * y) > radius * radius)
            {
                return false;
            }
            return true;
        }

        public static bool InCircle(Vector2D pos, Vector2D center, float radius)
        {
            float x = pos.X - center.X;
            float y = pos.Y - center.Y;
            if ((x * x + y * y) > radius * radius)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Forwards directly to IWorld.PutUnitAroundBuilding with the same arguments and returns
        /// its result.
        /// </summary>
        public static IUnit PutUnitAroundBuilding(IWorld world, IFaction faction, string parameter, IBuilding building, IFaction belongTo = null, Vector2D? target = null)
        {
            return world.PutUnitAroundBuilding(faction, parameter, building, belongTo, target);
        }

        public static IUnit PutUnitAroundPoint(IWorld world, IFaction faction, string parameter, Vector2D pos, IFaction belongTo = null)
        {
            return world.PutUnitAroundPoint(faction, parameter, pos, belongTo);
        }
    }
}
