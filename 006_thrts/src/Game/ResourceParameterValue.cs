/*
 * Holds one resource type's settings for a map and gives each instance a distinct kind ID when it
 * is constructed. Load creates the model, applies emission colours and loads the thumbnail, and it
 * must run before Model is read.
 */
using umw;

namespace thrts.Game
{
    using Setting_ReaderWriter;

    /// <summary>
    /// リソースデータです。
    /// </summary>
    internal class ResourceParameterValue
    {
        /// <summary>
        /// マップを取得します。
        /// </summary>
        public Map Map { get; private set; }

        /// <summary>
        /// 情報を取得します。
        /// </summary>
        public ResourceParameter Parameter { get; private set; }

        public int ResourceKindID { get; private set; }

        /// <summary>
        /// オブジェクトのモデルを取得します。
        /// </summary>
        public umw.Model3D Model { get; private set; }
        /// <summary>
        /// Shared counter for ResourceKindID. Each construction takes the current value and then
        /// increments it, so the first instance gets 0x08000000 and the second gets 0x08000001.
        /// </summary>
        static int resourceKindID = 0x08000000;

        /// <summary>
        /// 新しいインスタンスを作成します。
        /// </summary>
        /// <param name="map">所属マップ</param>
        /// <param name="parameter">情報</param>
        public ResourceParameterValue(Map map, ResourceParameter parameter)
        {
            this.Map = map;
            this.Parameter = parameter;
            this.ResourceKindID = resourceKindID++;
        }

        /// <summary>
        /// 読み込みを実行します。
        /// </summary>
        /// <exception cref="LoadException">読み込み中になんらかのエラーが発生しました。</exception>
        public void Load()
        {
            this.Model = GraphicsManager.CreateModel3D(this.Parameter.ObjectPath);

            // An empty ObjectPath may produce no model, but any other path that yields no model
            // throws LoadException.
            if (this.Model == null && this.Parameter.ObjectPath != string.Empty)
            {
                throw new LoadException("{0} : {1} : {2} が見つかりません。", this.Map.Name, this.Parameter.Name, this.Parameter.ObjectPath);
            }

            // This if guards the whole foreach, so emission colours are skipped when there is no
            // model, while the thumbnail below still loads.
            if (this.Model != null)
            foreach (var couple in this.Parameter.ObjectEmissionColors)
            {
                this.Model.SetEmissionColor(couple.Item1, new umw.Color(couple.Item2.R, couple.Item2.G, couple.Item2.B, couple.Item2.A));
            }

            this.Map.World.LoadThumbnail(this.Parameter.ThumbnailPath);
        }
    }
}
