/*
 * Pairs an effect parameter with the faction that owns it and, once Load is called with a field
 * scene, holds the effect created from it. Effect stays null until Load runs. Load picks the
 * standard or light effect path from the graphics quality setting. When a non-empty path yields no
 * effect, it raises a load error naming the faction, the parameter type and the path.
 */
using umw;

namespace thrts.Game
{
    class EffectParameterValue
    {
        /// <summary>
        /// 効果パラメータ
        /// </summary>
        public EffectParameter Parameter { get; private set; }
        /// <summary>
        /// 攻撃名エフェクト本体
        /// </summary>
        public umw.Effect Effect { get; private set; }
        /// <summary>
        /// 勢力
        /// </summary>
        public Faction Faction { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parameter">効果パラメータ</param>
        /// <param name="faction">弾の持つ勢力</param>
        public EffectParameterValue(EffectParameter parameter, Faction faction)
        {
            Parameter = parameter;
            Faction = faction;
        }

        public void Load(FieldScene fs)
        {
            // 負荷設定に応じたエフェクトのパスを取得する。（軽量エフェクトを持たない場合は標準エフェクトを読み込む。）
            string path = string.Empty;
            // A quality value of exactly 1 forces the standard path. Any other value uses the
            // light path when it is not the empty string. A null light path also passes that test,
            // so path becomes null and no effect is created.
            if(Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.EffectQuality == 1) // 設定値が1の場合は標準エフェクトを読み込む。
            {
                path = Parameter.EffectPath;
            }
            else if(Parameter.LightEffectPath != string.Empty) // 軽量エフェクトがあればここで代入する。
            {
                path = Parameter.LightEffectPath;
            }
            else // 軽量エフェクトがない場合は標準エフェクトを読み込む。
            {
                path = Parameter.EffectPath;
            }

            if (path != null)
            {
                Effect = fs.CreateEffect(path, false);
                // An empty path may legitimately produce no effect, so only a non-empty path
                // counts as missing.
                if (Effect == null && path != string.Empty)
                    throw new LoadException(
                        "{0} : {1} : {2} が見つかりません。",
                        Faction.Name, Parameter.GetType().FullName, path);
            }
        }
    }
}
