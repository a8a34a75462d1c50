/*
 * Names an effect and holds paths for its main and light variants.
 */
namespace thrts
{
    public class EffectParamater
    {
        public string EffectPath = string.Empty;
        public string LightEffectPath = string.Empty;
        public string Name = string.Empty;
        public bool IsEnabledInMap = false;
    }
}
