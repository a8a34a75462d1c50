/*
 * Keeps one cursor shape plus the sizes and corners it needs, and draws it in the scene whenever
 * Update runs. Each Set method switches the mode and stores only its own parameters; values stored
 * for other modes stay untouched. Reset hides the cursor. Update picks the terrain point under the
 * mouse through core.CoreScene and draws the current shape there in red. The area square mode
 * instead uses its stored corners and ignores the mouse position.
 */
using System;
using Color = umw.Color;
using Point2D = umw.Point2D;
using Vector2D = umw.Vector2D;
using Vector3D = umw.Vector3D;

/// <summary>
/// シミュレータ上に表示するカーソルの機能の定義
/// </summary>
namespace thrtsMapEditor.CM
{
    /// <summary>
    /// シミュレータ上に表示するカーソルのクラスの定義
    /// </summary>
    class Cursor
    {
        private Core core;                  //coreのインスタンス
        private CursorMode cursorMode;      //カーソルの形

        /// <summary>
        /// 円形カーソルの半径
        /// </summary>
        private float radius;

        /// <summary>
        /// 正方形カーソルの一辺のサイズ
        /// </summary>
        private float squareSize;
        /// <summary>
        /// Side length counted in 32-unit tiles.
        /// </summary>
        private int objectSize;
        /// <summary>
        /// Corners of the area square in world coordinates; their order does not matter to Update.
        /// </summary>
        private Vector2D areaSquareStart;
        private Vector2D areaSquareEnd;

        /// <summary>
        /// カーソルの形
        /// </summary>
        private enum CursorMode
        {
            None,
            Circle,
            Square,
            ObjectSquare,
            Point,
            AreaSquare,
        }

        public Cursor(Core core)
        {
            this.core = core;
        }
        public void Reset()
        {
            this.cursorMode = CursorMode.None;
        } 
        public void SetPoint()
        {
            this.cursorMode = CursorMode.Point;
        }
        public void SetCircle(float radius)
        {
            this.cursorMode = CursorMode.Circle;
            this.radius = radius;
        }
        public void SetSquare(float size)
        {
            this.cursorMode = CursorMode.Square;
            this.squareSize = size;
        }
        public void SetObjectSquare(int size)
        {
            this.cursorMode = CursorMode.ObjectSquare;
            this.objectSize = size;
        }
        public void SetAreaSquare(Vector2D start,Vector2D end)
        {
            this.cursorMode = CursorMode.AreaSquare;
            this.areaSquareStart = start;
            this.areaSquareEnd = end;
        }

        /// <summary>
        /// カーソルを描画
        /// </summary>
        public void Update()
        {
            // Without a scene, or in None mode, nothing is drawn.
            if (this.core.CoreScene is null) return; //nullならreturn

            //描画しないならreturn
            if (this.cursorMode == CursorMode.None) return;

            //スクリーン座標取得
            var mousePosition = new Point2D(
                this.core.CoreScene.MousePosition.X,
                this.core.CoreScene.MousePosition.Y);
            //座標取得
            var screenPosition = new Vector3D(0,0,0);
            // Nothing is drawn when the mouse is not over a point the scene can pick.
            if (!this.core.CoreScene.GetPointFromScreenPosition(mousePosition, ref screenPosition)) return;

            var position = new Vector3D(screenPosition.X,screenPosition.Y,screenPosition.Z);
            // Lifts the marker 2 units above the picked surface point.
            position.Z += 2.0f; //Zを調整

            if (this.cursorMode == CursorMode.Point)//点マーカーなら
                this.core.CoreScene.DrawDebugMarker(position.X, position.Y, position.Z, Color.Red);
            else if (this.cursorMode == CursorMode.Circle)//円形なら
                this.core.CoreScene.DrawDebugCircle(new umw.Vector3D(position.X, position.Y, position.Z), this.radius, Color.Red);
            else if (this.cursorMode == CursorMode.Square)//正方形なら
                this.core.CoreScene.DrawDebugRectangle(
                    new umw.Vector3D(position.X, position.Y, position.Z),
                    this.squareSize, this.squareSize, Color.Red);
            else if (this.cursorMode == CursorMode.ObjectSquare) //オブジェクトの正方形なら
            {
                // Adding 16 and truncating after dividing by 32 snaps to the nearest multiple of
                // 32; odd sizes then shift by 16. For example, X = 50 gives (int)(66/32) = 2, so
                // 64 for even sizes and 80 for odd sizes.
                if (this.objectSize % 2 == 1)
                {
                    position.X = (int)((position.X + 16.0f) / 32.0f) * 32.0f + 16.0f;
                    position.Y = (int)((position.Y + 16.0f) / 32.0f) * 32.0f + 16.0f;
                }
                else
                {
                    position.X = (int)((position.X + 16.0f) / 32.0f) * 32.0f;
                    position.Y = (int)((position.Y + 16.0f) / 32.0f) * 32.0f;
                }
                this.core.CoreScene.DrawDebugRectangle(
                    new umw.Vector3D(position.X, position.Y, position.Z),
                    32.0f * this.objectSize, 32.0f * this.objectSize, Color.Red);
            }
            else if (this.cursorMode == CursorMode.AreaSquare)
            {
                // The rectangle is centred on the corners' midpoint, with sizes equal to their
                // absolute differences, and drawn at the higher of the two terrain heights. The
                // return values of GetHeight are discarded. For example, (32,64) and (128,160)
                // give centre (80,112) and sizes 96 by 96.
                _ = this.core.CoreScene.GetHeight(this.areaSquareStart, out float startHeight);
                _ = this.core.CoreScene.GetHeight(this.areaSquareEnd, out float endHeight);
                this.core.CoreScene.DrawDebugRectangle(
                    new umw.Vector3D(
                        (this.areaSquareStart.X + this.areaSquareEnd.X) / 2.0f,
                        (this.areaSquareStart.Y + this.areaSquareEnd.Y) / 2.0f,
                        Math.Max(startHeight, endHeight)),
                    Math.Abs(this.areaSquareStart.X - this.areaSquareEnd.X),
                    Math.Abs(this.areaSquareStart.Y - this.areaSquareEnd.Y),
                    Color.Red);
            }
        }
    }
}
