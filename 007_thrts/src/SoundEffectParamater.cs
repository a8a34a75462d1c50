/*
 * Holds a sound effect's path, count and volume.
 */
namespace thrts
{
    public class SoundEffectParamater
    {
        public string Path = string.Empty;
        public int Count = 1;
        public float Volume = 1f;

        /// <summary>
        /// Keeps the defaults: empty path, count 1, volume 1.
        /// </summary>
        public SoundEffectParamater() { }

        public SoundEffectParamater(string path, int count, float volume = 1f)
        {
            this.Path = path;
            this.Count = count;
            this.Volume = volume;
        }
    }
}
