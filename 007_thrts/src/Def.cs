/*
 * Game-wide constants. At 30 frames per second, a 90-frame duration lasts 3 seconds. A tile is 32
 * long on the field and 64 by 32 on screen, twice as wide as it is high. The three range offsets
 * are each 16, half a field tile.
 */
namespace thrts
{
    /// <summary>システム系定数群</summary>
    public class Def
    {

        /// <summary>ゲームのフレームレート</summary>
        public const int FPS = 30;    

        /// <summary>タイルの1辺の長さ</summary>
        public const float MapTipLengthOnField = 32.0f;

        /// <summary>スクリーン上でタイル1つ分の横幅</summary>
        public const float MaoTipWidthOnScreen = 64.0f;

        /// <summary>スクリーン上でタイル1つ分の高さ</summary>
        public const float MaoTipHeightOnScreen = 32.0f;

        /// <summary>建築進捗の最大値</summary>
        public const float ProgressMax = 100.0f;

        /// <summary>
        /// Constant value 100.
        /// </summary>
        public const float FlyingHeightOffset = 100.0f;

        /// <summary>弾が飛翔してから何フレームで消えるか</summary>
        public const int BulletColorTime = 2;

        /// <summary>建物の建築範囲を補正します</summary>
        public const float BuildRangeOffset = 16.0f;        

        /// <summary>採取範囲を補正します</summary>
        public const float GetResourceRangeOffset = 16.0f;        

        /// <summary>建物のタッチ範囲を補正します</summary>
        public const float TouchBuildingRangeOffset = 16.0f;
    }
}
