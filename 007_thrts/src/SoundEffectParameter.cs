/*
 * Settings for one sound effect: file path, simultaneous play count and local volume. The
 * parameterless constructor keeps the defaults of 1 and 1.0. The other constructor sets all three,
 * with volume optional.
 */
namespace thrts
{
    /// <summary>SE用パラメータ</summary>
    public class SoundEffectParameter
    {
        /// <summary>ファイルのパス</summary>
        public string Path = string.Empty;
        /// <summary>同時発音数</summary>
        public int Count = 1;
        /// <summary>ローカルのボリューム値</summary>
        public float Volume = 1.0f;
        public SoundEffectParameter() { }
        public SoundEffectParameter(string path, int count, float volume = 1.0f)
        {
            this.Path = path;
            this.Count = count;
            this.Volume = volume;
        }
    }
}
