/*
 * Data for an obstacle nobody can select: name, a size defaulting to 1, a model path, and emission
 * colors that start as an empty array.
 */
namespace thrts
{
    /// <summary>
    /// <para>誰からも選択できない障害物用のパラメータ</para>
    /// </summary>
    public class UnselectableObstacleParameter
    {
        /// <summary>障害物の名前</summary>
        public string Name = string.Empty;

        /// <summary>障害物のサイズ</summary>
        public int Size = 1;

        /// <summary>モデルパス</summary>
        public string ObjectPath = string.Empty;
        public System.Tuple<int, Color>[] ObjectEmissionColors = new System.Tuple<int, Color>[] { };
    }
}
