/*
 * Maps a screen point onto the terrain surface. The point is converted to map coordinates, and a
 * straight segment is cast through the terrain from a point above it to a point below it. The hit
 * is returned with its Y and Z swapped.
 */
using System;
using umw;


namespace thrts.GameCommon
{
    using Vector2D = umw.Vector2D;
    using Vector3D = umw.Vector3D;
    /// <summary>
    /// ゲーム内部のユーティリティクラス
    /// </summary>
    public class CommonUtl
    {
        /// <summary>
        /// スクリーン座標から、物理空間上の座標（地形上の座標）を算出します
        /// </summary>
        /// <param name="terrainObject">地形情報</param>
        /// <param name="screenPos">逆投影するスクリーン座標</param>
        /// <param name="result">物理空間上の座標</param>
        public static bool RayCastFromScreen(TerrainObject3D terrainObject, ref Vector2D screenPos, out Vector3D result)
        {
            float mapX;
            float mapY;
            Utl.ScreenPostoMapPos(screenPos.X, screenPos.Y, out mapX, out mapY);

            
            // Horizontal offset of about 367.4. Together with mapH, the segment runs from
            // (mapX-367.4, 300, mapY-367.4) to (mapX+367.4, -300, mapY+367.4), so map Y feeds the
            // Z axis.
            float mapL = 300f * (float)Math.Sqrt(3) / 2f * (float)Math.Sqrt(2);
            float mapH = 300f;

            float TopX = mapL;
            float TopY = mapH;
            float TopZ = mapL;

            float LeftX = -mapL;
            float LeftY = -mapH;
            float LeftZ = -mapL;

            Vector3D cmpPos1 = new Vector3D(mapX - TopX, TopY, mapY - TopZ);
            Vector3D cmpPos2 = new Vector3D(mapX - LeftX, LeftY, mapY - LeftZ);
            bool hit = terrainObject.RayCast(ref cmpPos1, ref cmpPos2, out result);

            // The swap runs even when nothing was hit, so result is only meaningful when the
            // return value is true.
            float tmp = result.Y;
            result.Y = result.Z;
            result.Z = tmp;
            return hit;
        }
    }
}
