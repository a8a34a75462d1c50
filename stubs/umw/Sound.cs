// Stand-in for the umw engine, not the engine: sounds. Nothing is played; a sound loads whether its
// file is there or not (a blank one), and the calls are accepted and ignored.
namespace umw
{
    public static class SoundManager
    {
        public static float MasterVolume { get; set; } = 1;
        public static float StreamVolume { get; set; } = 1;
        public static float StaticVolume { get; set; } = 1;
        public static bool OutputStream { get; set; } = true;
        public static bool OutputStatic { get; set; } = true;

        public static StaticSound CreateStaticSound(string path, int channels, float volume, bool loop = false) { return new StaticSound(); }
        public static StreamSound CreateStreamSound(string path, float volume = 1) { return new StreamSound(); }
    }

    public class StaticSound
    {
        public void Play(bool loop) { }
        public void Play() { }
    }

    public class StreamSound
    {
        public void Play(int position) { }
        public void Play() { }
        public void Stop() { }
        public void FadeIn(float seconds, float volume) { }
        public void FadeOut(float seconds) { }
        public void SetLoop(float start, float end) { }
    }
}
