/*
 * Describes a timed texture effect: animation, starting color, scale and rotation with their
 * change rates, orientation and a 3D flag. By default it is opaque white at scale 1 with no
 * change.
 */
namespace thrts
{
    public class TextureEffectParamater
    {
        public int Time = 0;
        public bool IsHorizontal;
        public TextureAnimation Animation;
        public Color Color = new Color(1f, 1f, 1f, 1f);
        public Color ColorVelocity = new Color(0f, 0f, 0f, 0f);
        public float Scale = 1f;
        public bool Is3DMode = false;
        public float RotationVelocity = 0;
        public float ScaleVelocity = 0;
    }
}
