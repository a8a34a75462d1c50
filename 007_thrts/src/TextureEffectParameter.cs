/*
 * Two data classes for sprite effects. TextureEffectParameter holds an effect's lifetime in
 * frames, its starting color, scale and rotation, the per-frame change of each, and an optional
 * animation. TextureAnimation describes a sprite sheet: path, blend mode, offset of the first
 * cell, column and row counts, cell size, anchor, frame count, time per frame, loop restart frame
 * and loop type.
 */
namespace thrts
{
    /// <summary>画像エフェクト用パラメータ</summary>
    public class TextureEffectParameter
    {
        /// <summary>画像エフェクトの生存時間（フレーム数）</summary>
        public int Time;
        /// <summary>
        /// Every component starts at 1 and ColorVelocity at 0, so by default the color does not
        /// change over time.
        /// </summary>
        public Color Color = new Color(1, 1, 1, 1);
        /// <summary>毎フレームごとのColorの変化量</summary>
        public Color ColorVelocity = new Color(0, 0, 0, 0);
        public float Scale = 1.0f;
        /// <summary>常に横向きにするかどうか</summary>
        public bool IsHorizontal = false;
        /// <summary>
        /// Null by default, so the effect has no animation unless one is assigned.
        /// </summary>
        public TextureAnimation Animation = null;
        /// <summary>常に立体表示するかどうか</summary>
        public bool Is3DMode = false;
        /// <summary>毎フレームごとのRotationの変化量</summary>
        public float RotationVelocity = 0.0f;
        /// <summary>毎フレームごとのScaleの変化量</summary>
        public float ScaleVelocity = 0.0f;
    }

    /// <summary>
    /// <para>アニメーションさせる画像のパラメータ</para>
    /// </summary>
    public class TextureAnimation
    {
        /// <summary>表示する際の倍率<summary>
        public Vector2D Scale = new Vector2D(1, 1);
        /// <summary>画像のパス</summary>
        public string Path = string.Empty;
        /// <summary>
        /// <para>アルファブレンドを変更する</para>
        /// <para>Noneへの変更は禁止で、使ったらエラー</para>
        /// </summary>
        public AlphaBlend AlphaBlend = AlphaBlend.Blend;
        /// <summary>0列目、0行目の左角の座標</summary>
        public Point2D Offset = new Point2D();
        /// <summary>横と縦の分割数</summary>
        public Point2D Count = new Point2D();
        /// <summary>
        /// Width and Height have no initializer and start at 0.
        /// </summary>
        public int Width;
        public int Height;
        public CenterPosition CenterPosition = CenterPosition.MiddleMiddle;
        /// <summary>中心位置</summary>
        public Point2D Center = new Point2D();
        /// <summary>全コマ数</summary>
        public int FrameCount;
        /// <summary>1フレームごとに表示されている時間</summary>
        public int FrameTime;
        /// <summary>ループで戻ってくるコマ数</summary>
        public int FrameLoopStart;
        public AnimetionLoopType LoopType = AnimetionLoopType.Stop;
        public bool HasDirection = false;
        /// <summary>
        /// Several names are aliases: OneShot and ONE equal Stop, and LOOP and LoopRight equal
        /// Loop. The enum therefore has only two distinct values.
        /// </summary>
        public enum AnimetionLoopType
        {
            Stop,
            Loop,
            OneShot = Stop,
            ONE = Stop,
            LOOP = Loop,
            LoopRight = Loop,
        }
        /// <summary /> クローンを返す。
        public TextureAnimation Clone()
        {
            // Builds a new instance by copying each of the fourteen fields one by one.
            return (new TextureAnimation()
            {
                Path = this.Path,
                AlphaBlend = this.AlphaBlend,
                Offset = this.Offset,
                Width = this.Width,
                Height = this.Height,
                Count = this.Count,
                CenterPosition = this.CenterPosition,
                Center = this.Center,
                FrameCount = this.FrameCount,
                FrameTime = this.FrameTime,
                FrameLoopStart = this.FrameLoopStart,
                LoopType = this.LoopType,
                HasDirection = this.HasDirection,
                Scale = this.Scale,
            });
        }
        public int GetOneLoopTime()
        {
            // Length of one pass in frame ticks. Example: 8 frames at 4 ticks each gives 32.
            // FrameLoopStart is not taken into account.
            return FrameCount * FrameTime;
        }
    }
}
