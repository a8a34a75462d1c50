/*
 * Holds one unselectable obstacle type's settings for a map and creates its model when Load is
 * called; Model stays null until then.
 */
using umw;

namespace thrts.Game
{
    /// <summary>
    /// 選択不可配置物のデータです。
    /// </summary>
    internal class UnselectableObstacleParameterValue
    {
        /// <summary>
        /// マップを取得します。
        /// </summary>
        public Map Map { get; private set; }

        /// <summary>
        /// 情報を取得します。
        /// </summary>
        public UnselectableObstacleParameter Parameter { get; private set; }

        /// <summary>
        /// オブジェクトのモデルを取得します。
        /// </summary>
        public umw.Model3D Model { get; private set; }

        /// <summary>
        /// 新しいインスタンスを作成します。
        /// </summary>
        /// <param name="map">所属マップ</param>
        /// <param name="parameter">情報</param>
        public UnselectableObstacleParameterValue(Map map, UnselectableObstacleParameter parameter)
        {
            this.Map = map;
            this.Parameter = parameter;
        }

        /// <summary>
        /// 読み込みを実行します。
        /// </summary>
        /// <exception cref="LoadException">読み込み中になんらかのエラーが発生しました。</exception>
        public void Load()
        {
            this.Model = GraphicsManager.CreateModel3D(this.Parameter.ObjectPath);

            // A missing model is an error only when ObjectPath is non-empty. With an empty path,
            // Load succeeds and Model stays null, so code that reads Model has to allow for null.
            if (this.Model == null)
            {
                if (this.Parameter.ObjectPath != string.Empty)
                {
                    throw new LoadException("{0} : {1} : {2} が見つかりません。", this.Map.Name, this.Parameter.Name, this.Parameter.ObjectPath);
                }
            }
        }
    }
}
