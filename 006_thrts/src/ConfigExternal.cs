/*
 * Static entry point that loads the settings file at path into the shared Config instance.
 */
using Setting_ReaderWriter;
using umw;

namespace thrts
{
    public class ConfigExternal
    {
        /// <summary>
        /// config情報の初期化もして
        /// </summary>
        /// <param name="path"></param>
        public static void Load(string path)
        {
            // ゲーム開始時に一回、設定を読み込む.
            Config.Instance.Load(path);
        }

    }
}
