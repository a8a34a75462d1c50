/*
 * Holds a bullet's parameter and faction, and the texture that Load fills in. Load must run before
 * Texture is read. Until then, or when the parameter has no texture animation, Texture stays null.
 */
using umw;

namespace thrts.Game
{
    /// <summary>
    /// 実際にゲームで用いるパラメータを格納する
    /// </summary>
    class BulletParameterValue
    {
        #region プロパティ
        /// <summary>
        /// 弾のパラメータ
        /// </summary>
        public BulletParameter Parameter { get; private set; }

        /// <summary>
        /// 弾のテクスチャ
        /// </summary>
        public umw.Texture Texture { get; private set; }

        /// <summary>
        /// 弾が属する陣営
        /// </summary>
        public Faction Faction { get; private set; }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parameter">弾オブジェクトのパラメータ</param>
        /// <param name="camp">弾が属する陣営</param>
        public BulletParameterValue(BulletParameter parameter, Faction camp)
        {
            this.Parameter = parameter;
            this.Faction = camp;
        }

        /// <summary>
        /// ロードする
        /// </summary>
        public void Load()
        {
            if (Parameter.TextureAnimation != null)
            { // テクスチャを持っているなら
                // Tries to load the texture from the animation's path; a successful load ends Load
                // here.
                Texture = Utls.LoadTextureDDSorPNG(Parameter.TextureAnimation.Path);
                if (Texture != null)
                {
                    return;
                }
                // A failed load is tolerated only when the path is empty, which leaves Texture
                // null. Any other failed path throws a LoadException naming the faction, the
                // parameter's type and the path.
                if (Parameter.TextureAnimation.Path != "") // 空白では無い場合は、失敗とする
                {
                    throw new LoadException("{0} : {1} : {2} が見つかりません。",
                            this.Faction.Name,
                            this.Parameter.GetType().FullName,
                            Parameter.TextureAnimation.Path);
                }
            }
        }
    }
}
